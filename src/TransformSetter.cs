/*
 * Applies an inspector-set world position, Euler rotation in degrees and local scale whenever
 * SetTransform is called.
 */
using UnityEngine;

public class TransformSetter : MonoBehaviour {
    [SerializeField]
    private Vector3 position;
    [SerializeField]
    private Vector3 rotation;
    [SerializeField]
    private Vector3 scale;

    public void SetTransform() {
        transform.position = position;
        transform.rotation = Quaternion.Euler(rotation);
        transform.localScale = scale;
    }
}
