/*
 * Each frame, moves this object to the hinge's connected anchor, converted from the connected
 * body's local space into world space.
 */
using UnityEngine;

[RequireComponent(typeof(HingeJoint2D))]
public class JointPositionFix : MonoBehaviour
{
    private Transform parentJointTransform;
    private Vector2 anchor;

    void Start()
    {
        this.parentJointTransform = this.GetComponent<HingeJoint2D>().connectedBody.transform;
        // The anchor is read once here, so later edits to the joint's connectedAnchor are not
        // followed.
        this.anchor = this.GetComponent<HingeJoint2D>().connectedAnchor;
    }

    void Update()
    {
        transform.position = parentJointTransform.TransformPoint(anchor.x, anchor.y, 0);
    }
}
