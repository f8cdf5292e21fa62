/*
 * Plays every configured effect clip through AudioManager at this object's transform, one call per
 * clip in array order.
 */
using UnityEngine;

public class AudioEffect : MonoBehaviour
{
    [SerializeField]
    private EffectClip[] effectClip;

    public void PlayEffect()
    {
        for (int i = 0; i < effectClip.Length; i++)
        {
            AudioManager.PlayEffect(effectClip[i], transform);
        }
    }
}
