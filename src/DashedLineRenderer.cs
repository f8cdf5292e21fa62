/*
 * Lays dashes along a curved path between two transforms on a LineRenderer, in edit mode as well.
 * The path is the straight line from startObject to endObject, raised in y by an AnimationCurve
 * and sampled curveSampling times. The distances between samples give its length, and a dash is
 * placed after each equal share of that length. The material's texture repeats once per dash, and
 * endObject is turned toward the last stretch of the path. Points are computed in Start.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DashedLineRenderer : MonoBehaviour
{
    [SerializeField]
    private Transform startObject;
    [SerializeField]
    private Transform endObject;
    [SerializeField]
    private Vector3 startPosition;
    [SerializeField]
    private Vector3 endPosition;
    [SerializeField]
    private float dashLength;
    [SerializeField]
    private int dashNumber;
    [SerializeField]
    private int curveSampling;
    [SerializeField]
    private AnimationCurve curve;
    [SerializeField]
    private float curveLength;
    [SerializeField]
    private LineRenderer lineRenderer;

    private Renderer rend;
    private float[] distanceSamples;
    private Vector3 startEndVector;

    private void Start()
    {
        rend = GetComponent<Renderer>();
        CalculatePoints();
    }

    private void CalculatePoints()
    {
        // The cached endpoints skip the rebuild when neither transform has moved since they were
        // stored.
        if (startPosition == startObject.localPosition && endPosition == endObject.localPosition)
        {
            return;
        }
        startPosition = startObject.localPosition;
        endPosition = endObject.localPosition;
        rend.material.mainTextureScale = new Vector2(dashNumber, 1.0f);
        startEndVector = endObject.localPosition - startObject.localPosition;
        // Four vertices per dash plus one closing vertex at the path's end; e.g. 5 dashes need 21.
        lineRenderer.SetVertexCount(dashNumber * 4 + 1);
        CalculateDistanceSamples();

        int index = 0;
        float movement = 0.0f;
        // Spacing between dashes: with a curve length of 12 and 5 dashes, a dash is placed after
        // every 2 units.
        float maxMovement = curveLength / (dashNumber + 1);
        for (int i = 0; i < curveSampling; i++)
        {
            movement += distanceSamples[i];
            // index < dashNumber * 4 caps the count at dashNumber dashes and leaves the last slot
            // for the end point; whatever is left after the subtraction carries into the next
            // spacing.
            if (movement > maxMovement && index < dashNumber * 4)
            {
                movement -= maxMovement;
                Vector3 curvePoint = GetCurvePoint(i);
                Vector3 curvePointNext = GetCurvePoint(i + 1);
                // Half the dash length along the local path direction, taken toward the next
                // sample; the fourth vertex sits just past the dash end.
                Vector3 direction = (curvePointNext - curvePoint).normalized * (dashLength / 2);
                lineRenderer.SetPosition(index++, curvePoint - direction);
                lineRenderer.SetPosition(index++, curvePoint);
                lineRenderer.SetPosition(index++, curvePoint + direction);
                lineRenderer.SetPosition(index++, curvePoint + direction * 1.1f);
            }
        }
        lineRenderer.SetPosition(dashNumber * 4, GetCurvePoint(curveSampling));
        // Converts the second-to-last sample to world space, so that LookAt turns endObject back
        // along the final segment of the path.
        endObject.LookAt(transform.localToWorldMatrix.MultiplyPoint(GetCurvePoint(curveSampling - 1)));
    }

    /// <summary>
    /// Must run after startEndVector is set, because GetCurvePoint uses it. It also rewrites
    /// curveLength, which the spacing then uses. Index 0 stays zero, and the first distance is
    /// measured from startPosition to sample 1.
    /// </summary>
    private void CalculateDistanceSamples()
    {
        distanceSamples = new float[curveSampling];
        distanceSamples[0] = 0.0f;
        curveLength = 0.0f;

        Vector3 start = startPosition;
        for (int i = 1; i < curveSampling; i++)
        {
            Vector3 point = GetCurvePoint(i);
            distanceSamples[i] = (point - start).magnitude;
            start = point;
            curveLength += distanceSamples[i];
        }
    }

    private Vector3 GetCurvePoint(int sampleIndex)
    {
        // The sample index divided by curveSampling, so index curveSampling gives the end point
        // plus the curve's value at 1; e.g. sample 50 of 100 is the midpoint raised by curve(0.5).
        float fraction = sampleIndex / (float)curveSampling;
        return startObject.localPosition + startEndVector * fraction + new Vector3(0.0f, curve.Evaluate(fraction), 0.0f);
    }
}
