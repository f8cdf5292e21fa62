/*
 * Each LateUpdate, in edit mode too, sets orthographic size to the constant times viewport height;
 * a half-height viewport gets half the size.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EnforcedFieldOfView : MonoBehaviour
{
    [SerializeField]
    private float ortographicSizeConstant;

    private Camera camera;
    private void Start()
    {
        camera = GetComponent<Camera>();
    }

    private void LateUpdate()
    {
        camera.orthographicSize = ortographicSizeConstant * camera.rect.height;
    }
}
