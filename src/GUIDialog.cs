using UnityEngine;
using UnityStandardAssets.ImageEffects;
using UnityEngine.UI;

// Used for creating GUI dialog, with blur background and controlling blur effect
public class GUIDialog : MonoBehaviour
{

	// duration in seconds of animation effect
	public float animationDuration = 0.5f;
	// Animation curve used for background effect
	public AnimationCurve animationCurve;
	/// <summary>
	/// Only drives the blur when the blur component reports it is supported; otherwise the plain
	/// background alpha is used.
	/// </summary>
	public Blur blur;
	public float backgroundAlpha;

	[SerializeField] private float backgroundAlphaNoEffect;

	private float animationTime;
	// For simple background effect without blur
	public Image backgroundImage;
	public Camera backgroundCamera;

	void Start ()
	{
		// Set background image only in case if camera is not set
		if (backgroundCamera != null) {
			backgroundImage.enabled = false;
		}
	}

	void Update ()
	{
		// Once animationTime reaches animationDuration the effect stops updating, so SkipAnimation
		// sets it equal to the duration to freeze the final state.
		if (animationTime < animationDuration) {
			// increase total animation time, according to current Time.deltaTime
			animationTime += Time.deltaTime;
			// Evaluate background effect as current animation time per total animation duration
			float curveValue = animationCurve.Evaluate (Mathf.Min (animationTime / animationDuration, 1));

			// In case of blur effect support, use it to display background
			if (blur.IsSuported) {
				SetBackgroundAlpha (backgroundAlpha * curveValue);

				blur.blurIntesity = curveValue;
				if (!blur.enabled) {
					blur.enabled = true;
				}
				// In case of blur effect not support, keep it off and display simple transparent background
			} else {
				SetBackgroundAlpha (backgroundAlphaNoEffect * curveValue);
			}
		}
	}

	// Resets whole animation
	public void ResetAnimation ()
	{
		SetBackgroundAlpha (0f);
		blur.blurIntesity = 0f;
		// ResetAnimation must run before each reshow, otherwise Update sees a finished animation
		// and nothing fades in.
		blur.enabled = false; 
		animationTime = 0f;
	}

	// Skip entire animation, just display desired result
	public void SkipAnimation ()
	{
		if (blur.IsSuported) {
			SetBackgroundAlpha (backgroundAlpha);
			blur.enabled = true;
			blur.blurIntesity = 1f;
		} else {
			SetBackgroundAlpha (backgroundAlphaNoEffect);
		}
		animationTime = animationDuration;
	}

	private void SetBackgroundAlpha (float alpha)
	{
		// Change alpha of color related with background, based on used background type (image or camera)
		if (backgroundCamera != null) {
			// Only the alpha changes; the colour channels set in the editor are kept.
			backgroundCamera.backgroundColor = new Color (backgroundCamera.backgroundColor.r, backgroundCamera.backgroundColor.g, backgroundCamera.backgroundColor.b, alpha);
		} else {
			backgroundImage.color = new Color (backgroundImage.color.r, backgroundImage.color.g, backgroundImage.color.b, alpha);
		}
	}

}
