using UnityEngine;

/// <summary>
/// Plays a timed scale and colour animation on one sprite. Play sets the start state, Update
/// samples both curves as time runs from 0 to 1, and Reset restores full scale and lastColor.
/// </summary>
public class SpriteAnimation : MonoBehaviour {
	public Sprite sprite;
	public Color firstColor = new Color(1, 1, 1, 0);
	public Color lastColor = Color.white;
	public AnimationCurve scaleCurve;
	public AnimationCurve alphaCurve;
	public float animationTime;
	float animationTimer;

	public void Play(Sprite sprite)
	{
		if (sprite != null)
		{
			this.sprite = sprite;
			animationTimer = animationTime;
			sprite.localScale = Vector3.one * scaleCurve.Evaluate(0);
			sprite.SetColor(Color.Lerp(firstColor, lastColor, alphaCurve.Evaluate(0)));
		}
	}

	public void Reset()
	{
		if (sprite != null)
		{
			animationTimer = 0;
			sprite.localScale = Vector3.one;
			sprite.SetColor(lastColor);
			sprite = null;
		}
	}

	void Update() {
		if (animationTimer > 0)
		{
			animationTimer -= Time.deltaTime;
			// For an animationTime of 0.5 with 0.25 left, time is 0.5; the last frame can push it
			// past 1.
			float time = 1 - animationTimer / animationTime;
			sprite.localScale = Vector3.one * scaleCurve.Evaluate(time);
			sprite.SetColor(Color.Lerp(firstColor, lastColor, alphaCurve.Evaluate(time)));
		}
	}
}
