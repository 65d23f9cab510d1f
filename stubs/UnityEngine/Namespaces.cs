// Stand-in for the Unity engine, not the engine: namespaces that the project's files import and use
// nothing from; each holds one empty type so that the import resolves.
namespace UnityEngine.SceneManagement { internal static class Namespace { } }
namespace UnityEngine.Serialization { internal static class Namespace { } }
namespace UnityEngine.UIElements.Experimental { internal static class Namespace { } }
namespace UnityEngine.UIElements.UIR { internal static class Namespace { } }
