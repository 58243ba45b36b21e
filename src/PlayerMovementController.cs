/*
 * Drives the locally owned player's look and movement every frame, with Unity Input System message
 * handlers (OnMove, OnLook, OnSprint, OnSlide, OnJump, OnDash) storing raw input in fields that
 * the Update steps read. Update runs camera look first, then movement, then slide effects and
 * crouch camera height. MovementUpdate picks a MoveState through GetMovementState, writes it to
 * the PlayerController's networked movement state, and moves the CharacterController for that
 * state. Dashes end through an Invoke timer or when a slide or jump input clears them. The public
 * cameraForces list is applied and rebuilt each frame, so other code can push the view by
 * appending entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;
using System;
using Unity.Mathematics;
using UnityEngine.UI;
using static PlayerWeaponController;

public class PlayerMovementController : MonoBehaviour
{
    /// <summary>
    /// Replaced in Start by moveSpeed + 1 and compared in IsZoomFOV; with moveSpeed 6 the cutoff is
    /// 7, so walking at 6 does not zoom but sprinting at 9 does.
    /// </summary>
    private float speedCutoffFOV = 8f;

    private PlayerController pc;
    private float cameraPitch;
    private float playerYaw;
    [HideInInspector]
    public CharacterController cc;
    private Vector3 horizontalVelocity; //reference this for all horizontal velocity related calcs
    /// <summary>
    /// Velocity chosen by the last MovementUpdate. It stays zero for InAir frames and seeds both
    /// the slide speed in OnSlide and the jump momentum in OnJump.
    /// </summary>
    private Vector3 velocityTransient;
    /// <summary>
    /// Horizontal momentum captured at jump time and cleared when grounded.
    /// </summary>
    private Vector3 inAirVelocity;
    /// <summary>
    /// Carried between frames and decayed only while Sliding; GetMovementState compares its size
    /// with moveSpeed to choose between sliding and crouching.
    /// </summary>
    private Vector3 slideVelocity;
    private float verticalVelocity;
    private bool sprintInput;
    private bool slideInput;
    private Vector2 moveInput;
    /// <summary>
    /// Unsmoothed stick or key value; moveInput eases toward it in MovementUpdate.
    /// </summary>
    private Vector2 moveInputRaw;
    private Vector2 lookInput;

    [Header("References")]
    public Transform cameraHolder;
    public Camera cam;
    private Vector3 dashDirection;
    private bool isDashing;

    [Header("General Movement Settings")]
    public float moveSpeed = 6f;
    public float inAirControlMultiplier = 1f;
    public float movementSmoothing = 0.05f;
    public float lookSensitivity = 15f;
    /// <summary>
    /// Each entry pushes pitch and yaw in proportion to its remaining lifetime until that lifetime
    /// decays to zero.
    /// </summary>
    public List<CameraForce> cameraForces = new();

    [Header("Jump Settings")]
    public float jumpForce = 6f;
    public float jumpStaminaCost = 0.5f;

    [Header("Dash Settings")]
    public float dashSpeed = 12f;
    public float dashStaminaCost = 1f;
    public float dashDuration = 0.6f;
    public float dashFov = 110f;

    [Header("Sprint Settings")]
    public float sprintSpeedMultiplier = 1.5f;
    public float sprintStaminaUsage = 1f;

    [Header("Crouch Settings")]
    public float crouchMoveSpeed = 3f;
    public float crouchDetectabilityMultiplier = 0.5f;

    [Header("Slide Settings")]
    public ParticleSystem slideEffect;
    public AudioSource slideSoundEffect;
    public Transform SlideParent;
    /// <summary>
    /// These three rates together slow a slide, and each is scaled by the held gun's weight class.
    /// </summary>
    public float slideDecay;
    public float slideLinearFalloff;
    public float slideExponentialFalloff;



    // Start is called before the first frame update
    void Start()
    {
        //grab components
        pc = GetComponent<PlayerController>();
        cc = GetComponent<CharacterController>();

        // Ties the zoom cutoff to just above walking speed.
        speedCutoffFOV = moveSpeed + 1f;
    }

    // Update is called once per frame
    void Update()
    {
        // The value sent here is the one smoothed in the previous frame, because MovementUpdate
        // runs after this call.
        pc.SetMoveAnimValuesServerRPC(moveInput);

        // Look runs before movement so transform.forward and transform.right already hold this
        // frame's yaw when the move direction is built.
        CameraMovementUpdate();

        MovementUpdate();

        // Runs after MovementUpdate so the effects react to the state chosen this frame.
        SlideUpdate();

        CrouchUpdate();
    }

    private void CrouchUpdate()
    {
        // The camera holder's local height moves at 10 units per second toward 1 when low and 1.8
        // otherwise; going from 1.8 to 1 takes 0.08 s.
        if (pc.curMovementState.Value == MoveState.Crouched || pc.curMovementState.Value == MoveState.Sliding)
        {
            Vector3 tmp = cameraHolder.localPosition;
            tmp.y = Mathf.MoveTowards(cameraHolder.localPosition.y, 1f, Time.deltaTime * 10f);
            cameraHolder.localPosition = tmp;
            return;
        }
        Vector3 tmp2 = cameraHolder.localPosition;
        tmp2.y = Mathf.MoveTowards(cameraHolder.localPosition.y, 1.8f, Time.deltaTime * 10f);
        cameraHolder.localPosition = tmp2;
    }

    public bool IsZoomFOV()
    {
        return horizontalVelocity.magnitude > speedCutoffFOV;
    }

    private void SlideUpdate()
    {
        // The isPlaying checks start and stop the effect only on state changes instead of every
        // frame; StopEmitting lets live particles finish.
        if (pc.curMovementState.Value == MoveState.Sliding && !slideEffect.isPlaying)
        {
            slideEffect.Play();
            slideSoundEffect.Play();
        }

        if (slideEffect.isPlaying && !(pc.curMovementState.Value == MoveState.Sliding))
        {
            slideEffect.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            slideSoundEffect.Pause();
        }

        // A zero slideVelocity has no direction to face, so the last rotation stays.
        if (slideVelocity != Vector3.zero)
        {
            // Unity.Mathematics quaternion.LookRotation expects a unit forward vector, hence the
            // normalization.
            SlideParent.transform.rotation = quaternion.LookRotation(slideVelocity.normalized, Vector3.up);
        }
    }

    private void MovementUpdate()
    {
        // dont continue if frozen, dead or not local player
        if (pc.isFrozen || pc.isDead || !pc.IsOwner)
        {
            // Returning here also leaves state, stamina and velocities untouched for this frame.
            return;
        }

        // The lerp factor is deltaTime / movementSmoothing; at 60 fps with 0.05 that is about
        // 0.33, closing a third of the gap each frame. Vector2.Lerp clamps, so frames longer than
        // movementSmoothing snap straight to the raw input.
        moveInput = Vector2.Lerp(moveInput, moveInputRaw, Time.deltaTime * (1f / movementSmoothing));

        //Get the surface normal. Use this for creating our directional vectors
        RaycastHit slopeHit;
        Physics.Raycast(transform.position + Vector3.up, Vector3.down, out slopeHit, 2f);

        //Movement direction
        Vector3 moveDirection = transform.forward * moveInput.y + transform.right * moveInput.x;

        //Rotate stuff based on slope
        moveDirection = Quaternion.LookRotation(Vector3.forward, slopeHit.normal) * moveDirection;

        // Same direction as moveDirection before the slope rotation; only the InAir case uses it.
        Vector3 horizontalMovement = transform.forward * moveInput.y + transform.right * moveInput.x;

        
        //Modify speed multiplier depending on state
        float speedMultiplier = 1f;
        // Reloading or scoped halves speed; sprinting multiplies further, so scoped sprint speed
        // would be 0.5 × 1.5 = 0.75 of moveSpeed.
        if(pc.pwc.gunState == PlayerWeaponController.GunState.Reloading || pc.pwc.gunState == PlayerWeaponController.GunState.Scoped)
        {
            speedMultiplier *= 0.5f;
        }
        
        // applying vertical movement
        if (cc.isGrounded && verticalVelocity <= 0)
        {
            // The verticalVelocity <= 0 condition keeps the jump frame's upward speed from being
            // overwritten while the controller still reports grounded.
            verticalVelocity = -9.81f; // small constant to maintain stable grounding when running
            // Jump momentum ends on the ground, so walking off a ledge keeps air control
            inAirVelocity = Vector3.zero;
        }
        else
        {
            verticalVelocity -= 9.81f * Time.deltaTime; // apply gravity when in air!
        }

        pc.curMovementState.Value = GetMovementState();
        Vector3 tmpVelocity = Vector3.zero;

        //apply movement changes
        switch (pc.curMovementState.Value)
        {
            case MoveState.InAir:
                // Jump momentum is kept only when its horizontal speed reaches moveSpeed + 1; with
                // moveSpeed 6, a jump at sprint speed 9 keeps its 9 units per second, while a jump
                // at 6 gets input-driven air control instead.
                Vector3 inAirVelocityBuffer = inAirVelocity;
                inAirVelocityBuffer.y = 0;
                if(inAirVelocityBuffer.magnitude < moveSpeed + 1f)
                {
                    inAirVelocityBuffer = horizontalMovement * moveSpeed * inAirControlMultiplier;
                }

                inAirVelocityBuffer.y = verticalVelocity;
                cc.Move(inAirVelocityBuffer * Time.deltaTime);
                break;
            case MoveState.Sliding:
                // Three decays: the Lerp removes a share of speed, the first MoveTowards a fixed
                // amount, and the last an amount divided by current speed, so it bites hardest
                // near a stop. With exponential falloff 2 and speed 4, that last step removes 0.5
                // × deltaTime.
                slideVelocity.y = 0;
                slideVelocity = Vector3.Lerp(slideVelocity, Vector3.zero, slideDecay * Time.deltaTime * pc.pwc.curGun.weightClass.slideFallOffMult);
                slideVelocity = Vector3.MoveTowards(slideVelocity, Vector3.zero, slideLinearFalloff * Time.deltaTime * pc.pwc.curGun.weightClass.slideFallOffMult);
                slideVelocity = Vector3.MoveTowards(slideVelocity, Vector3.zero, slideExponentialFalloff * Time.deltaTime * pc.pwc.curGun.weightClass.slideFallOffMult / slideVelocity.magnitude);
                //Finalize Movement
                cc.Move((slideVelocity + Vector3.up * verticalVelocity) * Time.deltaTime);
                tmpVelocity = slideVelocity;
                break;
            case MoveState.Crouched:
                // Crouched walking uses the slope-rotated direction at crouchMoveSpeed and ignores
                // speedMultiplier.
                tmpVelocity = moveDirection * crouchMoveSpeed;
                tmpVelocity.y = verticalVelocity;
                cc.Move(tmpVelocity * Time.deltaTime);
                break;
            case MoveState.Dashing:
                // The dash keeps the direction fixed in OnDash, rotated for the slope under the
                // player on every frame.
                moveDirection = dashDirection;

                //Rotate stuff based on slope
                moveDirection = Quaternion.LookRotation(Vector3.forward, slopeHit.normal) * moveDirection;

                //Modify dash speed
                float resultantDashSpeed = dashSpeed / pc.pwc.curGun.weightClass.dashSpeedDiv;

                // The weight class divides dash speed, so a divisor of 2 halves a 12 dash to 6.
                tmpVelocity = moveDirection * resultantDashSpeed;
                tmpVelocity.y = verticalVelocity;
                cc.Move(tmpVelocity * Time.deltaTime);
                break;
            case MoveState.Sprinting:
                speedMultiplier *= sprintSpeedMultiplier;
                // Stamina drains per second while sprinting; GetMovementState drops to Walking
                // once it reaches zero.
                pc.curStamina -= sprintStaminaUsage * Time.deltaTime; 
                tmpVelocity = moveDirection * moveSpeed * speedMultiplier;
                tmpVelocity.y = verticalVelocity;
                cc.Move(tmpVelocity * Time.deltaTime);
                break;
            case MoveState.Walking:
                tmpVelocity = moveDirection * moveSpeed * speedMultiplier;
                tmpVelocity.y = verticalVelocity;
                cc.Move(tmpVelocity * Time.deltaTime);
                break;
        }

        velocityTransient = tmpVelocity;
        // Taken from the controller's actual velocity after collisions rather than from the
        // requested tmpVelocity.
        horizontalVelocity = cc.velocity;
        horizontalVelocity.y = 0f;
    }

    /// <summary>
    /// States are tried in priority order: a grounded slide input wins even over a dash, then dash,
    /// airborne, sprint and finally walk. A slide input slower than moveSpeed becomes Crouched.
    /// Sprint also needs nonzero controller velocity, so holding sprint while standing still stays
    /// Walking.
    /// </summary>
    private MoveState GetMovementState()
    {
        if (cc.isGrounded && slideInput)
        {
            // Zeroing y here changes the stored slideVelocity itself, not a copy.
            slideVelocity.y = 0;
            if (slideVelocity.magnitude < moveSpeed)
            {
                return MoveState.Crouched;
            }
            return MoveState.Sliding;
        }
        else if (isDashing)
        {
            return MoveState.Dashing;
        }
        else if (!cc.isGrounded)
        {
            return MoveState.InAir;
        }
        else if (sprintInput && pc.curStamina > 0f && cc.velocity.magnitude != 0f)
        {
            return MoveState.Sprinting;
        }
        return MoveState.Walking;
    }

    private void CameraMovementUpdate()
    {
        // dont continue if frozen
        if (pc.isFrozen || pc.isDead)
        {
            return;
        }

        float resultantSensitivity = lookSensitivity;
        if (pc.pwc.gunState == PlayerWeaponController.GunState.Scoped)
        {
            resultantSensitivity *= cam.fieldOfView / pc.fov;
        }

        // Subtracting makes upward look input tilt the camera up.
        cameraPitch -= lookInput.y * Time.deltaTime * resultantSensitivity * GameManager.instance.settingsManager.gameSettings.lookSensitivity;

        List<CameraForce> newForces = new();
        // An entry whose lifetime has already reached zero adds nothing and is dropped; with decay
        // 5, a force of lifetime 1 lasts 0.2 s.
        for (int i = 0; i < cameraForces.Count; i++)
        {
            cameraPitch -= cameraForces[i].force.y * Time.deltaTime * cameraForces[i].lifetime * 10f;
            playerYaw -= cameraForces[i].force.x * Time.deltaTime * cameraForces[i].lifetime * 10f;
            if (cameraForces[i].lifetime > 0f)
            {
                newForces.Add(new(cameraForces[i].force, cameraForces[i].decay, Mathf.MoveTowards(cameraForces[i].lifetime, 0f, Time.deltaTime * cameraForces[i].decay)));
            }
        }
        cameraForces = newForces;

        // Clamping stops the view from flipping past straight up or down.
        cameraPitch = Mathf.Clamp(cameraPitch, -90f, 90f);
        cameraHolder.localRotation = Quaternion.Euler(cameraPitch, 0f, 0f);
        playerYaw += resultantSensitivity * Time.deltaTime * lookInput.x * GameManager.instance.settingsManager.gameSettings.lookSensitivity;
        // Yaw turns the whole body while pitch turns only the camera holder, so movement
        // directions follow yaw alone.
        transform.rotation = Quaternion.Euler(new Vector3(0f, playerYaw, 0f));
    }

    public enum MoveState
    {
        Walking,
        InAir,
        Sliding,
        Dashing,
        Sprinting,
        Crouched
    }

    [Serializable]
    public struct CameraForce
    {
        public Vector2 force;
        public float decay;
        public float lifetime;
        public CameraForce(Vector2 force, float decay, float lifetime)
        {
            this.force = force;
            this.decay = decay;
            this.lifetime = lifetime;
        }
    }

    /* Input handlers */
    private void OnSlide(InputValue value)
    {
        // Runs on both press and release, each time reseeding slide speed from the last frame's
        // velocity and ending any dash.
        slideInput = value.isPressed;
        slideVelocity = velocityTransient;
        EndDash();
    }

    private void OnSprint(InputValue value)
    {
        sprintInput = value.isPressed;
    }

    private void OnMove(InputValue value)
    {
        moveInputRaw = value.Get<Vector2>();
    }

    private void OnLook(InputValue value)
    {
        lookInput = value.Get<Vector2>();
    }

    private void OnJump()
    {
        if (pc.isFrozen || pc.isDead)
        {
            return;
        }

        if (cc.isGrounded)
        {
            // Stamina must be strictly greater than the cost, so 0.5 stamina cannot pay a 0.5
            // jump.
            if (pc.curStamina > jumpStaminaCost)
            {
                pc.curStamina -= jumpStaminaCost;

                verticalVelocity = jumpForce;
                // Momentum at takeoff feeds the InAir branch of MovementUpdate.
                inAirVelocity = velocityTransient;
            }
            else
            {
                GameManager.instance.PlaySound("cancel", Vector3.zero, false, 0f);
            }
        }
        // Any jump input ends a dash, even when airborne or when the jump fails.
        isDashing = false;
    }

    private void OnDash()
    {
        // Like jumping, a dash needs stamina strictly above its cost and cannot restart mid-dash.
        if (!isDashing && pc.curStamina > dashStaminaCost)
        {
            pc.curStamina -= dashStaminaCost;
            GameManager.instance.PlaySound("dash_whoosh", transform.position, false, 0f);

            isDashing = true;
            // Uses the smoothed input, and with no input the dash goes straight forward.
            Vector3 inputDir = transform.forward * moveInput.y + transform.right * moveInput.x;
            if (inputDir == Vector3.zero)
            {
                inputDir = transform.forward;
            }
            dashDirection = inputDir;

            // A timer left by an earlier dash that a slide or jump ended must not cut this one short.
            CancelInvoke("EndDash");
            Invoke("EndDash", dashDuration);
        }
    }

    private void EndDash()
    {
        // Invoked by name from OnDash and called directly by OnSlide.
        isDashing = false;
    }
}
