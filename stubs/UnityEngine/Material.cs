// Stand-in for the Unity engine: Material, colour and texture placement of a renderer (no shading).
namespace UnityEngine {
	public class Material : Object {
		public Color color { get; set; } = Color.white;
		public Vector2 mainTextureOffset { get; set; } = Vector2.zero;
		public Vector2 mainTextureScale { get; set; } = Vector2.one;

		public Material() {
		}

		public Material(Material source) {
			name = source.name;
			color = source.color;
			mainTextureOffset = source.mainTextureOffset;
			mainTextureScale = source.mainTextureScale;
		}
	}
}
