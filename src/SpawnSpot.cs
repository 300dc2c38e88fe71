/*
 * Clones objects at this spot under its own transform; the editor cube's colour comes from type.
 */
using UnityEngine;

public class SpawnSpot : AObject
{
	public enum Type
	{
		Misc,
		Vehicle,
	}
	public bool randomRotate;
	public Vector3 randomAngle;
	public Type type;
	readonly Color[] gizmosColors = new Color[]
	{
		Color.yellow,
		Color.blue,
	};

	public GameObject InstantiateObject(GameObject obj)
	{
		// One random factor scales all three axes: randomAngle (0, 360, 0) with Random.value 0.25
		// gives 90 degrees about Y.
		GameObject item = Object.Instantiate(
			obj,
			position,
			randomRotate ? 
			Quaternion.Euler(Vector3.Lerp(Vector3.zero, randomAngle, Random.value)) : 
			rotation);

		item.transform.parent = goTransform;

		return item;
	}

	void OnDrawGizmos()
	{
		Gizmos.color = gizmosColors[(int)type];
		Gizmos.DrawCube(position, Vector3.one * 0.25f);
	}
}
