using UnityEngine;
using UnityEngine.UI;

public class FadeOverlay : MonoBehaviour
{
    public static FadeOverlay Instance { get; set; }
    [SerializeField]
    private AnimationCurve fadeInCurve;
    [SerializeField]
    private AnimationCurve fadeOutCurve;
    [SerializeField]
    private Image fadeImage;
    private float animationDuration;
    private float animationTime;
    private bool fadeIn;

    // Use this for initialization
    private void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    private void Start()
    {
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    private void Update()
    {
        // A zero or negative duration skips the curve entirely, so a fade-in with zero duration hides
        // the overlay on the next frame.
        if (animationTime < animationDuration)
        {
            animationTime += Time.deltaTime;
            // The ratio is clamped to 1 because the last step can overshoot the duration; with 1s
            // and steps of 0.3s the time reaches 1.2.
            float opacity = fadeIn ? 
                fadeInCurve.Evaluate(Mathf.Min(animationTime / animationDuration, 1.0f)) :
                fadeOutCurve.Evaluate(Mathf.Min(animationTime / animationDuration, 1.0f));
            fadeImage.color = new Color(fadeImage.color.r, fadeImage.color.g, fadeImage.color.b, opacity);
        }
        else if (fadeIn)
        {
            // Only a finished fade-in deactivates the overlay; a finished fade-out leaves it
            // active and covering the screen.
            gameObject.SetActive(false);
        }
    }

    public void FadeIn(float duration)
    {
        fadeIn = true;
        animationTime = 0;
        animationDuration = duration;
        // Alpha is forced to fully opaque first, so the frame before the first Update already
        // covers the screen.
        fadeImage.color = new Color(fadeImage.color.r, fadeImage.color.g, fadeImage.color.b, 1.0f);
        gameObject.SetActive(true);
    }

    public void FadeOut(float duration)
    {
        fadeIn = false;
        animationTime = 0;
        animationDuration = duration;
        fadeImage.color = new Color(fadeImage.color.r, fadeImage.color.g, fadeImage.color.b, 0);
        gameObject.SetActive(true);
    }
}
