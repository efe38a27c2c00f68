/*
 * Finds or makes the single scene object for a component type. The cached instance comes first,
 * then any object of that type, then a GameObject found by name. Only an object named with the
 * type's full name counts. If none is found, a new persistent object with that name is created.
 */
using UnityEngine;

namespace DORDETEC
{
	[AddComponentMenu("")]
	public class Singleton<SubclassTy> : MonoBehaviour
		where SubclassTy : Singleton<SubclassTy>
	{
		/// <summary>
		/// For Dispatch this is "DORDETEC.Dispatch".
		/// </summary>
		public static readonly string SingletonName = typeof(SubclassTy).FullName;

		static SubclassTy instance;

		public static SubclassTy Instance
		{
			get
			{
				if(instance != null) return instance;
				{
					var candidate = FindObjectOfType<SubclassTy>();
					if(candidate != null && IsValidSingleton(candidate)) { instance = candidate; return instance; }
				}
				{
					var candidateObject = GameObject.Find(SingletonName);
					if(candidateObject != null) {
						var candidate = candidateObject.GetComponent<SubclassTy>();
						if(candidate != null && IsValidSingleton(candidate)) { instance = candidate; return instance; }
					}
				}
				{
					instance = Create();
					return instance;
				}
			}
		}
		
		static bool IsValidSingleton(SubclassTy candidate) {
			// A component on an object with any other name is ignored, even when it is of the
			// right type.
			if(candidate.name != SingletonName) return false;
			return true;
		}
		
		static SubclassTy Create() {
			var obj = new GameObject(SingletonName);
			var component = obj.AddComponent<SubclassTy>();
			// Keeps the created object alive across scene loads, so the cached instance stays
			// valid.
			DontDestroyOnLoad(obj);
			return component;
		}
	}
}
