/*
 * Drives a humanoid Animator from networked movement data and blends between weapon-holding IK and
 * a melee attack layer. OnEnable caches parameter hashes and the NetworkAgent and
 * NetworkTransformAgent found on the root object. Update then reads rotation angle, rotation speed
 * and linear speed from them each frame and feeds the Speed and DirectionX_f/DirectionY_f
 * parameters. SetWeaponPose picks which hand-target transform the IK follows, and OnAnimatorIK
 * pins both hands and the head to those targets with ikWeight. StartAction cuts IK to zero and the
 * melee layer to full at once, and StopAction sets targets that Update blends back over about 1.5
 * seconds.
 */
using UnityEngine;

public class HumanoidAnimationControl : MonoBehaviour
{
    /// <summary>
    /// When set, Update returns at once and Speed is fixed at staticSpeed in OnEnable.
    /// </summary>
    public bool isStatic;
    public bool ikActive = false;
    /// <summary>
    /// Right-hand targets for poses 1, 2 and 3; each one's first child is the left-hand target.
    /// </summary>
    public Transform rightHandTargetUpper = null;
    public Transform rightHandTargetMiddle = null;
    public Transform rightHandTargetLower = null;
    public Transform lookObj = null;
    public Transform rotateGunSocket = null;
    public float speedCoeff = 2.0f;

    private Transform rightHandTarget;
    private Transform leftHandTarget;
    private Animator animator;
    private NetworkAgent networkAgent;
    private NetworkTransformAgent networkTransformAgent;
    private float staticSpeed = 0.5f;

    private float wpRotAngle = 0.0f;
    private float linearMovingSpeed;
    private float linearMovingSpeedFrameAgo;

    private float rotLocal;
    private float rotLocalFrameAgo;

    private float wpRotSpeed = 0.0f;

    private float ikWeight = 0.0f;
    private float meleeLayerWeight = 0.0f;

    private float targetIkWeight = 0.0f;
    private float targetMeleeLayerWeight = 0.0f;
    private float stwaitTime = 0.0f;

    private float meleeLayerWeightChangeTime;
    private float ikWeightChangeTime;
    private bool csCooldown = false;

    private Vector3 speed;
    private Vector3 newLookDir;
    private Vector3 posOneFrameAgo;
    private Vector3 movingSpeed = new Vector3(0.0f, 0.0f, 0.0f);
    private Vector3 directionV3;
    private Vector3 directionV3FrameAgo;

    private int speedId;
    private int currentPoseId;
    private int sign = 1;
    private AvatarIKGoal rightHandGoal;
    private AvatarIKGoal leftHandGoal;

    private int directionIdX_f;
    private int directionIdY_f;
    private int meleeIdle_i;
    private int meleeHitType_i;
    private int meleeHitTrigger_t;
    private int meleeLayer;


	private void Awake () {
        if (ikActive)
        {
            // The middle target is the default pose; without it the hands get no IK target.
            if (rightHandTargetMiddle != null)
            {
                rightHandTarget = rightHandTargetMiddle;
                leftHandTarget = rightHandTarget.GetChild(0);

                rightHandGoal = AvatarIKGoal.RightHand;
                leftHandGoal = AvatarIKGoal.LeftHand;

                ikWeight = 1.0f;
            }
        }
    }

    private void OnEnable () {
        animator = GetComponent<Animator>();
        // Network components come from the root; if either is missing, Update keeps the last
        // values it read.
        networkAgent = transform.root.GetComponent<NetworkAgent>();
        networkTransformAgent = transform.root.GetComponent<NetworkTransformAgent>();
        linearMovingSpeed = 0.0f;

        speedId = Animator.StringToHash("Speed");
        directionIdX_f = Animator.StringToHash("DirectionX_f");
        directionIdY_f = Animator.StringToHash("DirectionY_f");
        meleeHitType_i = Animator.StringToHash("MeleeHitType_i");
        meleeIdle_i = Animator.StringToHash("MeleeIdle");
        meleeHitTrigger_t = Animator.StringToHash("MeleeHitTrigger_t");

        meleeLayer = animator.GetLayerIndex("MeleeAttackLayer");

        if (isStatic == true)
        {
            animator.SetFloat(speedId, staticSpeed);
        }
    }

    public void SetWeaponPose (int poseId)
    {
        if (ikActive == false)
            return;

        // An unknown id or a missing target keeps the current target, though currentPoseId still
        // records the requested id.
        if (poseId == 2 && rightHandTargetMiddle != null)
            rightHandTarget = rightHandTargetMiddle;
        else if (poseId == 1 && rightHandTargetUpper != null)
            rightHandTarget = rightHandTargetUpper;
        else if (poseId == 3 && rightHandTargetLower != null)
            rightHandTarget = rightHandTargetLower;

        currentPoseId = poseId;
        leftHandTarget = rightHandTarget.GetChild(0);
    }

    public void StartAction (int _actionType, int _actionId)
    {
        animator.Play(meleeIdle_i);
        animator.SetInteger(meleeHitType_i, _actionId);
        animator.SetTrigger(meleeHitTrigger_t);
        // Weights jump instead of blending, since Update only raises IK and only lowers the melee
        // layer.
        ikWeight = 0.0f;
        meleeLayerWeight = 1.0f;
        targetIkWeight = 0.0f;
        targetMeleeLayerWeight = 1.0f;
        animator.SetLayerWeight(meleeLayer, meleeLayerWeight);
    }

    public void StopAction ()
    {
        SetWeaponPose(currentPoseId);
        // Zeroed timers restart the Lerp factor, so blending begins on the next Update.
        ikWeightChangeTime = 0.0f;
        meleeLayerWeightChangeTime = 0.0f;
        targetIkWeight = 1.0f;
        targetMeleeLayerWeight = 0.0f;
    }

    private void Update()
    {
        if (isStatic == true)
            return;

        linearMovingSpeedFrameAgo = linearMovingSpeed;

        if (networkAgent != null)
        {
            wpRotAngle = networkAgent.WpRotAngle;
            wpRotSpeed = networkAgent.WpRotSpeed;
            // At 60 fps the factor 15/60 closes a quarter of the gap to the yaw direction per
            // frame.
            directionV3 = Vector3.Lerp(directionV3, Quaternion.Euler(new Vector3(0, wpRotAngle, 0))*Vector3.forward, Time.deltaTime*15.0f);
        }

        if (ikWeight < targetIkWeight)
        {
            // The factor is elapsed time over 1.5 s applied to the already moved value, so the
            // weight eases in and lands on the target once 1.5 s have passed.
            ikWeight = Mathf.Lerp(ikWeight, targetIkWeight, ikWeightChangeTime/1.5f);
            ikWeightChangeTime += Time.deltaTime;
        }

        if (meleeLayerWeight > targetMeleeLayerWeight)
        {
            meleeLayerWeight = Mathf.Lerp(meleeLayerWeight, targetMeleeLayerWeight, meleeLayerWeightChangeTime/1.5f);
            animator.SetLayerWeight(meleeLayer, meleeLayerWeight);
            meleeLayerWeightChangeTime += Time.deltaTime;
        }

        if (networkTransformAgent != null)
        {
            linearMovingSpeed = networkTransformAgent.LinearMovingSpeed;
        }
        
        if (linearMovingSpeed == 0.0f && wpRotSpeed == 0.0f)
        {
            animator.SetFloat(speedId, 0.0f);
            return;
        }

        // Turning in place uses a fixed sideways direction; a rotation speed of 35 gives Speed
        // 35/70 = 0.5.
        if (linearMovingSpeed == 0.0f && wpRotSpeed != 0.0f)
        {
            animator.SetFloat(directionIdX_f, 0.2f);
            animator.SetFloat(directionIdY_f, 0.0f);

            animator.SetFloat(speedId, wpRotSpeed / 70.0f);
            return;
        }
   
        // Parameters are rewritten only when speed or smoothed direction changed since the
        // previous frame.
        if (linearMovingSpeed != linearMovingSpeedFrameAgo || directionV3 != directionV3FrameAgo)
        {
            animator.SetFloat(directionIdX_f, directionV3.x);
            animator.SetFloat(directionIdY_f, directionV3.z);

            // Linear speed 2.5 with speedCoeff 2 gives Speed 2.5*2/5 = 1.0.
            animator.SetFloat(speedId, linearMovingSpeed * speedCoeff / 5.0f);

            linearMovingSpeedFrameAgo = linearMovingSpeed;
            directionV3FrameAgo = directionV3;
        }
    }

    //a callback for calculating IK
    private void OnAnimatorIK()
    {
        // Unity calls this in the IK pass of layers with IK Pass enabled; animator stays null
        // until OnEnable runs.
        if(animator)
        {
            if (ikActive == true)
            {
                if (lookObj != null)
                {
                    // Head and both hands share ikWeight, so a melee action releases them
                    // together.
                    animator.SetLookAtWeight(ikWeight);
                    animator.SetLookAtPosition(lookObj.position);
                }

                if (rightHandTarget != null)
                {
                    animator.SetIKPositionWeight(rightHandGoal, ikWeight);
                    animator.SetIKPosition(rightHandGoal, rightHandTarget.position);
                    animator.SetIKRotationWeight(rightHandGoal, ikWeight);
                    animator.SetIKRotation(rightHandGoal, rightHandTarget.rotation);

                    animator.SetIKPositionWeight(leftHandGoal, ikWeight);
                    animator.SetIKPosition(leftHandGoal, leftHandTarget.position);
                    animator.SetIKRotationWeight(leftHandGoal, ikWeight);
                    animator.SetIKRotation(leftHandGoal, leftHandTarget.rotation);
                }
            }
            else
            {
                animator.SetLookAtWeight(0.0f);
            }
        }
    }
}
