// Stand-in for the standard assets' blur image effect (UnityStandardAssets.ImageEffects): it
// keeps its intensity; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Blur : MonoBehaviour
    {
        public float blurIntesity;

        public bool IsSuported
        {
            get { return true; }
        }
    }
}
