/*
 * Routes string messages to registered callbacks by handle. A message has the form "handle:body",
 * and the part before the first ':' picks the callback, which gets the rest. Handles come either
 * from the caller or from a running counter, and they live in one dictionary on the shared
 * instance. A one-shot callback is dropped as soon as its message arrives. A repeatable one stays
 * until Unregister is called.
 */
using System;
using System.Collections.Generic;
using DORDETEC;
using UnityEngine;

namespace DORDETEC
{
	[AddComponentMenu("")]
	public class Dispatch : Singleton<Dispatch>
	{
		/// <summary>
		/// Handles are checked against this character so that splitting on its first occurrence
		/// always separates the handle from the body.
		/// </summary>
		public const char Split = ':';
		/// <summary>
		/// Formatted with the counter, so the first generated handle is "DORDETEC.Callback.1".
		/// </summary>
		public const string NextFormat = "DORDETEC.Callback.{0}";
		
		class CallbackInfo {
			public bool IsRepeatable;
			public NativeMessageCallback Callback;
		}
		
		public delegate void NativeMessageCallback(string payload);
		public class CallbackReference { internal string handle; internal CallbackReference(string handle) { this.handle = handle; } public string Handle { get { return this.handle; } } }
		
		private Dictionary<string, CallbackInfo> callbacks = new Dictionary<string, CallbackInfo>();
		/// <summary>
		/// Static, so numbering carries across instances and never reuses a value within a run.
		/// </summary>
		private static int nextIndex = 1;

		private CallbackReference RegisterNextInternal(bool isRepeatable, NativeMessageCallback callback) {
			return RegisterInternal(string.Format(NextFormat, nextIndex++), isRepeatable, callback);
		}
		private CallbackReference RegisterInternal(string handle, bool isRepeatable, NativeMessageCallback callback) {
			if(handle == null) throw new ArgumentNullException("handle");
			if(handle.Contains(Split.ToString())) throw new ArgumentException("Cannot contain '" + Split + "'", "handle");
			if(callback == null) throw new ArgumentNullException("callback");
			// Dictionary.Add throws on a duplicate handle, so a handle cannot be registered twice
			// until it is unregistered.
			callbacks.Add(handle, new CallbackInfo { IsRepeatable = isRepeatable, Callback = callback });
			return new CallbackReference(handle);
		}
		private void UnregisterInternal(CallbackReference reference) {
			if(reference == null) throw new ArgumentNullException("reference");
			callbacks.Remove(reference.handle);
		}
		
		protected void OnNativeMessage(string message)
		{
			// The limit of 2 keeps any further ':' in the body. For example,
			// "DORDETEC.Callback.3:{\"a\":1}" gives the handle "DORDETEC.Callback.3" and the body
			// {"a":1}.
			var split = message.Split(new char[] { Split }, 2);
			if(split.Length != 2) throw new InvalidOperationException("Malformed native message");
			var handle = split[0];
			var body = split[1];
			CallbackInfo info = null;
			if(!callbacks.TryGetValue(handle, out info)) throw new InvalidOperationException("No callback found for destination handle '" + handle + "'");
			// The entry is removed before the callback runs, so a one-shot handle is gone even if
			// the callback throws.
			if(!info.IsRepeatable) callbacks.Remove(handle);
			try {
				if(info.Callback != null) info.Callback(body);
			} catch(Exception) {
				throw;
			}
		}
		
		/// <summary>
		/// Although callback defaults to null, a null callback makes RegisterInternal throw.
		/// </summary>
		public static CallbackReference RegisterNext(bool isRepeatable = false, NativeMessageCallback callback = null) {
			return Instance.RegisterNextInternal(isRepeatable, callback);
		}
		public static CallbackReference Register(string handle = null, bool isRepeatable = false, NativeMessageCallback callback = null) {
			return Instance.RegisterInternal(handle, isRepeatable, callback);
		}
		public static void Unregister(CallbackReference reference) {
			Instance.UnregisterInternal(reference);
		}
	}
}
