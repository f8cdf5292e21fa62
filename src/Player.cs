/*
 * Runs one racer in a two-player or solo run, in one of two modes. When the player is local
 * (isMyPlayer) or has a PlayerController, Update turns controller input into run speed and a held,
 * variable-height jump, and leaps, abilities and death are logged as numbered events in the
 * InterpolationEventsRecorder. OnPhotonSerializeView sends that player's position and animation
 * flags each network tick. On other clients the received PlayerStates go into an
 * InterpolationBuffer, Update applies the buffered state, and the buffer's event callback replays
 * the logged events. FixedUpdate and FinishRun decide win, loss and tutorial quest progress, and
 * in solo mode they submit results and save the user.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Data passed to onAbilityUsed: the ability slot (1 or 2), the ability type, and the player's x
/// position when it was used.
/// </summary>
public struct UsedAbilityEventArgs
{
    public UsedAbilityEventArgs(int abilityIndex, BaseAbility.AbilityTypes type, float distance)
    { AbilityIndex = abilityIndex; AbilityType = type; Distance = distance; }
    public int AbilityIndex { get; private set; }
    public BaseAbility.AbilityTypes AbilityType { get; private set; }
    public float Distance { get; private set; }
}

/// <summary>
/// A concrete subclass is needed because Unity serializes and shows in the inspector only
/// non-generic UnityEvent types.
/// </summary>
[System.Serializable]
public class UsedAbilityEvent : UnityEvent<UsedAbilityEventArgs>
{
}

/// <summary>
/// Data passed to onJump when the held phase of a jump ends: the seconds the jump force was held,
/// the x position where the jump started, and whether the upper body was touching ground at that
/// moment.
/// </summary>
public struct PlayerJumpEventArgs
{
    public PlayerJumpEventArgs(float length, float distance, bool wallJump)
    { WallJump = wallJump; JumpLength = length; Distance = distance; }
    public float JumpLength { get; private set; }
    public bool WallJump { get; private set; }
    public float Distance { get; private set; }
}

[System.Serializable]
public class PlayerJumpEvent : UnityEvent<PlayerJumpEventArgs>
{
}

public class Player : Photon.MonoBehaviour
{
    /// <summary>
    /// These must match the parameter names in the Animator controller. The local branch of Update,
    /// the remote branch and Reset all write them.
    /// </summary>
    const string ANIMATOR_PARAMETER_INJUMP = "InJump";
    const string ANIMATOR_PARAMETER_ONGROUND = "OnGround";
    const string ANIMATOR_PARAMETER_UPPERBODYONGROUND = "UpperBodyOnGround";
    const string ANIMATOR_PARAMETER_VERTICALACC = "VerticalAcceleration";
    const string ANIMATOR_PARAMETER_JUMP = "Jump";
    const string ANIMATOR_PARAMETER_SPEED = "Speed";

    /// <summary>
    /// Ids logged by the local player and handled in playerInterpolationBuffer_InterpolationEvent
    /// on other clients, so both sides must agree on the numbers.
    /// </summary>
    private const int EVENT_LEAP = 1;
    private const int EVENT_ABILITY1 = 2;
    private const int EVENT_ABILITY2 = 3;
    private const int EVENT_DEATH = 4;

    /// <summary>
    /// Static, so there is one death sound for all Player instances. InitializePlayer stops it
    /// through StopDieSoundEffect when a player is revived.
    /// </summary>
    private static AudioSource dieEffect;

    public string PlayerId { get; set; }
    public bool IsLoaded { get; private set; }

    /// <summary>
    /// Holds the states received for a remote copy. It is created in Start, filled in
    /// OnPhotonSerializeView and read in the remote branch of Update.
    /// </summary>
    private InterpolationBuffer<PlayerState> playerInterpolationBuffer;

    private Rigidbody2D rigidBody;
    public GroundTouchDetector groundTouchDetector;
    public GroundTouchDetector upperBodyGroundTouchDetector;
    private Vector2 touchStart;

    private Animator animator;

    /// <summary>
    /// Zero only when the player is stunned and on the ground; a stunned player keeps moving in the
    /// air. Otherwise the base speed is slowSpeed when slowed by the ground or the isSlowed flag
    /// without slowImmunity, else normalSpeed. The two abilities' modifiers and the controller's
    /// modifier are added to it. Example: normalSpeed 8 with modifiers +1, 0 and -2 gives 7.
    /// </summary>
    public float ActualSpeed
    {
        get
        {
            if (IsStunned && groundTouchDetector.IsOnGround) return 0;
            return
                ((groundTouchDetector.IsSlowed || isSlowed) && !slowImmunity ? slowSpeed : normalSpeed)
                + playerAbilities.SelectedAbility1.SpeedModifier()
                + playerAbilities.SelectedAbility2.SpeedModifier()
                + PlayerController.SpeedModifier;
        }
    }

    /// <summary>
    /// Uses the local PhotonNetwork.player when the view has no owner.
    /// </summary>
    public PhotonPlayer PhotonPlayer { get { if (photonView.owner != null) return photonView.owner; else return PhotonNetwork.player; } }
    public string PlayerName { get { return PhotonPlayer.customProperties["name"] as string; } }
    /// <summary>
    /// The unboxing cast needs the "rank" custom property to be set to an int.
    /// </summary>
    public int PlayerRank { get { return (int)PhotonPlayer.customProperties["rank"]; } }

    InterpolationEventsRecorder interpolationEventsRecorder = new InterpolationEventsRecorder();
    public InterpolationEventsRecorder InterpolationEventRecorder
    {
        get { return interpolationEventsRecorder; }
    }

    /// <summary>
    /// Attached to every PlayerState received in OnPhotonSerializeView. The buffer then raises the
    /// events from that state's InterpolatedEvents.
    /// </summary>
    public ExitGames.Client.Photon.Hashtable RecievedEvents { get; set; }

    private PlayerAbilities playerAbilities;
    public PlayerAbilities Abilities { get { return playerAbilities; } }

    /// <summary>
    /// Counters rather than flags, so overlapping stuns or silences nest. The effect appears on the
    /// first one and goes away only when the last one ends.
    /// </summary>
    private int stunsCount = 0;
    private int silenceCount = 0;
    public bool IsStunned { get { return stunsCount > 0; } }
    public bool IsSilenced { get { return silenceCount > 0; } }

    public Color myPlayerColor;
    public Color otherPlayerColor;
    public GameObject headEffectPlaceholder;
    private PooledObject stunEffect;
    private PooledObject silenceEffect;


    /// <summary>
    /// inJump stays true from Jump until the player is on the ground with the button up.
    /// jumpForceReleased marks the end of the held-force phase.
    /// </summary>
    public bool inJump;
    public bool jumpForceReleased;
    /// <summary>
    /// Set when the button is released during a jump. It lets a new press start a jump on the
    /// ground while inJump is still true.
    /// </summary>
    private bool jumpButtonReleased;
    private bool isDead;
    public bool IsDead { get { return isDead; } }

    public float currentLeapCooldown;

    public bool isMyPlayer;
    public bool isStopped;

    public float interpolation;
    /// <summary>
    /// If a remote copy drifts from the received position by more than this distance, it is snapped
    /// to that position instead of being left to its velocity.
    /// </summary>
    public float extrapolationError;

    /// <summary>
    /// Seconds of held jump force so far. Upward force stops once it reaches maxJumpTime.
    /// </summary>
    public float inJumpTime;
    public float slowSpeed;
    public bool slowImmunity;
    public bool spellImmunity;
    public bool isSlowed;
    public float normalSpeed;
    public float jumpForce;
    /// <summary>
    /// Sampled with the fraction inJumpTime / maxJumpTime, capped at 1, to scale jumpForce while
    /// the button is held.
    /// </summary>
    public AnimationCurve jumpForceCurve;
    public float maxJumpTime;

    public float mana;
    public float maxMana;

    /// <summary>
    /// A looping sound started in FixedUpdate while the player trails the opponent. Its volume and
    /// pitch come from the two curves, sampled by how far behind the player is relative to
    /// winDistance.
    /// </summary>
    private AudioSource losingEffectAudio;
    private bool isLosing;
    public AnimationCurve losingSoundVolume;
    public AnimationCurve losingSoundPich;

    /// <summary>
    /// The respawn point and the game time saved at the last checkpoint trigger. Reset clears both.
    /// </summary>
    public Vector3 lastCheckpoint;
    public float gameTimeCheckpoint;
    public string[] preloadItems;
    /// <summary>
    /// Recorded in Jump and reported through onJump when the held phase ends.
    /// </summary>
    private float jumpStartDistance;
    private bool jumpStartWall;
    /// <summary>
    /// Subtracted from the x position to give RunTotal. It is set through SetRunTotalOffset and
    /// zeroed in Reset.
    /// </summary>
    private float runTotalOffset;

    public PlayerJumpEvent onJump;
    public UsedAbilityEvent onAbilityUsed;

    public GUIBubbleSpeachController speechController;

    public int Brocoins { get { return brocoins; } set { brocoins = value; } }

    public Character Character
    {
        get;
        private set;
    }

    /// <summary>
    /// Example: at x 120 with an offset of 20, RunTotal is 100.
    /// </summary>
    public float RunTotal
    {
        get
        {
            return transform.position.x - runTotalOffset;
        }
    }

    public bool IsAI { get; set; }
    public PlayerControllerBase PlayerController { get; set; }

    /// <summary>
    /// The order matters: playerAbilities and Character must be fetched before InitializePlayer,
    /// which reads both. IsLoaded becomes true only after initialization has run.
    /// </summary>
    void Start()
    {
        playerAbilities = GetComponent<PlayerAbilities>();
        rigidBody = GetComponent<Rigidbody2D>();

        if (isMyPlayer)
        {
            GameManager.SetMyPlayer(this);
        }

        if (GameManager.IsObserver)
        {
            playerInterpolationBuffer = new InterpolationBuffer<PlayerState>(0.15);
        }
        else
        {
            playerInterpolationBuffer = new InterpolationBuffer<PlayerState>(0.15);
        }

        animator = GetComponentInChildren<Animator>();
        
        transform.parent=GameManager.Current.playersContainer.transform;
        playerInterpolationBuffer.InterpolationEvent+=playerInterpolationBuffer_InterpolationEvent;
        
        this.Character=GetComponentInChildren<Character>();
        // Human players take their id and item list from the owner's Photon custom properties. The
        // AI gets a fixed id and a fixed item list.
        if(!IsAI)
            InitializePlayer(PhotonPlayer.customProperties["id"] as string,PhotonPlayer.customProperties["items"] as string[]);
        else
            InitializePlayer("tutorial-ai",new string[]{"14E48248-036A-4DD7-A2CE-D8278B91766D","7A41F4ED-756E-4CA2-A22D-AE05A0EADF7F","324F6C3D-0BFF-4419-A8A2-50520F8A42DB","AE7E306C-6BA9-454A-9E86-91BB0403A552","08B6C2BF-D133-4B97-95CF-D28F2070EC51","D86220B2-BCC8-4750-A85D-40C6BFF14160"});
        
        IsLoaded=true;
    }
    
    /// <summary>
    /// Used by Reset. Human players with a Character re-read their items from the properties.
    /// Otherwise null is passed, which leaves the current equipment unchanged.
    /// </summary>
    void InitializePlayer()
    {
        if(Character!=null && !IsAI)
            InitializePlayer(PlayerId,PhotonPlayer.customProperties["items"] as string[]);
        else
            InitializePlayer(PlayerId,null);
    }
        
    /// <summary>
    /// Revives the player: clears the death flag, stops the shared death sound and shows the body
    /// again. The items are re-equipped only when an array is given, and an empty array equips the
    /// default items. Observers see a colour per player id with the indicator on. Players see their
    /// own colour or the other player's colour.
    /// </summary>
    void InitializePlayer(string playerId, string[] equipedItems)
    {
        isDead = false;
        StopDieSoundEffect();

        if(Character!=null)
        {
            Character.Body.SetActive(true);
            
            if(equipedItems!=null)
            {
                Character.UnequipAll();
                if(equipedItems.Length==0)
                    equipedItems=ItemDescriptorManager.DEFAULTITEMS.Values.ToArray();
                for(int i=0;i<equipedItems.Length;i++)
                    Character.EquipItem(equipedItems[i]);
            }
            
            if(GameManager.IsObserver)
            {
                Character.indicator.SetActive(true);
                Character.CharacterColor = GameManager.GetPlayerColor(playerId);
            }
            else
            {
                Character.indicator.SetActive(false);
            
                if (isMyPlayer)
                {
                    Character.CharacterColor = myPlayerColor;
                }
                else
                {
                    Character.CharacterColor = otherPlayerColor;
                }
            }
        }

        PlayerId=playerId;

        if(playerAbilities!=null)
        {
            // Ability types are stored as ints, either in slots 0 and 1 of the spawn's
            // instantiation data or, when there is none, in the owner's "ability1" and "ability2"
            // properties.
            if(photonView.instantiationData!=null)
            {
                playerAbilities.selectedAbility1=(BaseAbility.AbilityTypes)(int)photonView.instantiationData[0];
                playerAbilities.selectedAbility2=(BaseAbility.AbilityTypes)(int)photonView.instantiationData[1];
            }
            else
            {
                playerAbilities.selectedAbility1=(BaseAbility.AbilityTypes)(int)PhotonPlayer.customProperties["ability1"];
                playerAbilities.selectedAbility2=(BaseAbility.AbilityTypes)(int)PhotonPlayer.customProperties["ability2"];
            }
        }
        
        Debug.Log("Created player with id:"+PlayerId+" name:"+PlayerName);
    }
    
    /// <summary>
    /// Raised by the buffer when a remote copy reaches an event the owning client logged. A leap
    /// only plays its effect. An ability runs locally; unless this client is an observer, it then
    /// sends an RPC via the server so every client runs ExecuteSync. A death hides the body and
    /// plays the effect; the sound and FinishRun happen only on the owning client, in Die.
    /// </summary>
    void playerInterpolationBuffer_InterpolationEvent (int eventId, ExitGames.Client.Photon.Hashtable data)
    {
        if(eventId==EVENT_LEAP)
        {
            EffectsManager.GetEffect(GameVisualEffect.LeapEffect2,transform.position);
        }
        else if(eventId==EVENT_ABILITY1)
        {
            Debug.Log("Executing ability 1 on client");
            playerAbilities.SelectedAbility1.Execute(this);
            if(!GameManager.IsObserver)
                photonView.RPC("ExecuteAbilitySync1", PhotonTargets.AllViaServer);
        }
        else if(eventId==EVENT_ABILITY2)
        {
            Debug.Log("Executing ability 2 on client");
            playerAbilities.SelectedAbility2.Execute(this);
            if(!GameManager.IsObserver)
                photonView.RPC("ExecuteAbilitySync2", PhotonTargets.AllViaServer);
        }
        // Not chained with else, but the ids differ, so no more than one branch runs for a given
        // event.
        if(eventId==EVENT_DEATH)
        {
            isDead = true;
            Character.Body.SetActive(false);
            EffectsManager.GetEffect(GameVisualEffect.DieEffect1,transform.position);
        }
    }

    void Update()
    {
        // The driven branch, for the local player or any player with a controller such as the AI.
        if (isMyPlayer || PlayerController != null)
        {
            // Advanced every frame, even when the freeze below returns early.
            interpolationEventsRecorder.Update(Time.deltaTime);
            
            // Frozen while dead, stopped, paused, or in any game state other than in progress or
            // waiting. Gravity is turned off and velocity zeroed every frame so the body holds
            // still, and the method returns before input and animation.
            if (isDead || isStopped || GameManager.GamePaused
                || (GameManager.GameState != GameManager.PlayerGameState.GameInProggress && GameManager.GameState != GameManager.PlayerGameState.Waiting))
            {
                rigidBody.gravityScale = 0;
                rigidBody.velocity = Vector2.zero;
                return;
            }
            else
            {
                rigidBody.gravityScale = 1;
            }

            // Set animations.
            animator.SetBool(ANIMATOR_PARAMETER_INJUMP, inJump);
            animator.SetBool(ANIMATOR_PARAMETER_ONGROUND, groundTouchDetector.IsOnGround);
            animator.SetBool(ANIMATOR_PARAMETER_UPPERBODYONGROUND, upperBodyGroundTouchDetector.IsOnGround);
            animator.SetFloat(ANIMATOR_PARAMETER_VERTICALACC, rigidBody.velocity.y);
            animator.SetFloat(ANIMATOR_PARAMETER_SPEED, ActualSpeed / normalSpeed);
            
            // The horizontal velocity is overwritten with ActualSpeed every frame, while the
            // vertical velocity is left to physics.
            rigidBody.velocity = new Vector2(ActualSpeed, rigidBody.velocity.y);


            
            // This branch calls PlayerController directly, so it must be assigned whenever
            // isMyPlayer is true.
            bool jumpPressed = PlayerController.IsJumping();
            
            // The held phase of the jump: upward velocity is reset every frame to the scaled
            // jumpForce. Example: with maxJumpTime 0.4 and inJumpTime 0.1, the curve is sampled at
            // 0.25.
            if (jumpPressed && inJumpTime < maxJumpTime && inJump && !jumpForceReleased)
            {
                rigidBody.velocity = new Vector2(ActualSpeed, jumpForce * jumpForceCurve.Evaluate(Mathf.Min(inJumpTime / maxJumpTime, 1)));
                inJumpTime += Time.deltaTime;
            }
            else if (inJump)
            {
                // Reached when the button is let go, the hold time runs out, or the held phase
                // already ended.
                if (!jumpPressed)
                {
                    jumpButtonReleased = true;
                }
                // jumpForceReleased becomes true right after this, so onJump fires once per jump.
                if (!jumpForceReleased)
                {
                    // send event jump finished
                    onJump.Invoke(new PlayerJumpEventArgs(inJumpTime, jumpStartDistance, jumpStartWall));
                }
                jumpForceReleased = true;
                animator.SetBool(ANIMATOR_PARAMETER_JUMP, false);
            }
            
            // Holding the button through a landing does not jump again, because inJump stays true
            // while the button is down and jumpButtonReleased is false. Releasing and pressing
            // again, even in mid-air, makes the next ground contact jump at once. Stunned players
            // cannot jump.
            if (jumpPressed && groundTouchDetector.IsOnGround)
            {
                if ((inJump == false || jumpButtonReleased == true) && !IsStunned)
                {
                    Jump();
                }
            }
            
            
            // Landing with the button up ends the jump and clears the hold time for the next one.
            if (!jumpPressed && groundTouchDetector.IsOnGround)
            {
                inJump = false;
                inJumpTime = 0;
            }

            if (Input.GetMouseButtonDown(0))
            {
                touchStart = Input.mousePosition;
            }
        }
        else
        {
            // Remote branch: advance the buffer and apply its current interpolated state.
            playerInterpolationBuffer.Update(Time.deltaTime);
            
            if (playerInterpolationBuffer.HasState)
            {
                PlayerState state = playerInterpolationBuffer.GetState();
                
                // Velocity comes from the state so physics keeps the copy moving between updates.
                // Position is corrected only on large drift. Example: with extrapolationError 0.5,
                // an error of 0.8 snaps and 0.3 does not.
                rigidBody.velocity=new Vector2(state.HorizontalAcceleration,state.VerticalAcceleration);
                
                float diff=(state.Position-rigidBody.position).magnitude;
                if(diff>extrapolationError)
                    rigidBody.position=state.Position;
                
                if(gameObject.activeSelf!=state.Active)
                    gameObject.SetActive(state.Active);
                
                animator.SetBool(ANIMATOR_PARAMETER_INJUMP, state.InJump);
                animator.SetBool(ANIMATOR_PARAMETER_ONGROUND, state.OnGround);
                animator.SetBool(ANIMATOR_PARAMETER_UPPERBODYONGROUND, state.UpperBodyOnGround);
                animator.SetFloat(ANIMATOR_PARAMETER_VERTICALACC, state.VerticalAcceleration);
                animator.SetBool(ANIMATOR_PARAMETER_JUMP, state.Jump);
                animator.SetFloat(ANIMATOR_PARAMETER_SPEED, state.HorizontalAcceleration / normalSpeed);
            }
            
            // The same freeze rule as the driven branch, but Finished is also allowed to move and
            // there is no early return, since the animation has already been applied.
            if (isDead || isStopped || GameManager.GamePaused
                || (GameManager.GameState != GameManager.PlayerGameState.GameInProggress && GameManager.GameState != GameManager.PlayerGameState.Finished
                    && GameManager.GameState != GameManager.PlayerGameState.Waiting) )
            {
                rigidBody.gravityScale = 0;
                rigidBody.velocity = Vector2.zero;
            }
            else
            {
                rigidBody.gravityScale = 1;
            }
        }
    }

    /// <summary>
    /// Race checks run only for the local player during a game in progress. They read
    /// GameManager.OtherPlayers[0] as the opponent, so that list must not be empty.
    /// </summary>
    void FixedUpdate()
    {
        if (isMyPlayer && GameManager.GameState == GameManager.PlayerGameState.GameInProggress)
        {
            // Positive when ahead of the opponent. Example: with winDistance 50, a lead of 51
            // finishes the game with this player as the winner.
            float playerDifference = transform.position.x - GameManager.OtherPlayers[0].transform.position.x;
            if (playerDifference > GameManager.Current.winDistance)
            {
                GameManager.Current.FinishGame(PlayerId, 0);
            }
            
            // Starts the looping losing sound once, on the first step behind the opponent while
            // not stopped.
            if (!isStopped && !isLosing && playerDifference < 0)
            {
                isLosing = true;
                
                losingEffectAudio = AudioManager.PlayEffect(EffectClip.Losing1, PlayerCamera.Instance.transform);
                
                losingEffectAudio.loop = true;
            }
            else if (isStopped || (isLosing && playerDifference > 0))
            {
                isLosing = false;
                
                if (losingEffectAudio != null)
                {
                    losingEffectAudio.loop = false;
                    losingEffectAudio.Stop();
                    losingEffectAudio = null;
                }
            }
            else if (isLosing && losingEffectAudio != null)
            {
                // Example: 20 behind with winDistance 50 samples both curves at 0.4. The
                // background music is set to 1 minus the losing volume, but never below 0.3.
                losingEffectAudio.volume = losingSoundVolume.Evaluate(-playerDifference / GameManager.Current.winDistance);
                losingEffectAudio.pitch = losingSoundPich.Evaluate(-playerDifference / GameManager.Current.winDistance);

                AudioManager.Instance.SetCurrentBackgroundVolume(Mathf.Max(1.0f - losingEffectAudio.volume, 0.3f));
            }
        }
        else if (isMyPlayer && GameManager.GameState == GameManager.PlayerGameState.Finished && losingEffectAudio != null)
        {
            isLosing = false;
            losingEffectAudio.loop = false;
            losingEffectAudio.Stop();
            losingEffectAudio = null;
        }

        if (isMyPlayer)
        {
            // Quest progress updates every fixed step during a race, or at any time offline.
            if (GameManager.GameState == GameManager.PlayerGameState.GameInProggress || PhotonNetwork.offlineMode)
            {
                for (int i = 0; i < LoggedUser.Current.UserData.DailyQuests.Count; i++)
                {
                    LoggedUser.Current.UserData.DailyQuests[i].ProcessQuestOnRun();
                }

                // Tutorial solo run: it ends when the first quest is incomplete and its distance
                // is passed. Once the first quest is complete, it ends when the next two quests
                // are complete or their targets are met. This reads quests 0 to 2.
                if (!isStopped && LoggedUser.Current.UserData.TutorialActive && LoggedUser.Current.UserData.DailyQuests.Count > 0)
                {
                    if (!LoggedUser.Current.UserData.DailyQuests[0].IsComplete && LoggedUser.Current.UserData.DailyQuests[0].RequiredRunDistance < transform.position.x)
                    {
                        FinishRun();
                    }

                    else if (LoggedUser.Current.UserData.DailyQuests[0].IsComplete)
                    {
                        if (LoggedUser.Current.UserData.DailyQuests[1].IsComplete || LoggedUser.Current.UserData.DailyQuests[1].RequiredBrocoinCount <= this.Brocoins)
                        {
                            // && binds tighter than ||, so the third quest counts when it is
                            // complete, or when its distance is passed while the game time is
                            // still under its required time.
                            if (LoggedUser.Current.UserData.DailyQuests[2].IsComplete || LoggedUser.Current.UserData.DailyQuests[2].RequiredRunDistance < transform.position.x && LoggedUser.Current.UserData.DailyQuests[2].RequiredRunTime > GameManager.Current.gameTime)
                            {
                                FinishRun();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts the held phase with upward velocity at the full jumpForce. It records the start x and
    /// whether the upper body touches ground, which is reported as a wall jump.
    /// </summary>
    void Jump()
    {
        animator.SetBool(ANIMATOR_PARAMETER_JUMP, true);
        rigidBody.velocity = new Vector2(ActualSpeed, jumpForce);
        jumpForceReleased = false;
        jumpButtonReleased = false;
        inJump = true;
        inJumpTime = 0;
        jumpStartDistance = transform.position.x;
        jumpStartWall = upperBodyGroundTouchDetector.IsOnGround;
    }
    
    /// <summary>
    /// The effect is created only when the count goes from 0 to 1.
    /// </summary>
    public void Stun()
    {
        stunsCount++;
        if (stunsCount == 1)
        {
            stunEffect = EffectsManager.GetEffect(GameVisualEffect.StunEffect, headEffectPlaceholder.transform).GetComponent<PooledObject>();
        }
    }
    
    /// <summary>
    /// The count never drops below zero, and the effect is recycled only when it reaches zero.
    /// </summary>
    public void Unstun()
    {
        if (stunsCount > 0)
            stunsCount--;
        if (stunsCount == 0 && stunEffect!=null)
        {
            stunEffect.RecycleObject();
            stunEffect = null;
        }
    }
    
    /// <summary>
    /// Nests like Stun: the effect is created only when the count goes from 0 to 1.
    /// </summary>
    public void Silence()
    {
        silenceCount++;
        if (silenceCount == 1)
        {
            silenceEffect = EffectsManager.GetEffect(GameVisualEffect.SilenceEffect, headEffectPlaceholder.transform).GetComponent<PooledObject>();
        }
    }
    
    /// <summary>
    /// The count never drops below zero, and the effect is recycled only when it reaches zero.
    /// </summary>
    public void Unsilence()
    {
        if (silenceCount > 0)
            silenceCount--;
        if (silenceCount == 0 && silenceEffect!=null)
        {
            silenceEffect.RecycleObject();
            silenceEffect = null;
        }
    }

    /// <summary>
    /// Only logs the event for remote copies and plays the effect. No movement happens here.
    /// </summary>
    public void Leap()
    {
        Debug.Log("leap executed");
        interpolationEventsRecorder.AddEvent(EVENT_LEAP, null);
        
        EffectsManager.GetEffect(GameVisualEffect.LeapEffect2,transform.position);
    }

    /// <summary>
    /// The event is logged before the ability runs so remote copies replay it. Listeners then get
    /// slot 1 and the current x position.
    /// </summary>
    public void ExecuteAbility1()
    {
        interpolationEventsRecorder.AddEvent(EVENT_ABILITY1, null);
        playerAbilities.SelectedAbility1.Execute(this);
        onAbilityUsed.Invoke(new UsedAbilityEventArgs(1, playerAbilities.SelectedAbility1.abilityType, transform.position.x));
    }

    /// <summary>
    /// Same as ExecuteAbility1, for slot 2.
    /// </summary>
    public void ExecuteAbility2()
    {
        interpolationEventsRecorder.AddEvent(EVENT_ABILITY2, null);
        playerAbilities.SelectedAbility2.Execute(this);
        onAbilityUsed.Invoke(new UsedAbilityEventArgs(2, playerAbilities.SelectedAbility2.abilityType, transform.position.x));
    }
    
    /// <summary>
    /// Sent from the remote-copy replay and run on every client, the sender included.
    /// </summary>
    [PunRPC]
    private void ExecuteAbilitySync1()
    {
        Debug.Log("Executing ability 1 sync");
        playerAbilities.SelectedAbility1.ExecuteSync(this);
    }
    
    [PunRPC]
    private void ExecuteAbilitySync2()
    {
        Debug.Log("Executing ability 2 sync");
        playerAbilities.SelectedAbility2.ExecuteSync(this);
    }
    
    /// <summary>
    /// The writer sends eight values only while the game is in progress or finished. The reader
    /// ignores updates with fewer than eight values, and the read order must match the write order.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        
        
        if (stream.isWriting)
        {
            if (GameManager.GameState == GameManager.PlayerGameState.GameInProggress || GameManager.GameState == GameManager.PlayerGameState.Finished)
            {
                stream.SendNext(rigidBody.position);
                stream.SendNext(gameObject.activeSelf);
                stream.SendNext(inJump);
                stream.SendNext(groundTouchDetector.IsOnGround);
                stream.SendNext(upperBodyGroundTouchDetector.IsOnGround);
                stream.SendNext(ActualSpeed);
                stream.SendNext(rigidBody.velocity.y);
                stream.SendNext(animator.GetBool(ANIMATOR_PARAMETER_JUMP));
            }
        }
        else
        {
            if(stream.Count>=8)
            {
                PlayerState state = new PlayerState();
                // The state is stamped with the sender's network time, which the buffer uses to
                // order and time playback.
                state.Timestamp = info.timestamp;
                state.Position = (Vector2)stream.ReceiveNext();
                state.Active = (bool)stream.ReceiveNext();
                state.InJump = (bool)stream.ReceiveNext();
                state.OnGround = (bool)stream.ReceiveNext();
                state.UpperBodyOnGround = (bool)stream.ReceiveNext();
                state.HorizontalAcceleration = (float)stream.ReceiveNext();
                state.VerticalAcceleration = (float)stream.ReceiveNext();
                state.Jump = (bool)stream.ReceiveNext();
                state.InterpolatedEvents=RecievedEvents;
            
                playerInterpolationBuffer.InsertState(state);
            }
        }
    }
    
    bool LeapInput()
    {
        return false;
    }

    /// <summary>
    /// A snapshot of a remote player. LerpTo blends position and both speeds, and takes all
    /// booleans from the earlier state. Example: a vertical speed of 2 lerped toward 6 at 0.25
    /// gives 3.
    /// </summary>
    private class PlayerState : InterpolationBufferState
    {
        public Vector2 Position { get; set;}
        public bool Active { get; set;}
        public bool InJump { get; set;}
        public bool OnGround { get; set;}
        public bool UpperBodyOnGround { get; set;}
        public bool Jump { get; set;}
        public float VerticalAcceleration { get; set;}
        public float HorizontalAcceleration { get; set;}
        
        public override InterpolationBufferState LerpTo(InterpolationBufferState toState, float lerpValue)
        {
            PlayerState other=(PlayerState)toState;
            
            return new PlayerState()
            {
                Position=Vector2.Lerp(Position,other.Position,lerpValue),
                Active=Active,
                InJump=InJump,
                OnGround=OnGround,
                UpperBodyOnGround=UpperBodyOnGround,
                Jump=Jump,
                VerticalAcceleration=VerticalAcceleration+(other.VerticalAcceleration-VerticalAcceleration)*lerpValue,
                HorizontalAcceleration=HorizontalAcceleration+(other.HorizontalAcceleration-HorizontalAcceleration)*lerpValue
            };
        }
    }

    /// <summary>
    /// Stops and drops the shared death sound, if one is playing.
    /// </summary>
    public static void StopDieSoundEffect()
    {
        if (dieEffect != null)
        {
            dieEffect.Stop();
            dieEffect = null;
        }
    }

    /// <summary>
    /// Only the local player reacts to obstacles, checkpoints and managed triggers. A killer
    /// obstacle kills only a living player before the game is finished.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.CompareTag("Obstacle"))
        {
            ObstacleObject obstacle = collider.GetComponent<ObstacleObject>();
            if (!isDead && obstacle != null && obstacle.obstacleType == ObstacleObject.ObstacleType.KillerObject && isMyPlayer && GameManager.GameState != GameManager.PlayerGameState.Finished)
            {
                Die();
            }
        }
        else if (isMyPlayer && collider.CompareTag("Checkpoint"))
        {
            // Respawn point 0.5 above the checkpoint. The collider is then disabled so each
            // checkpoint fires once.
            lastCheckpoint = collider.transform.position + new Vector3(0, 0.5f, 0);
            gameTimeCheckpoint = GameManager.Current.gameTime;
            collider.enabled = false;
        }
        else if (isMyPlayer && collider.CompareTag("ManagedTrigger"))
        {
            ManagedTrigger trigger = collider.GetComponent<ManagedTrigger>();
            if (trigger != null)
            { 
                GameManager.Current.ExecuteTrigger(trigger, this);
            }
        }
    }

    /// <summary>
    /// Death on the owning client: the body is hidden, the effect and a shared sound play, and
    /// EVENT_DEATH is logged so remote copies hide the body too. The run then ends.
    /// </summary>
    private void Die()
    {
        isDead = true;
        Character.Body.SetActive(false);
        EffectsManager.GetEffect(GameVisualEffect.DieEffect1,transform.position);
        
        dieEffect = AudioManager.PlayEffect(EffectClip.Lose1, PlayerCamera.Instance.transform);

        InterpolationEventRecorder.AddEvent(EVENT_DEATH, null);
        FinishRun();
    }
    
    /// <summary>
    /// Ends this player's run. During a race the opponent is declared the winner. Otherwise the
    /// music fades out, and in the waiting state (solo) quests are processed, results are
    /// submitted, and the saved user is updated.
    /// </summary>
    private void FinishRun()
    {
        isStopped = true;
        
        if (GameManager.GameState == GameManager.PlayerGameState.GameInProggress)
        {
            GameManager.Current.FinishGame(GameManager.OtherPlayers[0].PlayerId, 1);
        }
        else
        {
            AudioManager.Instance.FadeOutCurrentBackground(1.0f);
            if (GameManager.GameState == GameManager.PlayerGameState.Waiting)
            {
                string runDataXml = string.Empty;
                
                for (int i = 0; i < LoggedUser.Current.UserData.DailyQuests.Count; i++)
                {
                    LoggedUser.Current.UserData.DailyQuests[i].ProcessQuestAfterRun();
                    runDataXml+=LoggedUser.Current.UserData.DailyQuests[i].GetQuestXmlRunData();
                }

                if (LoggedUser.Current.UserData.TutorialActive)
                {
                    if (LoggedUser.Current.UserData.DailyQuests[0].IsComplete)
                    {
                        GameTutorialManager.Instance.ProcessTutorialStep(GameTutorialManager.TutorialStepEnum.SoloRunFirstQuest);
                    }
                    if (LoggedUser.Current.UserData.DailyQuests[0].IsComplete &&
                        LoggedUser.Current.UserData.DailyQuests[1].IsComplete &&
                        LoggedUser.Current.UserData.DailyQuests[2].IsComplete)
                    {
                        GameTutorialManager.Instance.ProcessTutorialStep(GameTutorialManager.TutorialStepEnum.SoloRunFinishQuests);
                    }
                }

                // Example: "<run-data><player id=... /></run-data>" with each quest's XML appended
                // after the player element.
                string runData=string.Format("<run-data>{0}</run-data>",GetPlayerXmlRunData()+runDataXml);
                UnityEngine.Debug.Log(runData);
                
                AzureServiceManager.UpdateSoloResults(GameManager.CurrentGameCost,Brocoins,transform.position.x,GameManager.Current.gameTime,runData);

                // The longest run is replaced only when this run's x position is strictly greater.
                if(LoggedUser.Current.UserData.LongestRunDistance<transform.position.x)
                {
                    LoggedUser.Current.UserData.LongestRunDistance=transform.position.x;
                    LoggedUser.Current.UserData.LongestRunDate=System.DateTime.UtcNow;
                }

                // The net coin change is coins earned minus the game cost. Example: 30 earned with
                // a cost of 10 adds 20.
                LoggedUser.Current.UserData.Brocoins+=Brocoins;
                LoggedUser.Current.UserData.Brocoins-=GameManager.CurrentGameCost;

                LoggedUser.Current.onDataUpdate.Invoke();
                LoggedUser.Current.SaveUser();
                
                GuiGameController.ShowTrainingEndDialog(2f);
            }
        }
    }

    void OnTriggerExit2D(Collider2D collider)
    {

    }

    /// <summary>
    /// Prepares the player for a new run. The null checks let it run before Start has fetched the
    /// components. It finishes by resetting abilities and calling InitializePlayer, which revives
    /// the player.
    /// </summary>
    public void Reset()
    {
        if(animator!=null)
        {
            animator.SetBool(ANIMATOR_PARAMETER_JUMP, false);
            animator.SetBool(ANIMATOR_PARAMETER_INJUMP, false);
            animator.SetBool(ANIMATOR_PARAMETER_ONGROUND, false);
            animator.SetBool(ANIMATOR_PARAMETER_UPPERBODYONGROUND, false);
            animator.SetFloat(ANIMATOR_PARAMETER_VERTICALACC, 0);
            animator.SetFloat(ANIMATOR_PARAMETER_SPEED, 1);
        }
        
        lastCheckpoint = Vector3.zero;
        gameTimeCheckpoint = 0;
        runTotalOffset = 0;
        inJump = false;
        inJumpTime = 0;
        
        if(groundTouchDetector!=null)
        {
            groundTouchDetector.groundTouches = 0;
            groundTouchDetector.slowTouches = 0;
        }

        if(upperBodyGroundTouchDetector!=null)
        {
            upperBodyGroundTouchDetector.groundTouches = 0;
            upperBodyGroundTouchDetector.slowTouches = 0;
        }

        mana = 0;
        Brocoins = 0;
        isStopped = false;
        ResetAbilities();
        InitializePlayer();
    }

    /// <summary>
    /// The touch detectors are turned off and their counts zeroed before the move, so contacts from
    /// the old spot do not carry over. They are turned back on after the move.
    /// </summary>
    public void SetPosition(Vector3 position)
    {
        groundTouchDetector.gameObject.SetActive(false);
        groundTouchDetector.groundTouches = 0;
        groundTouchDetector.slowTouches = 0;
        upperBodyGroundTouchDetector.gameObject.SetActive(false);
        upperBodyGroundTouchDetector.groundTouches = 0;
        upperBodyGroundTouchDetector.slowTouches = 0;

        rigidBody.position = position;

        groundTouchDetector.gameObject.SetActive(true);
        upperBodyGroundTouchDetector.gameObject.SetActive(true);
    }

    public void ResetAbilities()
    {
        if (Abilities != null && Abilities.abilities != null)
        {
            Abilities.ResetAbilities();
        }
    }

    /// <summary>
    /// Removes equipped items and stops any losing sound that is still playing.
    /// </summary>
    private void OnDestroy()
    {
        if(Character!=null)
            Character.UnequipAll();
        if (losingEffectAudio != null)
        {
            losingEffectAudio.Stop();
        }
    }

    public void SetRunTotalOffset(float offset)
    {
        runTotalOffset = offset;
    }
    
    /// <summary>
    /// Example: id "p1", ability types 2 and 5 and 12 coins give &lt;player id="p1" ability1="2"
    /// ability2="5" brocoins="12" /&gt;.
    /// </summary>
    public string GetPlayerXmlRunData()
    {
        return string.Format("<player id=\"{0}\" ability1=\"{1}\" ability2=\"{2}\" brocoins=\"{3}\" />",
                             PlayerId,(int)Abilities.selectedAbility1,(int)Abilities.selectedAbility2,Brocoins );
    }
    
    /// <summary>
    /// Coins collected in the current run. Reset zeroes them, and FinishRun adds them to the saved
    /// total.
    /// </summary>
    private int brocoins;
}
