// Stand-in for the Unity engine: MeshFilter, holds the mesh of a GameObject.
namespace UnityEngine {
	public class MeshFilter : Component {
		[SerializeField] Mesh meshValue;

		public Mesh mesh { get { return meshValue; } set { meshValue = value; } }
		public Mesh sharedMesh { get { return meshValue; } set { meshValue = value; } }
	}
}
