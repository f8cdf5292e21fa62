/*
 * Caches its Rigidbody2D in Awake. In Start it records the parent transform, the parent's starting
 * position and its own local offset. The oscillation and speed settings are serialized inspector
 * values.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class ClothFlatter : MonoBehaviour
{
    private Rigidbody2D rigidBody;

    [SerializeField]
    private AnimationCurve oscilationCurve;

    [SerializeField]
    private float oscilationRange;

    [SerializeField]
    private float speedRange;

    [SerializeField]
    private float oscilationSpeed;

    [SerializeField]
    private AnimationCurve speedIntensity;

    private Vector3 positionOffset;
    private Transform parentTransform;

    private Vector3 lastPosition;


    private void Awake()
    {
        rigidBody = GetComponent<Rigidbody2D>();
    }

    private void Start()
    {
        // Reads transform.parent, so the object must have a parent when Start runs.
        parentTransform = transform.parent.transform;
        lastPosition = parentTransform.position;
        positionOffset = transform.localPosition;
    }
}
