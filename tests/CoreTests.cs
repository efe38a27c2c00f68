/*
 * Checks the DORDETEC core helpers: StatCounter saving through PlayerPrefs, dictionary signatures
 * from Crypto, native-message Dispatch, Loop timing and ManagedPool reuse. Each test starts from
 * Scene.Empty and drives frames with Engine.Step or Scene.Run, so delays and end-of-frame work
 * happen only when the test steps time.
 */
using System;
using System.Collections.Generic;
using DORDETEC;
using UnityEngine;
using Xunit;

public class CoreTests
{
	/// <summary>
	/// Counts the pool messages that reach the instance, so the pool test can tell how often one
	/// object was handed out and taken back.
	/// </summary>
	class PoolProbe : MonoBehaviour
	{
		public int Obtained, Released;
		void OnPoolObtain() { Obtained++; }
		void OnPoolRelease() { Released++; }
	}

	/// <summary>
	/// The object stays inactive while Stats and the serialization settings are assigned. Only
	/// SetActive(true) enables the counter with them in place, which the load-on-enable check
	/// depends on.
	/// </summary>
	static StatCounter Counter()
	{
		var go = new GameObject("Stats");
		go.SetActive(false);
		var counter = go.AddComponent<StatCounter>();
		counter.Stats = new[] { new StatCounter.Stat("Jumps"), new StatCounter.Stat("Best") };
		counter.SerializationEnabled = true;
		counter.SerializationKey = "Stats";
		counter.SerializationDelay = 1f;
		go.SetActive(true);
		return counter;
	}

	[Fact]
	public void StatCounterSavesAfterTheDelayAndLoadsOnEnable()
	{
		string prefs = Scene.NewPrefsFolder();
		Scene.Empty(prefs);
		var counter = Counter();
		var changes = new List<int>();
		// Stat names match without regard to case. The listener on "jumps" fires for Jumps, and
		// GetValue("best") reads Best. An unknown name such as Runs throws instead of giving 0.
		counter.OnChange("jumps", (stat, last, now) => changes.Add(now));
		counter.Increment("Jumps", 3);
		counter.ChangeMax("Best", 5);
		// ChangeMax keeps the larger value, so 2 after 5 leaves Best at 5. The list ends as just {
		// 3 } because the listener watches Jumps alone.
		counter.ChangeMax("Best", 2);
		Assert.Equal(new[] { 3 }, changes);
		Assert.Equal(5, counter.GetValue("best"));
		Assert.Throws<ArgumentOutOfRangeException>(() => counter.GetValue("Runs"));

		// With a SerializationDelay of 1 second nothing is written after 0.5 s. After a further
		// second, 1.5 s in all, the key holds 3.
		Scene.Run(0.5f);
		Assert.False(PlayerPrefs.HasKey("Stats.Jumps"));
		Scene.Run(1f);
		Assert.Equal(3, PlayerPrefs.GetInt("Stats.Jumps"));

		// A new counter built after emptying the scene over the same prefs folder reads back the
		// saved 5.
		Scene.Empty(prefs);
		Assert.Equal(5, Counter().GetValue("Best"));
	}

	[Fact]
	public void DictionarySignatureIgnoresOrderAndNeedsTheSameSaltAndValues()
	{
		var pairs = new Dictionary<string, string> { { "score", "120" }, { "name", "Lion" } };
		var reordered = new Dictionary<string, string> { { "name", "Lion" }, { "score", "120" } };
		// The signature is 32 lowercase hex digits. It stays valid for the same pairs listed in
		// another order, but fails without the salt and after one value changes from 120 to 121.
		string signature = Crypto.ComputeHashString(pairs, "salt");
		Assert.Matches("^[0-9a-f]{32}$", signature);
		Assert.True(Crypto.IsDictionarySignatureValid(reordered, signature, "salt"));
		Assert.False(Crypto.IsDictionarySignatureValid(reordered, signature));
		reordered["score"] = "121";
		Assert.False(Crypto.IsDictionarySignatureValid(reordered, signature, "salt"));
	}

	[Fact]
	public void DispatchRunsOneShotCallbacksOnceAndRepeatableOnesEveryTime()
	{
		Scene.Empty();
		var bodies = new List<string>();
		var once = Dispatch.RegisterNext(false, body => bodies.Add("once " + body));
		var every = Dispatch.Register("every", true, body => bodies.Add("every " + body));
		var target = GameObject.Find(Dispatch.SingletonName);
		// A message is handle:body, split at the first colon, so "a:b" reaches the callback whole.
		// The one-shot handler ignores its second message ":c". The repeatable one fires for d and
		// e, and after Unregister "every:f" adds nothing.
		foreach (var message in new[] { once.Handle + ":a:b", once.Handle + ":c", "every:d", "every:e" })
			target.SendMessage("OnNativeMessage", message);
		Dispatch.Unregister(every);
		target.SendMessage("OnNativeMessage", "every:f");
		Assert.Equal(new[] { "once a:b", "every d", "every e" }, bodies);
		// A handle that itself holds a colon throws ArgumentException.
		Assert.Throws<ArgumentException>(() => Dispatch.Register("bad:handle", false, body => { }));
	}

	[Fact]
	public void LoopRunsNextTickAfterTheCallAndDelayAfterItsTime()
	{
		Scene.Empty();
		var order = new List<string>();
		Loop.NextTick(() => order.Add("tick"));
		Loop.Delay(() => order.Add("delay"), 0.5f);
		Assert.Empty(order);
		// One frame runs the NextTick callback but not the half-second delay. That needs the
		// further 0.6 s run below.
		Engine.Step(Scene.FrameTime);
		Assert.Equal(new[] { "tick" }, order);
		Scene.Run(0.6f);
		Assert.Equal(new[] { "tick", "delay" }, order);
	}

	[Fact]
	public void ManagedPoolReusesReleasedInstances()
	{
		Scene.Empty();
		var prefab = Engine.Prefab("Fruit");
		prefab.AddComponent<PoolProbe>();
		// A new pooled instance is active and got one obtain message. ManagedPool.Destroy
		// deactivates it rather than destroying it. The next request, made through the prefab's
		// component this time, gives back the same object, now at 2 obtains and 1 release.
		var first = (GameObject)ManagedPool.InstantiatePooled(prefab);
		Assert.True(first.activeSelf);
		Assert.Equal(1, first.GetComponent<PoolProbe>().Obtained);
		ManagedPool.Destroy(first);
		Assert.False(first.activeSelf);
		var again = ManagedPool.InstantiatePooled(prefab.GetComponent<PoolProbe>());
		Assert.Same(first, again.gameObject);
		Assert.Equal(new[] { 2, 1 }, new[] { again.Obtained, again.Released });

		// An object the pool never made is destroyed for real. After one frame it compares equal
		// to null. Passing the PoolProbe component instead of a GameObject throws
		// ArgumentException.
		var loose = new GameObject("Loose");
		ManagedPool.Destroy(loose);
		Engine.Step(Scene.FrameTime);
		Assert.True(loose == null);
		Assert.Throws<ArgumentException>(() => ManagedPool.Destroy(again));
	}
}
