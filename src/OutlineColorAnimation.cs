/*
 * Pulses the alpha of this object's Outline every physics step over a 1 second cycle. Alpha falls
 * from 0.5 to 0 at the half-second mark and climbs back to 0.5.
 */
using UnityEngine;
using UnityEngine.UI;

public class OutlineColorAnimation : MonoBehaviour {
	Outline outline;
	float currentTime;
	float animationLengthHalf;
	float animationLenght = 1.0f;

	// Use this for initialization
	void Start () {
		outline = GetComponent<Outline>();
		animationLengthHalf = animationLenght / 2;
	}

	void FixedUpdate () {
		currentTime += Time.fixedDeltaTime;
		if (currentTime > animationLenght) {
			currentTime = 0;
		}

		var alpha = Mathf.Abs(currentTime - animationLengthHalf) / animationLenght;
		outline.effectColor = new Color(outline.effectColor.r, outline.effectColor.g, outline.effectColor.b, alpha);
	}
}
