/*
 * Runs actions on the next frame or after a delay through one shared component. Queued actions
 * collect in a static list. A single Invoke of Tick drains them in order, and a flag stops extra
 * Invokes while one is pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DORDETEC;

namespace DORDETEC
{

/// <summary>
/// Provides access to the Unity main thread.
/// </summary>
[AddComponentMenu("")]
public class Loop : Singleton<Loop>
{
	static List<Action> nextTick = new List<Action>();
	static bool tickInvoked = false;

	protected void Start()
	{
	}
	
	public static void NextTick(Action action)
	{
		if(action == null) return;
		nextTick.Add(action);
		if(!tickInvoked) {
			tickInvoked = true;
			// Invoke with a delay of 0 runs Tick on a later frame, so every action queued before
			// then runs in one batch.
			Instance.Invoke("Tick", 0.0f);
		}
	}
	
	protected void Tick()
	{
		// The flag is cleared first, so actions queued during the drain are still run. They are
		// caught by the while loop, and the Invoke that follows finds an empty list.
		tickInvoked = false;
		while(nextTick.Count > 0) {
			var action = nextTick[0];
			nextTick.RemoveAt(0);
			action();
		}
	}
	
	public static void Delay(Action action, float time)
	{
		// A zero or negative delay falls back to the tick queue.
		if(time <= 0.0f) NextTick(action);
		else Instance.StartCoroutine(Instance.DelayAction(action, time));
	}
	
	IEnumerator DelayAction(Action action, float time) {
		if(action == null) yield break;
		yield return new WaitForSeconds(time);
		action();
	}
}
}
