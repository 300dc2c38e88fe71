using UnityEngine;

/// <summary>
/// A line over the hero, kept for its time. A new line replaces it only at the same or a higher
/// priority.
/// </summary>
public class DialogView : MonoBehaviour {
	public string text { get; private set; }

	float timer;
	int priority;

	public void Show(string text, float time, int priority) {
		if (this.text == null || priority >= this.priority) {
			this.text = text;
			this.priority = priority;
			timer = time;
		}
	}

	void Update() {
		if (text != null) {
			timer -= Time.deltaTime;
			if (timer <= 0) {
				text = null;
			}
		}
	}
}
