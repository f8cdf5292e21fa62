/*
 * Fades the alpha of either a particle system's start color or a sprite's color, chosen by
 * objectType, along fadeCurve scaled by startAlpha. StartFade sets an end time, Update writes the
 * alpha each frame until that time, and ResetFade restores startAlpha with the same RGB. The
 * target component is looked up from componentContainer.
 */
using UnityEngine;

public class EmissionColorFade : MonoBehaviour
{
    private bool isObjectSet;
    public GameObject componentContainer;
    public ObjectType objectType;

    public float startAlpha;
    public float fadeTime;
    public AnimationCurve fadeCurve;
    private float fadeOffset;

    private ParticleSystem particleSystem;
    private SpriteRenderer spriteRenderer;
    public enum ObjectType
    {
        ParticleSystem,
        SpriteRenderer
    }
    public Color EmissionColor
    {
        set
        {
            // The component is looked up on first use, so the property also works when it is
            // called before Start.
            if (!isObjectSet)
            {
                SetObjectType();
            }
            switch (objectType)
            {
                case ObjectType.ParticleSystem:
                    {

                        particleSystem.startColor = value;
                        break;
                    }
                case ObjectType.SpriteRenderer:
                    {
                        spriteRenderer.color = value;
                        break;
                    }
                default: break;
            }
        }
        get
        {
            if (!isObjectSet)
            {
                SetObjectType();
            }
            switch (objectType)
            {
                case ObjectType.ParticleSystem:
                    {

                        return particleSystem.startColor;
                    }
                case ObjectType.SpriteRenderer:
                    {
                        return spriteRenderer.color;
                    }
                // A type with no matching case reads as white.
                default: return Color.white;
            }
        }
    }

    private void SetObjectType()
    {
        switch (objectType)
        {
            case ObjectType.ParticleSystem:
                {
                    particleSystem = componentContainer.GetComponent<ParticleSystem>();
                    break;
                }
            case ObjectType.SpriteRenderer:
                {
                    spriteRenderer = componentContainer.GetComponent<SpriteRenderer>();
                    break;
                }
        }
        isObjectSet = true;
    }

    private void Start()
    {
        SetObjectType();
    }

    private void Update()
    {
        // Runs only until fadeOffset; it starts at 0, so nothing fades before StartFade is called.
        if (fadeOffset > Time.time)
        {
            // Progress runs from 0 at the start to 1 at the end: with fadeTime 2 and StartFade at
            // time 10, time 11 gives 0.5, so alpha is curve(0.5) * startAlpha. The last frame
            // before the end time sets the final alpha.
            float emissionAlpha = fadeCurve.Evaluate(1.0f - (fadeOffset - Time.time) / fadeTime) * startAlpha;
            EmissionColor = new Color(EmissionColor.r, EmissionColor.g, EmissionColor.b, emissionAlpha);
        }
    }

    public void StartFade()
    {
        fadeOffset = Time.time + fadeTime;
    }

    public void ResetFade()
    {
        EmissionColor = new Color(EmissionColor.r, EmissionColor.g, EmissionColor.b, startAlpha);
    }
}
