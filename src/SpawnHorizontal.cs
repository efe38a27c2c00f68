/*
 * Lays pooled tile instances edge to edge along x so they cover the camera's visible range at this
 * object's depth. The spawned list is kept ordered left to right. Each LateUpdate seeds one tile
 * at the camera's x if the list is empty, then trims or extends the left end and then the right
 * end.
 */
using DORDETEC;
using UnityEngine;
using System.Collections.Generic;
using System;

public class SpawnHorizontal : MonoBehaviour
{
	[Serializable]
	public class Tile
	{
		public Transform Object;
		
		public float SizeLeft = 5;
		public float SizeRight = 5;
	}
	[Serializable]
	public class Instance
	{
		public Tile Prefab;
		public Transform Object;
		
		public float SizeLeft  { get { return Prefab.SizeLeft;  } }
		public float SizeRight { get { return Prefab.SizeRight; } }
		
		/// <summary>
		/// World extents: the instance's x minus or plus the prefab's sizes, which may differ per
		/// side.
		/// </summary>
		public float Left  { get { return Object.position.x - SizeLeft;  } }
		public float Right { get { return Object.position.x + SizeRight; } }
	}
	
	public CameraManager CameraManager;
	public Tile[] Prefabs;
	
	List<Instance> spawned = new List<Instance>();
	
	void LateUpdate()
    {
		if (this.CameraManager == null)
		{
			this.CameraManager = GameObject.FindObjectOfType<CameraManager>();
		}
		
		float left, right;
		CameraManager.GetVisibleRange(transform.position.z, out left, out right);
		
		if (spawned.Count == 0)
		{
			Vector3 p = transform.position;
			p.x = Camera.main.transform.position.x;
			Instance newObject = SpawnPrefab();
			newObject.Object.position = p;
			spawned.Add(newObject);
		}
		
		// Each end loops at most 100 times per frame, so a large jump in view is caught up over
		// several frames.
		for (int i = 0; i < 100; i++)
		{
			if (spawned.Count == 0) break;
			// A leftmost tile fully out of view is removed; one whose left edge is inside the view
			// gets a neighbour on its left.
			if (spawned[0].Right < left)
			{
				RemoveAt(0);
			}
			else if (spawned[0].Left > left)
			{
				SpawnAt(spawned[0], -1);
			}
			else
			{
				break;
			}
		}
		
		for (int i = 0; i < 100; i++)
		{
			if (spawned.Count == 0) break;
			Instance last = spawned[spawned.Count - 1];
			if (last.Left > right)
			{
				RemoveAt(spawned.Count - 1);
			}
			else if (last.Right < right)
			{
				SpawnAt(last, 1);
			}
			else
			{
				break;
			}
		}
	}
	
	Instance SpawnAt(Instance from, int dir)
	{
		Tile tile = Prefabs.SelectRandom();
		
		Instance newObject = SpawnPrefab();
		
		// For example, with from at x 10, from.SizeLeft 5 and the new SizeRight 3, a left spawn
		// lands at x 2 and both edges meet at 5.
		newObject.Object.position = from.Object.position + Vector3.right * (dir < 0 ? -(newObject.SizeRight + from.SizeLeft) : (newObject.SizeLeft + from.SizeRight));
		
		if (dir < 0)
		{
			spawned.Insert(0, newObject);
		}
		else
		{
			spawned.Add(newObject);
		}
		
		return newObject;
	}
	
	protected virtual Instance SpawnPrefab(Tile prefab = null)
	{
		if (prefab == null)
		{
			prefab = Prefabs.SelectRandom();
		}
		
		var o = ManagedPool.InstantiatePooled(prefab.Object);
		o.parent = transform;
		
		Instance instance = new Instance { Object = o, Prefab = prefab };
		return instance;
	}
	
	public virtual void RemoveAt(int index)
	{
		ManagedPool.Destroy(spawned[index].Object.gameObject);
		spawned.RemoveAt(index);
	}
	/// <summary>
	/// After Clear the list is empty, so the next LateUpdate seeds a fresh tile at the camera's x.
	/// </summary>
	public virtual void Clear()
	{
		for (int i = 0; i < spawned.Count; i++)
		{
			Destroy(spawned[i].Object.gameObject);
		}
		spawned.Clear();
	}
}
