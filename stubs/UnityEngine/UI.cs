// Stand-in for the namespaces UnityEngine.UI and UnityEngine.Rendering, which src/ only imports (Unity is not on this machine).
namespace UnityEngine.UI {
	public class Graphic : MonoBehaviour {}
}

namespace UnityEngine.Rendering {
	public enum ShadowCastingMode { Off, On }
}
