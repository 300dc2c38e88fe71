using UnityEngine;

/// <summary>
/// The camera rig: its position is the point looked at. It follows the centre of its targets, or
/// stays where MoveTo put it, and is pushed along when a tracked point leaves its border radius.
/// disableControl is read by the host's camera input.
/// </summary>
public class DynamicCamera : MonoBehaviour {
	public float borderRadius = 5.0f;

	public bool disableControl { get; set; }

	AObject[] targets = new AObject[0];

	static DynamicCamera cameraReference;

	public static DynamicCamera Find() {
		if (cameraReference == null) {
			cameraReference = FindObjectOfType<DynamicCamera>();
		}
		return cameraReference;
	}

	public void Follow(params AObject[] targets) {
		this.targets = targets;
	}

	/// <summary>
	/// With release set the targets followed so far are dropped, so the camera stays at point.
	/// </summary>
	public void MoveTo(Vector3 point, bool release) {
		if (release) {
			targets = new AObject[0];
		}
		transform.position = point;
	}

	public void UpdateBorderPosition(Vector3 point) {
		var offset = point - transform.position;
		offset.y = 0;
		var distance = offset.magnitude;
		if (distance > borderRadius) {
			transform.position += offset / distance * (distance - borderRadius);
		}
	}

	void LateUpdate() {
		int count = 0;
		var centre = Vector3.zero;
		foreach (var target in targets) {
			if (target != null) {
				centre += target.position;
				count++;
			}
		}
		if (count > 0) {
			transform.position = centre / count;
		}
	}
}
