// Stand-in for the Unity engine: Prefab, a host-side helper (NOT Unity API) that stands in for a prefab asset file: a GameObject outside the scene.
namespace UnityEngine {
	public static class Prefab {
		/// <summary>Creates a prefab object: it gets no messages, is not found by FindObjectOfType and survives scene loads and EngineLoop.Reset. Children parented under it become prefab objects too.</summary>
		public static GameObject Create(string name) {
			var go = new GameObject(name);
			EngineLoop.MakePrefab(go);
			return go;
		}
	}
}
