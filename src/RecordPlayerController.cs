/*
 * Replays a recorded run by position. Events from a GameRecord fire when the controlled player's x
 * reaches each event's distance, with one stream for the user's own actions and one for enemy
 * events. Jump events set a timer that IsJumping reports, and ability events fire only when the
 * player could cast. When the player stops making progress, StuckProcess adds short jumps.
 * LoadRecord must be called before the first Update.
 */
using UnityEngine;

public class RecordPlayerController : PlayerControllerBase
{
    const float STUCK_TIMER = 0.35f;
    GameRecord gameRecord;
    float jumpTimer;

    GameRecord.RecordEvent currentUserDistanceEvent;
    GameRecord.RecordEvent currentEnemyDistanceEvent;

    float userEventPause;
    float enemyEventPause;

    GameRecord.RecordEvent lastUserDistanceEvent;
    GameRecord.RecordEvent lastEnemyDistanceEvent;
    float stuckTimer;
    float lastPlayerDistance;

    void Update()
    {
        if (jumpTimer > 0)
            jumpTimer -= Time.deltaTime;

        if (currentUserDistanceEvent.Action == GameRecord.RecordAction.None && gameRecord.HasNextUserDistanceEvent)
        {
            var newRecordEvent = gameRecord.NextUserDistanceRecordEvent();
            // A jump recorded within 0.03 of the previous jump's distance waits for the recorded
            // time between the two, so repeated jumps at one spot keep their spacing.
            if (Mathf.Abs(newRecordEvent.Distance - lastUserDistanceEvent.Distance) < 0.03 &&
                newRecordEvent.Action == GameRecord.RecordAction.Jump && lastUserDistanceEvent.Action == GameRecord.RecordAction.Jump)
            {
                userEventPause = newRecordEvent.Time - lastUserDistanceEvent.Time;
            }
            else
            {
                userEventPause = 0;
            }

            currentUserDistanceEvent = newRecordEvent;

            lastUserDistanceEvent = currentUserDistanceEvent;
            stuckTimer = 0;
        }

        // Events fire once x reaches their distance; a wall jump also enters this block up to 0.16
        // before its distance, so it can trigger on wall contact.
        if (
            (currentUserDistanceEvent.Action != GameRecord.RecordAction.None && 
              userEventPause <= 0 && currentUserDistanceEvent.Distance <= ControlledPlayer.transform.position.x) 
            ||
            (currentUserDistanceEvent.Action == GameRecord.RecordAction.Jump &&
              userEventPause <= 0 && currentUserDistanceEvent.WallJump && currentUserDistanceEvent.Distance <= ControlledPlayer.transform.position.x + 0.16f))
        {

            // Wall jumps fire only on upper-body contact or once x is at least 0.05 past the
            // distance. Example: for distance 5.0, x = 4.9 enters the block but waits, and x =
            // 5.05 performs the jump.
            if (currentUserDistanceEvent.Action != GameRecord.RecordAction.Jump || !currentUserDistanceEvent.WallJump)
            {
                PerformAction(currentUserDistanceEvent);
                currentUserDistanceEvent = default(GameRecord.RecordEvent);
            }
            else if ((currentUserDistanceEvent.Action == GameRecord.RecordAction.Jump && currentUserDistanceEvent.WallJump &&
                ControlledPlayer.upperBodyGroundTouchDetector.IsOnGround) ||
                currentUserDistanceEvent.Distance <= ControlledPlayer.transform.position.x - 0.05f)
            {
                PerformAction(currentUserDistanceEvent);
                currentUserDistanceEvent = default(GameRecord.RecordEvent);
            }
            else
            {
                StuckProcess();
            }
            
        }
        else if (userEventPause > 0)
        {
            // The pause counts down only while the event is held back, since both fire conditions
            // require the pause to be over.
            userEventPause -= Time.deltaTime;
        }
        else
        {
            // Also runs when no user event is pending, so the player still gets out of stuck spots
            // after the record runs out.
            StuckProcess();
        }


        if (currentEnemyDistanceEvent.Action == GameRecord.RecordAction.None && gameRecord.HasNextEnemyDistanceEvent)
        {
            var newEvent = gameRecord.NextEnemyDistanceRecordEvent();
            //Enemy is in same distance than the last enemy - but time is different - process pause!
            if (newEvent.Distance == lastEnemyDistanceEvent.Distance)
            {
                // An enemy event at exactly the previous enemy distance waits for the recorded
                // time difference; enemy events never use stuck detection.
                enemyEventPause = newEvent.Time - lastEnemyDistanceEvent.Time;
            }
            else
            {
                enemyEventPause = 0;
            }
            currentEnemyDistanceEvent = newEvent;
            lastEnemyDistanceEvent = newEvent;
        }

        if (currentEnemyDistanceEvent.Action != GameRecord.RecordAction.None && enemyEventPause <= 0)
        {
            if (currentEnemyDistanceEvent.Distance <= ControlledPlayer.transform.position.x)
            {
                PerformAction(currentEnemyDistanceEvent);

                currentEnemyDistanceEvent = default(GameRecord.RecordEvent);
            }
        }
        else if (enemyEventPause > 0)
        {
            enemyEventPause -= Time.deltaTime;
        }

        

    }

    void StuckProcess()
    {

        // Once stuck for longer than 0.35 s, a 0.01 s jump is requested whenever both detectors
        // touch ground and the player is not jumping. stuckTimer is reset only when the next user
        // event is fetched, so this repeats until then.
        if (stuckTimer > STUCK_TIMER)
        {
            if (jumpTimer <= 0 && !ControlledPlayer.inJump &&
                ControlledPlayer.groundTouchDetector.IsOnGround && ControlledPlayer.upperBodyGroundTouchDetector.IsOnGround)
            {
                jumpTimer = 0.01f;
            }

        } else if (Mathf.Abs(lastPlayerDistance - ControlledPlayer.transform.position.x) < 0.01f)
        {
            // Movement is measured from lastPlayerDistance, which updates only after a move of
            // 0.01 or more, so slow creeping still adds to stuck time.
            stuckTimer += Time.deltaTime;
        } else
        {
            lastPlayerDistance = ControlledPlayer.transform.position.x;
        }
    }

    void PerformAction(GameRecord.RecordEvent recordEvent)
    {
        switch (recordEvent.Action)
        {
            case GameRecord.RecordAction.None:
                break;
            case GameRecord.RecordAction.Jump:
                // IsJumping stays true for JumpLength seconds while Update counts the timer down.
                jumpTimer = recordEvent.JumpLength;
                break;
            case GameRecord.RecordAction.Ability1:
                // Abilities fire only with enough mana, no cooldown, and the player not stunned,
                // silenced or dead; otherwise the event is dropped and not retried.
                if (ControlledPlayer.Abilities.SelectedAbility1.manaCost <= ControlledPlayer.mana &&
                    ControlledPlayer.Abilities.SelectedAbility1.CooldownProgress == 0 &&
                    !ControlledPlayer.IsStunned && !ControlledPlayer.IsSilenced && !ControlledPlayer.IsDead)
                    ControlledPlayer.ExecuteAbility1();
                break;
            case GameRecord.RecordAction.Ability2:
                if (ControlledPlayer.Abilities.SelectedAbility2.manaCost <= ControlledPlayer.mana &&
                    ControlledPlayer.Abilities.SelectedAbility2.CooldownProgress == 0 &&
                    !ControlledPlayer.IsStunned && !ControlledPlayer.IsSilenced && !ControlledPlayer.IsDead)
                    ControlledPlayer.ExecuteAbility2();
                break;
            default:
                break;
        }
    }

    public void LoadRecord(GameRecord gameRecord)
    {
        this.gameRecord = gameRecord;
        this.gameRecord.Reset();
        currentUserDistanceEvent = new GameRecord.RecordEvent() { Action = GameRecord.RecordAction.None };
        currentEnemyDistanceEvent = new GameRecord.RecordEvent() { Action = GameRecord.RecordAction.None };
        Debug.Log(this.gameRecord.ExportRecord().ToString());
    }

   

    public override bool IsJumping()
    {
        return  jumpTimer > 0;

    }
}
