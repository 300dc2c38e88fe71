// Stand-in for the Unity engine: Mesh, vertex and triangle arrays with normals computed from the triangles.
namespace UnityEngine {
	public class Mesh : Object {
		/// <summary>
		/// These arrays are stored and returned as the same instances, so writing into a returned
		/// array changes the mesh. Unity's getters return copies.
		/// </summary>
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
		public Color[] colors { get; set; } = new Color[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public int vertexCount => vertices.Length;

		public void RecalculateNormals() {
			var sums = new Vector3[vertices.Length];
			for (int i = 0; i + 2 < triangles.Length; i += 3) {
				int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
				Vector3 face = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]).normalized;
				sums[a] += face;
				sums[b] += face;
				sums[c] += face;
			}
			for (int i = 0; i < sums.Length; i++) sums[i] = sums[i].normalized;
			normals = sums;
		}
	}
}
