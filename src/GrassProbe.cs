using UnityEngine;

/// <summary>
/// Marks the trigger on the tip of a grass straw (GrassRenderer). It shares the block's layer but is
/// no ground, so GroundTouchDetector leaves it out.
/// </summary>
public class GrassProbe : MonoBehaviour
{
}
