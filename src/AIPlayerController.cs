/*
 * Drives a Player from level trigger zones instead of input. Jump zones start a countdown during
 * which IsJumping reports true. Follow zones set a target x relative to FollowTransform, and
 * FixedUpdate turns the gap into followSpeed every physics step. SpeedModifier adds followSpeed to
 * the base modifier, so the correction grows with the distance from the target. Ability zones fire
 * abilities as the player enters them.
 */
using UnityEngine;

public class AIPlayerController : PlayerControllerBase {

    public enum FollowDistanceType
    {
        None,
        Lead,       //The distance you going to stay from the transform (positive or negative direction)
        Follow      //The distance you going to stay always in the negative direction of transform
    }

    bool disableJump;
    float isJumpingTime;
    bool isJumping;

    public float FollowDistance { get; set; }
    public Transform FollowTransform { get; set; }
    public FollowDistanceType FollowType { get; set; }
    public float followSpeed;
    public float FollowInertia { get; set; }

    public override float SpeedModifier
    {
        get
        {
            return base.SpeedModifier + followSpeed;
        }
    }

    void FixedUpdate () {
        if (isJumpingTime > 0)
        {
            isJumpingTime -= Time.fixedDeltaTime;
            isJumping = !disableJump;
        }
        else
        {
            // When both the lower and upper body detectors touch ground, a 0.01 s window is primed
            // so the next step reports a jump; this step still reports false.
            if (ControlledPlayer.groundTouchDetector.IsOnGround && ControlledPlayer.upperBodyGroundTouchDetector.IsOnGround)
                isJumpingTime = 0.01f;
            isJumping = false;
        }


        
        switch (FollowType)
        {
            case FollowDistanceType.Lead:
                // Lead targets FollowTransform.x + FollowDistance: with the target at 10, a
                // distance of 2 and x at 11, followSpeed is -(11 - 2 - 10) = 1.
                followSpeed = -(((transform.position.x - FollowDistance) - FollowTransform.position.x));
                break;
            case FollowDistanceType.Follow:
                // Follow targets FollowTransform.x - FollowDistance: with the target at 10, a
                // distance of 2 and x at 7, followSpeed is 10 - 2 - 7 = 1. Both modes need
                // FollowTransform to be set.
                followSpeed = -((transform.position.x - (FollowTransform.position.x - FollowDistance)));
                break;
            default:
                followSpeed = 0;
                break;
        }
    }
	
    public override bool IsJumping()
    {
        return isJumping;
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.CompareTag("AIJumpControl"))
        {
            var jumpControl = collider.GetComponent<AIJumpControl>();
            isJumpingTime = jumpControl.JumpTime;
            disableJump = jumpControl.DisableJump;
            
        }
        else if (collider.CompareTag("AIFollowControl"))
        {
            var followControl = collider.GetComponent<AIFollowControl>();
            FollowDistance = followControl.FollowDistance;
            FollowType = followControl.FollowType;
        }
        else if (collider.CompareTag("AIAbilityControl"))
        {
            var abilityControl = collider.GetComponent<AIAbilityControl>();
            if (abilityControl.Use1Ability)
                ControlledPlayer.ExecuteAbility1();

            if (abilityControl.Use2Ability)
                ControlledPlayer.ExecuteAbility2();
            
        }

    }

    void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.CompareTag("AIJumpControl"))
        {
            var jumpControl = collider.GetComponent<AIJumpControl>();
            // Only a zone that itself disables jumping re-enables it on exit, so leaving an
            // ordinary jump zone keeps an earlier disable in place.
            if(disableJump && jumpControl.DisableJump)
                disableJump = false;

        }
    }
}
