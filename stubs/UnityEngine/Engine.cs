// Stand-in for the Unity player loop (not Unity's API): the scene registry, lifecycle messages by
// reflection, Instantiate/Destroy, Invoke and coroutines, trigger overlaps, input and the frame step
// that the host program and the tests drive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public struct DrawnItem
	{
		public Rect Rect;
		public string Text, Texture;
		public float Alpha;
		public override string ToString() { return (Text != null ? "\"" + Text + "\"" : "[" + Texture + "]") + " " + Rect + (Alpha < 1f ? " a=" + Alpha.ToString("0.00") : ""); }
	}

	public static class Engine
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
		static readonly List<(MonoBehaviour owner, string name, float at)> invokes = new List<(MonoBehaviour, string, float)>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		static readonly List<Event> pending = new List<Event>(), later = new List<Event>();
		internal static List<Event> frameEvents = new List<Event>();
		internal static List<DrawnItem> drawing = new List<DrawnItem>();
		internal static Vector2 mouse;

		/// <summary>What the last frame drew during its Repaint pass, in screen pixels (top-left origin).</summary>
		public static List<DrawnItem> Drawn { get; private set; } = new List<DrawnItem>();
		/// <summary>Every URL passed to Application.OpenURL.</summary>
		public static readonly List<string> OpenedUrls = new List<string>();

		/// <summary>Loads an empty scene: destroys every scene object that DontDestroyOnLoad did not keep (assets stay), and clears input and records.</summary>
		public static void Reset()
		{
			// Objects are only flagged as destroyed here, so no OnDisable or OnDestroy message is
			// sent. Unity's scene load, by contrast, sends both to every behaviour it unloads.
			foreach (var o in objects.Where(o => !Root(o).persistent && !Root(o).isAsset).ToArray()) foreach (var c in o.components) c.destroyed = true;
			foreach (var o in objects.Where(o => !Root(o).persistent && !Root(o).isAsset).ToArray()) o.destroyed = true;
			objects.RemoveAll(o => o.destroyed);
			foreach (var o in objects) o.transform.children.RemoveAll(c => c.destroyed);
			invokes.RemoveAll(i => i.owner.destroyed); coroutines.RemoveAll(c => c.owner.destroyed);
			destroyQueue.Clear(); touching.Clear(); pending.Clear(); later.Clear(); frameEvents.Clear();
			Drawn = new List<DrawnItem>(); OpenedUrls.Clear(); AudioSource.Played.Clear();
			Time.timeScale = 1f;
		}

		static GameObject Root(GameObject o) { return o.transform.parent == null ? o : Root(o.transform.parent.gameObject); }

		internal static void Register(GameObject o) { objects.Add(o); }
		internal static IEnumerable<GameObject> Objects() { return objects.Where(o => !o.destroyed).ToArray(); }
		internal static IEnumerable<T> FindAll<T>() where T : Object
		{
			return Objects().Where(o => o.activeInHierarchy).SelectMany(o => o.components).Where(c => !c.destroyed).OfType<T>();
		}

		/// <summary>Makes a prefab asset: a template outside the scene whose clones come out active.</summary>
		public static GameObject Prefab(string name) { var o = new GameObject(name); o.isAsset = true; return o; }

		// ---- messages ----

		static MethodInfo Find(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out var found)) return found;
			for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
			return methods[(type, name)] = found;
		}

		internal static object Invoke(MonoBehaviour b, string name, object arg)
		{
			var m = Find(b.GetType(), name);
			if (m == null) return null;
			try { return m.Invoke(b, m.GetParameters().Length == 1 ? new[] { arg } : null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}

		internal static bool Call(MonoBehaviour b, string name, object arg)
		{
			if (Find(b.GetType(), name) == null) return false;
			Invoke(b, name, arg);
			return true;
		}

		/// <summary>Sends a message such as OnApplicationQuit to every active behaviour.</summary>
		public static void Broadcast(string name, object arg = null)
		{
			foreach (var b in FindAll<MonoBehaviour>().ToArray()) Call(b, name, arg);
		}

		// ---- lifecycle ----

		internal static void Wake(Component c)
		{
			if (c is MonoBehaviour b && !b.awoken && !b.destroyed)
			{
				b.awoken = true;
				Call(b, "Awake", null);
				if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable", null);
			}
		}

		internal static void Activate(GameObject o)
		{
			foreach (var t in o.transform.SelfAndDescendants())
				if (t.gameObject.activeInHierarchy)
					foreach (var c in t.gameObject.components.ToArray())
						if (c is MonoBehaviour b && !b.destroyed)
						{
							if (!b.awoken) Wake(b);
							else if (b.enabled) Call(b, "OnEnable", null);
						}
		}

		internal static void Deactivate(GameObject o)
		{
			foreach (var go in ActiveSubtree(o).ToArray())
				foreach (var c in go.components.ToArray())
					if (c is MonoBehaviour b && b.awoken && !b.destroyed)
					{
						if (b.enabled) Call(b, "OnDisable", null);
						coroutines.RemoveAll(r => r.owner == b);
					}
		}

		static IEnumerable<GameObject> ActiveSubtree(GameObject o)
		{
			if (!o.activeSelf) yield break;
			yield return o;
			foreach (var c in o.transform.children.ToArray())
				foreach (var d in ActiveSubtree(c.gameObject)) yield return d;
		}

		// ---- serialization (AddComponent defaults and Instantiate) ----

		static IEnumerable<FieldInfo> SerializedFields(Type type, bool declaredOnly)
		{
			for (var t = type; t != null && t.Assembly != typeof(Engine).Assembly && (t == type || !declaredOnly); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType))
						yield return f;
		}

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (t.Namespace == "UnityEngine" && t.IsValueType) return true;
			return (t.IsValueType || t.IsClass) && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType;
		}

		/// <summary>Gives null serialized strings, arrays, lists and plain classes their empty values, as the editor would.</summary>
		internal static void InitSerialized(object target, int depth = 0)
		{
			// Nested serialized classes are filled in only down to six levels here, while Unity's
			// serializer goes down to ten.
			if (depth > 6) return;
			foreach (var f in SerializedFields(target.GetType(), false))
			{
				var t = f.FieldType;
				if (f.GetValue(target) != null || typeof(Object).IsAssignableFrom(t) || t.IsValueType) continue;
				object value = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : New(t);
				if (!t.IsArray && t != typeof(string) && !(value is IList)) InitSerialized(value, depth + 1);
				f.SetValue(target, value);
			}
			(target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
		}

		static object New(Type t)
		{
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
		}

		internal static Object Clone(Object original, Action<Transform> place)
		{
			var root = original is Component rc ? rc.gameObject : original as GameObject;
			var map = new Dictionary<Object, Object>();
			if (root == null)
			{
				var copy = (Object)Activator.CreateInstance(original.GetType());
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var clone = CloneObject(root, map);
			clone.name = root.name + "(Clone)";
			clone.transform.localPosition = root.transform.position;
			clone.transform.localRotation = root.transform.rotation;
			foreach (var pair in map.ToArray())
				if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
			place?.Invoke(clone.transform);
			foreach (var c in map.Values.OfType<ISerializationCallbackReceiver>()) c.OnAfterDeserialize();
			clone.isAsset = false;
			if (clone.activeInHierarchy) Activate(clone);
			return map[original];
		}

		static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map)
		{
			var o = new GameObject(source.name) { layer = source.layer, tag = source.tag, isAsset = true };
			if (!source.activeSelf) o.SetActive(false);
			map[source] = o;
			var t = o.transform;
			map[source.transform] = t;
			foreach (var c in source.components)
				if (!(c is Transform) && !c.destroyed)
				{
					var copy = (Component)Activator.CreateInstance(c.GetType());
					copy.owner = o;
					o.components.Add(copy);
					map[c] = copy;
				}
			foreach (var child in source.transform.children)
			{
				var cc = CloneObject(child.gameObject, map).transform;
				cc.gameObject.isAsset = false;
				cc.parent = t;
				cc.localPosition = child.localPosition; cc.localRotation = child.localRotation; cc.localScale = child.localScale;
			}
			t.localScale = source.transform.localScale;
			return o;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour fb) ((Behaviour)to).isEnabled = fb.enabled;
			for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
				foreach (var f in t.Assembly == typeof(Engine).Assembly ? t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) : SerializedFields(t, true))
					f.SetValue(to, CopyValue(f.GetValue(from), map));
		}

		static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			if (value == null) return null;
			if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
			var t = value.GetType();
			if (t.IsValueType || value is string) return value;
			if (value is Array a)
			{
				var copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (IList)Activator.CreateInstance(t);
				foreach (var item in list) copy.Add(CopyValue(item, map));
				return copy;
			}
			if (Serializable(t))
			{
				var copy = New(t);
				foreach (var f in t.Assembly == typeof(Engine).Assembly ? t.GetFields(BindingFlags.Instance | BindingFlags.Public) : SerializedFields(t, false)) f.SetValue(copy, CopyValue(f.GetValue(value), map));
				return copy;
			}
			return value;
		}

		// ---- destruction ----

		internal static void Destroy(Object obj, float delay)
		{
			if (obj == null) return;
			destroyQueue.Add((obj, Time.time + delay));
		}

		static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy) Deactivate(go);
				foreach (var t in go.transform.SelfAndDescendants().Reverse().ToArray())
				{
					foreach (var c in t.gameObject.components.ToArray()) Remove(c);
					t.gameObject.destroyed = true;
				}
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				objects.RemoveAll(o => o.destroyed);
			}
			else if (obj is Component c)
			{
				// Destroying a Transform here takes down its whole GameObject, whereas Unity
				// refuses to destroy a Transform component and logs an error instead.
				if (c is Transform) { DestroyNow(c.gameObject); return; }
				if (c is MonoBehaviour b && b.awoken && b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnDisable", null);
				Remove(c);
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		static void Remove(Component c)
		{
			if (c is MonoBehaviour b)
			{
				if (b.awoken) Call(b, "OnDestroy", null);
				invokes.RemoveAll(i => i.owner == b);
				coroutines.RemoveAll(r => r.owner == b);
			}
			c.destroyed = true;
		}

		static void ProcessDestroys()
		{
			var due = destroyQueue.Where(d => d.at <= Time.time).ToList();
			destroyQueue.RemoveAll(d => d.at <= Time.time);
			foreach (var d in due) DestroyNow(d.obj);
		}

		// ---- Invoke and coroutines ----

		internal static void AddInvoke(MonoBehaviour b, string name, float delay) { invokes.Add((b, name, Time.time + delay)); }
		internal static void CancelInvoke(MonoBehaviour b, string name) { invokes.RemoveAll(i => i.owner == b && (name == null || i.name == name)); }

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			var co = new Coroutine { owner = owner, routine = routine, methodName = name };
			if (routine == null) { co.done = true; return co; }
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour b, string name)
		{
			foreach (var co in coroutines.Where(c => c.owner == b && (name == null || c.methodName == name))) co.done = true;
			coroutines.RemoveAll(c => c.done);
		}

		static void Advance(Coroutine co)
		{
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (!more) { co.done = true; coroutines.Remove(co); return; }
			// Only WaitForSeconds delays a coroutine. Any other yielded value, including an
			// IEnumerator or a Coroutine from StartCoroutine, resumes it next frame, whereas Unity
			// waits for a yielded coroutine to finish.
			co.resumeAt = co.routine.Current is WaitForSeconds w ? Time.time + w.seconds : Time.time;
			co.resumeFrame = Time.frameCount + 1;
		}

		static void RunScheduled()
		{
			foreach (var i in invokes.Where(i => i.at <= Time.time).ToList())
			{
				invokes.Remove(i);
				if (!i.owner.destroyed) Invoke(i.owner, i.name, null);
			}
			foreach (var co in coroutines.ToArray())
				if (!co.done && co.resumeAt <= Time.time && co.resumeFrame <= Time.frameCount) Advance(co);
		}

		// ---- physics ----

		static void Triggers()
		{
			var cs = FindAll<Collider>().Where(c => c.enabled).ToArray();
			var now = new HashSet<(Collider, Collider)>();
			// No Rigidbody is needed for a trigger pair here, and only OnTriggerEnter is ever
			// sent. Unity needs a Rigidbody on one side and also sends OnTriggerStay and
			// OnTriggerExit.
			for (int i = 0; i < cs.Length; i++)
				for (int j = i + 1; j < cs.Length; j++)
					if ((cs[i].isTrigger || cs[j].isTrigger) && cs[i].gameObject != cs[j].gameObject && cs[i].Overlaps(cs[j]))
						now.Add((cs[i], cs[j]));
			foreach (var pair in now)
				if (!touching.Contains(pair))
				{
					var (a, b) = pair;
					if (a.enabled && b.enabled && a.gameObject.activeInHierarchy && b.gameObject.activeInHierarchy)
					{
						a.gameObject.SendMessage("OnTriggerEnter", b, SendMessageOptions.DontRequireReceiver);
						if (a.enabled && b.enabled && b.gameObject.activeInHierarchy) b.gameObject.SendMessage("OnTriggerEnter", a, SendMessageOptions.DontRequireReceiver);
					}
				}
			touching.Clear();
			touching.UnionWith(now);
		}

		// ---- input ----

		/// <summary>Queues a tap at a GUI point (pixels, top-left origin): pressed in the next frame, released in the one after.</summary>
		public static void Tap(Vector2 point) { Press(point); later.Add(new Event { type = EventType.MouseUp, screenPosition = point }); }
		public static void Press(Vector2 point) { pending.Add(new Event { type = EventType.MouseDown, screenPosition = point }); }
		public static void Move(Vector2 point) { pending.Add(new Event { type = EventType.MouseDrag, screenPosition = point }); }
		public static void Release(Vector2 point) { pending.Add(new Event { type = EventType.MouseUp, screenPosition = point }); }
		/// <summary>Queues a key press for the next frame.</summary>
		public static void Key(KeyCode key) { pending.Add(new Event { type = EventType.KeyDown, keyCode = key, screenPosition = mouse }); }

		/// <summary>The last frame's drawn item whose text or texture name is <paramref name="label"/> (case-insensitive), topmost first.</summary>
		public static DrawnItem? FindDrawn(string label)
		{
			for (int i = Drawn.Count - 1; i >= 0; i--)
				if (string.Equals(Drawn[i].Text, label, StringComparison.OrdinalIgnoreCase) || string.Equals(Drawn[i].Texture, label, StringComparison.OrdinalIgnoreCase))
					return Drawn[i];
			return null;
		}

		/// <summary>Queues a tap at the centre of the drawn label; false if nothing by that name was drawn.</summary>
		public static bool Click(string label)
		{
			var item = FindDrawn(label);
			if (item == null) return false;
			Tap(item.Value.Rect.center);
			return true;
		}

		// ---- the frame ----

		/// <summary>Runs one frame of <paramref name="dt"/> unscaled seconds.</summary>
		public static void Step(float dt)
		{
			Time.Advance(dt);
			frameEvents = pending.ToList();
			pending.Clear();
			pending.AddRange(later);
			later.Clear();
			foreach (var e in frameEvents)
				if (e.type != EventType.KeyDown) mouse = e.screenPosition;

			Triggers();
			foreach (var b in FindAll<MonoBehaviour>().Where(b => b.enabled && !b.started).ToArray())
				if (!b.destroyed && b.enabled && b.gameObject.activeInHierarchy) { b.started = true; Call(b, "Start", null); }
			foreach (var b in FindAll<MonoBehaviour>().Where(b => b.started).ToArray())
				if (!b.destroyed && b.enabled && b.gameObject.activeInHierarchy) Call(b, "Update", null);
			RunScheduled();
			foreach (var b in FindAll<MonoBehaviour>().Where(b => b.started).ToArray())
				if (!b.destroyed && b.enabled && b.gameObject.activeInHierarchy) Call(b, "LateUpdate", null);
			ProcessDestroys();

			var gui = FindAll<MonoBehaviour>().Where(b => Find(b.GetType(), "OnGUI") != null).ToArray();
			drawing = new List<DrawnItem>();
			// A single Layout pass runs ahead of all of the frame's events, whereas Unity sends a
			// Layout event to OnGUI before each other event.
			var passes = new List<Event> { new Event { type = EventType.Layout, screenPosition = mouse } };
			passes.AddRange(frameEvents);
			passes.Add(new Event { type = EventType.Repaint, screenPosition = mouse });
			foreach (var e in passes)
				foreach (var b in gui)
					if (!b.destroyed && b.enabled && b.gameObject.activeInHierarchy)
					{
						Event.current = e;
						GUI.BeginPass();
						Call(b, "OnGUI", null);
					}
			Event.current = null;
			if (frameEvents.Any(e => e.type == EventType.MouseUp)) GUIUtility.hotControl = 0;
			Drawn = drawing;
			ProcessDestroys();
		}
	}
}
