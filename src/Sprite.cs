/*
 * Draws one flat square mesh in the XZ plane. Its UVs pick a single cell from a cols by rows frame
 * sheet, and its vertex colours tint it. The mesh is built the first time OnEnable or a setter
 * finds none. After that, each setter rewrites only the array it affects: vertices for size, UVs
 * for frame, colours for colour.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class Sprite : AObject
{
	[Serializable]
	public class FrameMap
	{
		public int cols;
		public int rows;
	}

	public FrameMap frames = new FrameMap()
	{
		cols = 2,
		rows = 2
	};
	public float size;
	public int frame;
	public Color color = Color.white;

	Mesh mesh;
	Color[] colors;
	Vector2[] uvs;
	Renderer spriteRendererReference;

	Renderer spriteRenderer
	{
		get
		{
			if (spriteRendererReference == null)
			{
				spriteRendererReference = GetComponent<Renderer>();
			}
			return spriteRendererReference;
		}
	}

	/// <summary>
	/// Reading goes through Renderer.material, which gives this renderer its own material instance;
	/// writing sets sharedMaterial.
	/// </summary>
	public Material material
	{
		get
		{
			return spriteRenderer.material;
		}
		set
		{
			spriteRenderer.sharedMaterial = value;
		}
	}

	public virtual bool visible
	{
		get
		{
			return spriteRenderer.enabled;
		}
		set
		{
			spriteRenderer.enabled = value;
		}
	}

	void OnEnable()
	{
		if (mesh == null)
		{
			mesh = GenerateMesh(Vector3.zero, size, frame, frames.cols, frames.rows, color);
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			meshFilter.mesh = mesh;
		}
	}

	public Sprite Instantiate(Transform parent)
	{
		// Copying the name keeps the clone free of Unity's "(Clone)" suffix.
		Sprite sprite = Instantiate(this);
		sprite.name = name;
		sprite.parent = parent;
		return sprite;
	}

	public static Sprite Create(Transform parent, float size = 1)
	{
		GameObject gameObject = new GameObject("Sprite");
		// AddComponent adds the required MeshFilter and MeshRenderer and runs OnEnable, which
		// builds a mesh with size 0; SetSize then only replaces its vertices.
		Sprite sprite = gameObject.AddComponent<Sprite>();
		sprite.parent = parent;
		sprite.SetSize(size);
		return sprite;
	}

	public void SetFrame(int value)
	{
		if (mesh == null)
		{
			frame = value;
			mesh = GenerateMesh(Vector3.zero, size, frame, frames.cols, frames.rows, color);
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			meshFilter.mesh = mesh;
		}
		else
		if (frame != value)
		{
			frame = value;
			mesh.uv = GetUVs(frame, frames.cols, frames.rows);
		}
	}

	public void SetSize(float value)
	{
		size = value;
		if (mesh == null)
		{
			mesh = GenerateMesh(Vector3.zero, size, frame, frames.cols, frames.rows, color);
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			meshFilter.mesh = mesh;
		}
		else
		{
			mesh.vertices = GetVertices(Vector3.zero, size);
		}
	}

	public void ResetColor()
	{
		SetColor(Color.white);
	}

	public void SetColor(Color value)
	{
		color = value;
		if (mesh == null)
		{
			mesh = GenerateMesh(Vector3.zero, size, frame, frames.cols, frames.rows, color);
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			meshFilter.mesh = mesh;
		}
		else
		{
			mesh.colors = GetColors(color);
		}
	}

	[ContextMenu("Generate")]
	void Generate()
	{
		// Dropping the mesh makes SetSize build a fresh one from every current field.
		mesh = null;
		SetSize(size);
		SetFrame(frame);
	}

	Mesh GenerateMesh(Vector3 point, float size, int frame, int cols, int rows, Color color)
	{
		Mesh mesh = new Mesh();
		mesh.vertices = GetVertices(point, size);
		mesh.uv = GetUVs(frame, cols, rows);
		mesh.triangles = GetTriangles(0);
		mesh.colors = GetColors(color);
		mesh.RecalculateNormals();

		return mesh;
	}

	Vector2[] GetUVs(int offset, int cols, int rows)
	{
		// Frames run along u, then down rows along v from v = 0: with 2 by 2 and offset 3, w = h =
		// 0.5, and column 1 and row 1 give u and v from 0.5 to 1. An offset of cols times rows or
		// more pushes v to 1 or beyond.
		float w = 1f / cols;
		float h = 1f / rows;
		return new Vector2[] {
			new Vector2((offset % cols) * w, (offset / cols) * h),
			new Vector2((offset % cols) * w, (offset / cols) * h + h),
			new Vector2((offset % cols) * w + w, (offset / cols) * h + h),
			new Vector2((offset % cols) * w + w, (offset / cols) * h)
		};
	}

	Vector3[] GetVertices(Vector3 point, float size)
	{
		// Size 1 gives corners at x and z of plus or minus 0.5, all at y = 0.
		float halfSize = size / 2;
		return new Vector3[] {
			point + (Vector3.left + Vector3.back) * halfSize,
			point + (Vector3.left + Vector3.forward) * halfSize,
			point + (Vector3.right + Vector3.forward) * halfSize,
			point + (Vector3.right + Vector3.back) * halfSize,
		};
	}

	Color[] GetColors(Color color, int count = 4)
	{
		// The array is allocated once and refilled on each call, so every call returns the same
		// array.
		if (colors == null)
		{
			colors = new Color[count];
		}

		for (int i = 0; i < count; i++)
		{
			colors[i] = color;
		}

		return colors;
	}

	int[] GetTriangles(int offset = 0)
	{
		// Triangles 0-1-2 and 2-3-0 wind clockwise seen from +Y, so Unity treats the top side as
		// the front.
		return new int[] {
			offset + 0, offset + 1, offset + 2,
			offset + 2, offset + 3, offset + 0
		};
	}
}
