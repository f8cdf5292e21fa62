/*
 * Watches a pooled AudioSource on each physics step, raises AudioFinished once playback stops and
 * recycles the object, and ramps volume linearly for fades. Start caches the components, so it
 * must run before the seeking FadeIn overload.
 */
using UnityEngine;

/// <summary>
/// Custom wrapper for AudioSource to allow set callback when audio source clip finish.
/// </summary>
public class ManagedAudioSource : MonoBehaviour
{
    public event AudioFinishedCallback AudioFinished;

    private AudioSource audioSource;
    private PooledObject pooledObject;

    private float fadeDuration;
    private float fadeTime;
    private bool fadeIn;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        pooledObject = GetComponent<PooledObject>();
    }

    void FixedUpdate()
    {
        // If playing is done
        if (!audioSource.isPlaying)
        {
            // Handlers run before the object goes back to the pool.
            OnAudioFinished();
            pooledObject.RecycleObject();
        }
        else if (fadeTime < fadeDuration)
        {
            fadeTime += Time.fixedDeltaTime;

            // Elapsed fraction is clamped to 1: 0.5 s into a 2 s fade gives volume 0.25 when
            // fading in and 0.75 when fading out.
            audioSource.volume = fadeIn ?  Mathf.Min(fadeTime / fadeDuration, 1) : 1 - Mathf.Min(fadeTime / fadeDuration, 1);
        }
    }

    protected virtual void OnAudioFinished()
    {
        if (AudioFinished != null)
        {
            AudioFinished();

            // Cleared after one call so handlers run only once.
            AudioFinished = null;
        }
    }

    public void ForceStop()
    {
        // Drops the handlers without stopping audio, so the later finish recycles the object
        // silently.
        AudioFinished = null;
    }

    public void FadeIn(float second, float fadeInDuration)
    {
        // seek 
        fadeIn = true;
        audioSource.time = second;
        fadeTime = 0;
        fadeDuration = fadeInDuration;
    }

    public void FadeIn(float fadeInDuration)
    {
        fadeIn = true;
        fadeTime = 0;
        fadeDuration = fadeInDuration;
    }

    public void FadeOut(float fadeOutDuration)
    {
        fadeIn = false;
        fadeTime = 0;
        fadeDuration = fadeOutDuration;
    }
}
