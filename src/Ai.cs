/*
 * Runs an AI combat unit in Unity. It picks targets: the nearest enemy, or a hurt ally when it is
 * a healer. It steers a NavMeshAgent toward or around them, aims a weapon platform ahead of the
 * target's motion and fires through WeaponManager. ThinkCooldown re-picks targets and destinations
 * every few tenths of a second, while AimCooldown runs every frame to predict motion, turn the
 * platforms and switch firing on or off. When NetworkAgent says another side controls the unit,
 * thinking stops and AimCooldown copies rotations, weapon and shooting state from NetworkAgent;
 * when local, it writes them back. OnEnable gathers components, and findNetworkAgent later settles
 * control, snaps the unit onto the NavMesh and starts both coroutines.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.AI;
using System.Collections.Generic;

public class Ai : MonoBehaviour
{
    /// <summary>
    /// Length in seconds of each of the two waits in one think cycle; ThinkCooldown multiplies it
    /// by 1.5 or 2 when the last enemy search found the target far away.
    /// </summary>
    public float thinkCooldownTime = 0.3f;
    public bool alwaysMove;
    public bool healer;
    public float scanRadius;
    public float shootRadius;
    /// <summary>
    /// If left at 0, OnEnable copies shootRadius here; the unit halts once it is within 80% of this
    /// and can see its target.
    /// </summary>
    public float stopRadius;
    /// <summary>
    /// Degrees: firing is on only while the weapon platform is within this angle of the aim
    /// rotation.
    /// </summary>
    public float angelToShoot = 15;
    public float rotationSpeed;
    public bool manualMovement;
    public bool autoWeaponChange;
    public bool rotateOnlyHorizontal;
    [SerializeField] private bool protector;
    /// <summary>
    /// Index of the current weapon as reported back by WeaponManager; lastActiveVeaponNum lets the
    /// remote branch of AimCooldown apply a change only once.
    /// </summary>
    [SerializeField] private int activeVeaponNum;
    private int lastActiveVeaponNum;

    /// <summary>
    /// originalMovingSpeed is the NavMeshAgent speed captured in OnEnable; regularMovingSpeed is
    /// the base that SlowDown scales, and SlowDownProtector rewrites it.
    /// </summary>
    private float originalMovingSpeed;
    private float regularMovingSpeed;
    
    private float rotationSpeedCorrect;
    private float rotationSpeedFar;
    private float rotationSpeedClose;
    private float maxCdTime;
    private float curCdTime;

    private NetworkAgent networkAgent;

    private WeaponManager weaponManager;

    private Quaternion weaponPlatformRotation;
    private float weaponPlatformRotationAngle;
    private float battlePlatformRotationAngle;

    private bool shooting;
    private bool activeShootingState;
    private bool localControl = true;
    private bool slownedDown;
    private bool rotateToTargetNotInRange;

    private List<SearchableCharacter> searchableCharacters = new List<SearchableCharacter>();
    private DroneFormationHelper dph;
    private SearchableCharacter searchableCharacter;
    private Transform targetTransform;
    private Vector3 targetSpeed;
    private Vector3 targetPositionCorrected;
    private Vector3 targetPositionCorrectedWalk;
    /// <summary>
    /// Previous-frame positions from which GetFuturePosition derives the target's velocity and this
    /// unit's direction of travel.
    /// </summary>
    private Vector3 targetOneFrameAgoPosition = Vector3.zero;
    private Vector3 myOneFrameAgoPosition = Vector3.zero;
    private ComponentFinder cf;
    /// <summary>
    /// Think cycles since the last forced rescan; the limit is 3 when shootRadius is over 5,
    /// otherwise 1.
    /// </summary>
    private int findNewTagretIterations;
    private int maxFindNewTargetIterations;

    private float myMaxSpeed;
    private float targetDistance;
    private float distanceToTarget;
    private float distanceToTargetFrameAgo;
    private float walkTimeToTarget;
    private float shellTimeToTarget;
    private float rs;
    private float randomRot;
    private float angleToTarget;
    private float timeToComplete;
    private float donePercentage;
    private float distance;
    private int myTeamId;
    private int myPlayerId;
    private Transform target;
    private NetworkAgent shooter;
    private LocalHover hover;

    private NavMeshAgent navMeshAgent;

    private Transform protectableObjectTransform;
    private RaycastHit hit;
    /// <summary>
    /// Layers the line-of-sight raycast in CanSeeTarget can hit.
    /// </summary>
    private int layerMask = 23297;

    private bool canSeeTarget;
    private bool calculateDirection;
    private bool thinkCooldownCorRunning;
    private bool haveLookControl;
    private bool startRotationInitialized;

    private float shellSpeed;

    private Quaternion rotationToTarget;
    private Vector3 directionToTarget;
    private Vector3 rayDirection;
    private Vector3 randomPos;
    private Vector3 myMovingDirection;
    private Vector3 tp;

    private Transform myTransform, weaponPlatform, battlePlatform, targetBattlePlatform, eyePoint;
    private Quaternion startRotation;
    private Vector3 targetPosFrameAgo;
    private Vector3 myPosFrameAgo;
    private NetworkAgent shooterScript;
    private Coroutine thinkCoroutine;
    private Transform lookControl;
    private Transform lookControlTwinstick;
    private Quaternion lookControlTwinstickStartRot;

    public bool Protector { get { return protector; } set { protector = value; } }
    public float MaxSpeed { get { return myMaxSpeed; } }
    public Vector3 TargetPositionCorrected { get { return targetPositionCorrected; } }

    /// <summary>
    /// Scales speed to 60% of regularMovingSpeed, or restores it. Because protector mode rewrites
    /// that base, the two slowdowns stack: an original 10 becomes 5 in protector search, and
    /// SlowDown(true) then gives 3.
    /// </summary>
    public void SlowDown(bool slowDown)
    {
        if (slowDown) myMaxSpeed = regularMovingSpeed * 0.6f;
        else myMaxSpeed = regularMovingSpeed;
        if (navMeshAgent != null) navMeshAgent.speed = myMaxSpeed;
    }

    private void SlowDownProtector(bool slowDown)
    {
        // Repeat calls with the same state are no-ops, so LookForNewTarget can call this every
        // cycle without resetting speeds.
        if (slownedDown == slowDown) return;
        if (slowDown)
        {
            myMaxSpeed = originalMovingSpeed * 0.5f;
            slownedDown = true;
        }
        else
        {
            myMaxSpeed = originalMovingSpeed;
            slownedDown = false;
        }
        // Later SlowDown calls scale from this protector-adjusted speed, not from the original.
        regularMovingSpeed = myMaxSpeed;
        if (navMeshAgent != null) navMeshAgent.speed = myMaxSpeed;
    }

    private void Awake()
    {
        myTransform = GetComponent<Transform>();
    }

    /// <summary>
    /// Acts only on the locally controlled unit whose NetworkAgent belongs to the local player, and
    /// only when the mode really changes. Entering defence mode just sets the flag; the next
    /// LookForNewTarget then looks for the formation slot and halves speed while it has none.
    /// </summary>
    public void SetDroneMode(bool defenciveMode)
    {

        if (!localControl)
            return;

        if (networkAgent.PlayerId != PlayerSpawner.PlayerId)
            return;

        if (protector == defenciveMode)
            return;

        if (defenciveMode)
        {
            protector = true;
        }
        else
        {
            protector = false;
            protectableObjectTransform = null;
            // Leaving defence mode restores the full speed here, because outside protector mode
            // nothing else calls SlowDownProtector.
            SlowDownProtector(false);
        }
    }

    /// <summary>
    /// Follows ownership changes reported by NetworkAgent. On gaining control the unit is snapped
    /// to the NavMesh within 200 units, thinking restarts and the global defence mode is reapplied.
    /// On losing control thinking stops, the agent is disabled, targets are cleared and firing
    /// ends, while AimCooldown keeps running and switches to mirroring.
    /// </summary>
    public void CheckLocalControl()
    {
        if (networkAgent == null)
            return;

        if (localControl == networkAgent.LocalControl)
            return;
        localControl = networkAgent.LocalControl;

        if (localControl)
        {
            NavMeshHit hit;
            if (navMeshAgent != null)
            {
                if (NavMesh.SamplePosition(myTransform.position, out hit, 200.0f, NavMesh.AllAreas))
                {
                    // baseOffset is added so the body sits at the height the agent expects above
                    // the sampled NavMesh point.
                    Vector3 position = new Vector3(hit.position.x, hit.position.y + navMeshAgent.baseOffset, hit.position.z);
                    myTransform.position = position;
                }
                else
                {
                    Debug.LogError("Could not find position on NavMesh!");
                }
                navMeshAgent.enabled = false;   // force update position
                navMeshAgent.enabled = true;
            }
            // The flag keeps a second ThinkCooldown loop from starting alongside a running one.
            if (!thinkCooldownCorRunning)
                thinkCoroutine = StartCoroutine(ThinkCooldown());

            SetDroneMode(DroneModeControl.DefenceMode);
        }
        else
        {
            if (thinkCooldownCorRunning)
            {
                thinkCooldownCorRunning = false;
                StopCoroutine(thinkCoroutine);
            }
            if (navMeshAgent != null)
                navMeshAgent.enabled = false;
            targetTransform = null;
            protectableObjectTransform = null;
            StartFire(false);
        }
    }

    /// <summary>
    /// Each cycle refreshes distance and line of sight, sets the wait length and may update the
    /// destination. It then waits, retargets, updates the destination again and waits again. The
    /// wait uses targetDistance, which only FindNewTarget's enemy search writes: with the 0.3
    /// default and targetDistance 35, each wait is 0.45 s.
    /// </summary>
    private IEnumerator ThinkCooldown()
    {
        thinkCooldownCorRunning = true;
        while (true)
        {
            yield return null;
            if (targetTransform != null)
            {
                distance = Vector3.Distance(targetTransform.position, myTransform.position);
                // canSeeTarget is written only here, so the firing check in AimCooldown uses a
                // value up to one cycle old.
                canSeeTarget = CanSeeTarget(targetTransform.position);

                if (targetDistance > 40)
                    maxCdTime = thinkCooldownTime * 2;
                else if (targetDistance > 30)
                    maxCdTime = thinkCooldownTime * 1.5f;
                else
                    maxCdTime = thinkCooldownTime;
            }
            // For alwaysMove units the destination is chosen only after retargeting, so one random
            // offset around the target holds for the whole cycle.
            if (!alwaysMove) SetTargetPosition();

            curCdTime = 0;
            // Waits add up frame time one frame at a time instead of using WaitForSeconds.
            while (curCdTime < maxCdTime)
            {
                yield return null;
                curCdTime += Time.deltaTime;
            }

            LookForNewTarget();
            SetTargetPosition();
            curCdTime = 0;
            while (curCdTime < maxCdTime)
            {
                yield return null;
                curCdTime += Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// With no target it searches on every call. With a target it keeps it until the counter passes
    /// the limit; with a limit of 3 a full rescan happens every fourth call once the cycle has
    /// settled. A rescan can also return null and drop the target.
    /// </summary>
    private void LookForNewTarget()
    {
        Transform lastTargetTransform = targetTransform;
        if (targetTransform == null)
            targetTransform = FindNewTarget();
        else
        {
            if (findNewTagretIterations > maxFindNewTargetIterations)
            {
                targetTransform = FindNewTarget();
                findNewTagretIterations = 0;
            }
            findNewTagretIterations++;
        }
        // A new target starts from its own position, so its first velocity is not measured from
        // the origin or the previous target.
        if (targetTransform != null && targetTransform != lastTargetTransform)
            targetOneFrameAgoPosition = targetTransform.position;
        // A protector with nothing to protect runs at half speed while it searches for a formation
        // slot, and gets full speed back once it has one.
        if (protector)
        {
            if (protectableObjectTransform == null)
            {
                SlowDownProtector(true);
                protectableObjectTransform = findProtectableTarget();
            }
            else SlowDownProtector(false);
        }
    }
    public bool CalculateDirection { get { return calculateDirection; } }

    /// <summary>
    /// Called every local frame by AimCooldown. Aim lead uses a flight time of d times (d /
    /// previous d) cubed, divided by shellSpeed, so a target moving away gets more lead. Example: d
    /// 20, previous d 19.8, shellSpeed 50 gives about 0.412 s; a target moving at 5 is led by about
    /// 2.06 units. Both corrected points keep the target's own height.
    /// </summary>
    private void GetFuturePosition()
    {
        if (targetTransform == null)
            return;

        distanceToTargetFrameAgo = distanceToTarget;
        targetSpeed = (targetTransform.position - targetOneFrameAgoPosition) / Time.deltaTime;
        // This is displacement per frame, not per second; it only gives the battle platform a
        // facing direction.
        myMovingDirection = myTransform.position - myOneFrameAgoPosition;

        targetOneFrameAgoPosition = targetTransform.position;
        myOneFrameAgoPosition = myTransform.position;
        distanceToTarget = Vector3.Distance(targetTransform.position, myTransform.position);
        if (calculateDirection)
        {
            // A shellSpeed of 0 means the unit aims straight at the target's current position.
            if (shellSpeed == 0)
                targetPositionCorrected = targetTransform.position;
            else
            {
                shellTimeToTarget = distanceToTarget * Mathf.Pow((distanceToTarget / distanceToTargetFrameAgo), 3) / shellSpeed;
                targetPositionCorrected = targetTransform.position + targetSpeed * shellTimeToTarget;
                targetPositionCorrected.y = targetTransform.position.y;
            }
        }

        // The walk prediction leads by half the target's velocity over the time needed to get
        // there: d 30 at speed 6 is 5 s, and a target moving at 4 is led by 10 units.
        walkTimeToTarget = distanceToTarget / myMaxSpeed;
        targetPositionCorrectedWalk = targetTransform.position + 0.5f * targetSpeed * walkTimeToTarget;
        targetPositionCorrectedWalk.y = targetTransform.position.y;
    }


    /// <summary>
    /// Per-frame aiming and firing loop. The remote branch lerps toward the rotations sent over the
    /// network; at 60 fps the battle platform closes about 42% of the gap each frame, and 75 ×
    /// deltaTime is above 1, so the weapon platform snaps.
    /// </summary>
    private IEnumerator AimCooldown()
    {
        while (true)
        {
            yield return null;

            if (!localControl)
            {
                weaponPlatformRotation = networkAgent.WeaponPlatformRotation;
                weaponPlatformRotationAngle = networkAgent.WeaponPlatformRotationAngle;
                battlePlatformRotationAngle = networkAgent.BattlePlatformRotationAngle;
                if (battlePlatform != null)
                    battlePlatform.rotation = Quaternion.Lerp(battlePlatform.rotation, Quaternion.Euler(0, battlePlatformRotationAngle, 0), Time.deltaTime * 25);
                if (weaponPlatform != null)
                {
                    if (rotateOnlyHorizontal)
                        weaponPlatform.rotation = Quaternion.Lerp(weaponPlatform.rotation, Quaternion.Euler(0, weaponPlatformRotationAngle, 0), Time.deltaTime * 75);
                    else
                        weaponPlatform.rotation = Quaternion.Lerp(weaponPlatform.rotation, weaponPlatformRotation, Time.deltaTime * 75);
                }
                // A weapon change is applied only when the networked index differs from the last
                // one applied.
                activeVeaponNum = networkAgent.ActiveVeaponNum;
                if (lastActiveVeaponNum != activeVeaponNum)
                {
                    WeaponChange(activeVeaponNum);
                    lastActiveVeaponNum = activeVeaponNum;
                }
                activeShootingState = networkAgent.Shooting;
                if (shooting != activeShootingState)
                {
                    StartFire(activeShootingState);
                    activeShootingState = shooting;
                }
            }
            else
            {
                // Local branch: work out the lead first, so aiming in this frame uses this frame's
                // target velocity.
                GetFuturePosition();
                if (targetTransform == null || !targetTransform.gameObject.activeSelf)               // lost target if target is null or destroyed
                {
                    calculateDirection = false;
                    StartFire(false);
                    // With no target the weapon platform sweeps around the unit's up axis at a
                    // third of the current turn speed.
                    weaponPlatform.RotateAround(weaponPlatform.position, myTransform.up, Time.deltaTime * rotationSpeedCorrect / 3);
                }
                else if (distanceToTarget <= shootRadius && canSeeTarget)       // target is here!
                {
                    calculateDirection = true;
                    AutoWeaponChange();

                    // Horizontal-only turrets aim at their own height, so the look rotation has no
                    // pitch.
                    if (rotateOnlyHorizontal)
                        targetPositionCorrected.y = weaponPlatform.position.y;
                    directionToTarget = (targetPositionCorrected - weaponPlatform.position).normalized;
                    rotationToTarget = Quaternion.LookRotation(directionToTarget);
                    angleToTarget = Quaternion.Angle(weaponPlatform.rotation, rotationToTarget);
                    // Turn time grows with angle^0.7: at 60° and a turn speed of 90 it is about
                    // 0.196 s, so about 8.5% of the gap closes in a 60 fps frame. At 0° the
                    // division gives infinity and Min clamps the step to 1.
                    timeToComplete = Mathf.Pow(angleToTarget, 0.7f) / rotationSpeedCorrect;
                    donePercentage = Mathf.Min(1F, Time.deltaTime / timeToComplete);
                    weaponPlatform.rotation = Quaternion.Slerp(weaponPlatform.rotation, rotationToTarget, donePercentage);
                    // The angle is measured before this frame's slerp, so firing lags the turn by
                    // one frame.
                    if (Mathf.Abs(angleToTarget) < angelToShoot)
                        StartFire(true);
                    else StartFire(false);
                }
                else // no target in shooting radius
                {
                    calculateDirection = false;
                    StartFire(false);
                    // When the target is out of range, slow-turning agents
                    // (rotateToTargetNotInRange) keep looking toward it, others return to the
                    // starting local rotation, and a protector matches the rotation of whatever it
                    // guards.
                    if (protectableObjectTransform == null)
                    {
                        if (rotateToTargetNotInRange)
                            weaponPlatform.rotation = Quaternion.Slerp(weaponPlatform.rotation, Quaternion.LookRotation((targetTransform.position - weaponPlatform.position).normalized), Time.deltaTime);
                        else
                            weaponPlatform.localRotation = Quaternion.Slerp(weaponPlatform.localRotation, startRotation, Time.deltaTime);
                    }
                    else
                        weaponPlatform.rotation = Quaternion.Slerp(weaponPlatform.rotation, protectableObjectTransform.rotation, Time.deltaTime);

                }
                // The look control follows the weapon, while the twinstick camera parent is held
                // at the rotation taken in findNetworkAgent.
                if (haveLookControl)
                {
                    lookControl.rotation = weaponPlatform.rotation;
                    if (startRotationInitialized)
                        lookControlTwinstick.rotation = lookControlTwinstickStartRot;
                }
                if (battlePlatform != null)
                {
                    myMovingDirection.y = 0;
                    if (myMovingDirection != Vector3.zero)
                    {
                        // The battle platform faces the direction of travel, turning faster for
                        // faster units.
                        battlePlatform.rotation = Quaternion.Lerp(battlePlatform.rotation, Quaternion.LookRotation(myMovingDirection), Time.deltaTime * myMaxSpeed * 2);
                        battlePlatformRotationAngle = battlePlatform.eulerAngles.y;
                    }
                }
                // Publishes the same values the remote branch reads, so other copies of this unit
                // can mirror its aim and firing.
                if (networkAgent != null)
                {
                    if (battlePlatform != null)
                        networkAgent.BattlePlatformRotationAngle = battlePlatformRotationAngle;
                    if (weaponPlatform != null)
                    {
                        if (rotateOnlyHorizontal)
                        {
                            weaponPlatformRotationAngle = weaponPlatform.eulerAngles.y;
                            networkAgent.WeaponPlatformRotationAngle = weaponPlatformRotationAngle;
                        }
                        else
                            networkAgent.WeaponPlatformRotation = weaponPlatform.rotation;
                    }
                    networkAgent.Shooting = shooting;
                }
            }
        }
    }

    /// <summary>
    /// Within a third of shootRadius (under 10 units for a radius of 30) it uses the energy weapon
    /// and doubles turn speed; farther out it uses the primary weapon at normal turn speed.
    /// </summary>
    private void AutoWeaponChange()
    {
        if (!autoWeaponChange)
            return;
        if (distanceToTarget < (shootRadius / 3))
        {
            rotationSpeedCorrect = rotationSpeedClose;
            if (activeVeaponNum != weaponManager.energyWeaponNum) WeaponChange(weaponManager.energyWeaponNum);
            // The index is read back from NetworkAgent when there is one, replacing the value
            // WeaponChange just stored.
            if (networkAgent != null) activeVeaponNum = networkAgent.ActiveVeaponNum;
        }
        else
        {
            rotationSpeedCorrect = rotationSpeedFar;
            if (activeVeaponNum != weaponManager.primaryWeaponNum) WeaponChange(weaponManager.primaryWeaponNum);
            if (networkAgent != null) activeVeaponNum = networkAgent.ActiveVeaponNum;
        }
    }

    /// <summary>
    /// Picks the NavMesh destination. A guarded object sets it to that object's position. With no
    /// target it is a random point 20 units away. An alwaysMove unit takes a point 50–90% of
    /// shootRadius out from the predicted target toward itself, turned ±30°. Otherwise it
    /// approaches, halts within 80% of stopRadius while it can see the target, and flanks when
    /// under 20 units away.
    /// </summary>
    private void SetTargetPosition()            // set next position to MoveTo
    {
        if (manualMovement || navMeshAgent == null)
            return;
        if (!navMeshAgent.enabled)
            navMeshAgent.enabled = true;

        if (protectableObjectTransform == null)
        {
            if (targetTransform == null)
            {
                randomPos = myTransform.forward * 20;
                randomRot = UnityEngine.Random.Range(0f, 360f);
                randomPos = Quaternion.Euler(0, randomRot, 0) * randomPos;
                tp = myTransform.position + randomPos;
            }
            else
            {
                tp = targetPositionCorrectedWalk;
                if (alwaysMove)
                {
                    randomPos = (myTransform.position - targetPositionCorrectedWalk).normalized;
                    randomPos = randomPos * shootRadius * UnityEngine.Random.Range(0.5f, 0.9f);
                    // The integer Range(0, 2) gives 0 or 1, so ×2 − 1 picks −1 or +1, a random
                    // side.
                    randomRot = 30f * (UnityEngine.Random.Range(0, 2) * 2 - 1);
                    randomPos = Quaternion.Euler(0, randomRot, 0) * randomPos;
                    tp += randomPos;
                }
                else
                {
                    if (distanceToTarget < (stopRadius * 0.8f) && canSeeTarget)
                    {
                        navMeshAgent.isStopped = true;
                        return;
                    }
                    navMeshAgent.isStopped = false;
                    if (distanceToTarget < 20)
                    {
                        randomPos = targetPositionCorrectedWalk - myTransform.position;
                        randomRot = 135f * (UnityEngine.Random.Range(0, 2) * 2 - 1);
                        randomPos = Quaternion.Euler(0, randomRot, 0) * randomPos;
                        // Half of the offset from unit to target, turned ±135°, is added to the
                        // predicted position; for an offset of 10 that is about 5 units toward one
                        // side and partly back toward the unit.
                        tp = tp + randomPos / 2;
                    }
                }
            }
        }
        else
            tp = protectableObjectTransform.position;

        // A NaN destination is skipped, so the agent keeps its previous one.
        if (float.IsNaN(tp.x))
            return;

        navMeshAgent.SetDestination(tp);
    }

    /// <summary>
    /// Searches the shared list CharacterStats.searhableCharacters. A healer looks for same-team
    /// allies below full health within shootRadius while guarding, or within scanRadius otherwise.
    /// Any other unit takes the nearest visible non-team character within scanRadius and records
    /// that distance in targetDistance, which ThinkCooldown reads.
    /// </summary>
    private Transform FindNewTarget()
    {
        target = null;
        // A unit with no NetworkAgent takes the ids its weapons shoot with, the enemies' 777.
        myTeamId = networkAgent != null ? networkAgent.TeamIdAi : 777;
        myPlayerId = networkAgent != null ? networkAgent.PlayerId : 777;
        searchableCharacters = CharacterStats.searhableCharacters;

        if (healer)
        {
            float healScore = 0;
            float minHealScore = 1;
            float healRadius = 0;
            if (protectableObjectTransform != null)
                healRadius = shootRadius;
            else healRadius = scanRadius;
            for (int i = 0; i < searchableCharacters.Count; i++)
            {
                searchableCharacter = searchableCharacters[i];
                if (searchableCharacter.scTransform == myTransform) continue;
                if (searchableCharacter.scTeamId != myTeamId)
                    continue;
                healScore = searchableCharacter.csCharacterStats.currentHealth / searchableCharacter.csCharacterStats.maxHealth;
                if (healScore >= 1)
                    continue;
                distance = Vector3.Distance(searchableCharacter.scTransform.position, myTransform.position);
                if (distance > healRadius)
                    continue;
                if (searchableCharacter.scIsPlayer || searchableCharacter.scIsBase)
                {
                    // Players and bases are scored on the cubed ratio, which ranks them ahead of
                    // others at equal health. The owner is taken at once when the cubed ratio
                    // drops below 0.95, which is at about 98.3% health: 0.98 cubed is 0.941.
                    healScore = Mathf.Pow(healScore, 3);
                    if (searchableCharacter.scPlayerId == myPlayerId && healScore < 0.95f)
                    {
                        target = searchableCharacter.scTransform;
                        break;
                    }
                }
                // Lower score wins: the health ratio divided by 1 + tan(90° × (1 − d/R)). At d = R
                // the score is the ratio itself, at d = R/2 it is halved, and near d = 0 it tends
                // to 0. Closer and more hurt allies are preferred. minHealScore starts at 1, so any hurt
                // ally in range can win.
                healScore = healScore / (1 + Mathf.Tan(90 * Mathf.Deg2Rad * (1 - distance / healRadius)));
                if (healScore < minHealScore)
                {
                    minHealScore = healScore;
                    target = searchableCharacter.scTransform;
                }
            }
            return target;
        }

        else
        {

            // Starting at scanRadius and keeping only strictly closer hits means a character
            // exactly at the edge is never chosen.
            targetDistance = scanRadius;

            for (int i = 0; i < searchableCharacters.Count; i++)
            {
                searchableCharacter = searchableCharacters[i];


                if (searchableCharacter.scTransform == myTransform) // skip itself
                    continue;
                if (searchableCharacter.scTeamId == myTeamId) // skip frendly
                    continue;
                if (searchableCharacter.IsInvisible) // skip Stelth
                    continue;
                distance = Vector3.Distance(searchableCharacter.scTransform.position, myTransform.position);
                if (distance < targetDistance)
                {
                    targetDistance = distance;
                    target = searchableCharacter.scTransform;
                }
            }
            // If nothing was found, targetDistance stays at scanRadius, so ThinkCooldown uses its
            // longest wait.
            return targetDistance < scanRadius ? target : null;
        }

    }

    /// <summary>
    /// Only the locally controlled copy starts a hack; the coroutine changes the team id that
    /// FindNewTarget reads.
    /// </summary>
    public void Hack(int hackerId, float hackDuration)
    {
        if (!localControl)
            return;
        StartCoroutine(HackCor(hackerId, hackDuration));
    }
    /// <summary>
    /// For the hack's length the unit takes the hacker's team id, so former allies count as
    /// enemies, and protector mode is suspended. At the end protector and Hacked are restored; the
    /// team id is not reset here.
    /// </summary>
    IEnumerator HackCor(int hackerId, float hackDuration)
    {
        networkAgent.Hacked = true;
        networkAgent.TeamIdAi = hackerId;
        bool isProtectorTemp = protector;
        if (isProtectorTemp)
        {
            protector = false;
            protectableObjectTransform = null;
        }
        float hackTime = 0;
        // Duration is summed from frame time.
        while (hackTime < hackDuration)
        {
            hackTime += Time.deltaTime;
            yield return null;
        }
        protector = isProtectorTemp;
        networkAgent.Hacked = false;
    }
    /// <summary>
    /// Finds the first registered player with the same PlayerId and asks its DroneFormationHelper
    /// for this unit's slot, passing the healer flag. It falls back to the player's own transform
    /// when there is no slot or the lookup throws. It returns null without a NetworkAgent.
    /// </summary>
    private Transform findProtectableTarget()
    {
        target = null;
        if (networkAgent == null)
            return null;
        myPlayerId = networkAgent.PlayerId;
        searchableCharacters = CharacterStats.searhableCharacters;
        for (int i = 0; i < searchableCharacters.Count; i++)
        {
            searchableCharacter = searchableCharacters[i];
            if (searchableCharacter.scTransform == myTransform)
                continue;
            if (!searchableCharacter.scIsPlayer)
                continue;
            if (searchableCharacter.scPlayerId == myPlayerId)
            {
                try
                {
                    dph = searchableCharacter.GetComponent<ComponentFinder>().DroneFormationHelper();
                    target = dph.getFormationPosition(myTransform, healer);
                    if (target == null)
                        target = searchableCharacter.scTransform;
                }
                catch
                {
                    target = searchableCharacter.scTransform;
                }
                break;
            }
        }
        return target;
    }
    /// <summary>
    /// Casts a ray from eyePoint toward the target up to 100 units. The target counts as seen only
    /// when the first hit object's transform position equals the target position exactly, so hits
    /// on other objects, or anything farther than 100 units, give false.
    /// </summary>
    private bool CanSeeTarget(Vector3 targetPosition)
    {
        rayDirection = targetPosition - eyePoint.position;
        if (Physics.Raycast(eyePoint.position, rayDirection, out hit, 100f, layerMask))
        {
            if (hit.transform.position == targetPosition)
                return true;
            else return false;
        }
        else return false;
    }

    /// <summary>
    /// Forwards to WeaponManager only on a change; shooting is also the state AimCooldown
    /// publishes.
    /// </summary>
    private void StartFire(bool fire)
    {
        if (shooting == fire) return;
        shooting = fire;
        weaponManager.StartFire(fire);
    }

    /// <summary>
    /// Also handles ArmoryManager.OnSelectWeaponEvent. Refreshing shellSpeed keeps the lead in
    /// GetFuturePosition matched to the new weapon.
    /// </summary>
    public void WeaponChange(int weaponNum)
    {
        weaponManager.WeaponChange(weaponNum);
        activeVeaponNum = weaponManager.ActiveWeaponNum;
        shellSpeed = weaponManager.ShellSpeed;
    }

    private void SubscribeArmoryEvent(bool subScribe)
    {
        if (subScribe)
            ArmoryManager.OnSelectWeaponEvent += WeaponChange;
        else
            ArmoryManager.OnSelectWeaponEvent -= WeaponChange;
    }

    /// <summary>
    /// Runs two frames after OnEnable. It records the twinstick start rotation and settles control,
    /// treating a missing NetworkAgent as local. A local unit is snapped to the NavMesh,
    /// slow-turning agents are marked to keep facing distant targets, and thinking starts.
    /// AimCooldown starts either way.
    /// </summary>
    private IEnumerator findNetworkAgent()
    {
        yield return null;
        yield return null;
        if (lookControlTwinstick != null)
        {
            lookControlTwinstickStartRot = lookControlTwinstick.rotation;
            startRotationInitialized = true;
        }
        networkAgent = transform.GetComponent<NetworkAgent>();
        if (networkAgent != null)
            localControl = networkAgent.LocalControl;
        else localControl = true;
        if (localControl)
        {
            if (navMeshAgent != null)
            {
                NavMeshHit hit;
                if (NavMesh.SamplePosition(myTransform.position, out hit, 200.0f, NavMesh.AllAreas))
                {
                    Vector3 position = new Vector3(hit.position.x, hit.position.y + navMeshAgent.baseOffset, hit.position.z);
                    myTransform.position = position;
                }
                else
                {
                    Debug.LogError("Could not find position on NavMesh!");
                }
                navMeshAgent.enabled = false;   // force update position
                navMeshAgent.enabled = true;
                if (navMeshAgent.angularSpeed < 10)
                    rotateToTargetNotInRange = true;
            }
            if (!thinkCooldownCorRunning)
                thinkCoroutine = StartCoroutine(ThinkCooldown());
            if (protector)
                SetDroneMode(DroneModeControl.DefenceMode);
        }
        StartCoroutine(AimCooldown());
        PlayerController pc = transform.GetComponent<PlayerController>();
        // A present but disabled PlayerController marks a bot: it initializes weapons as a bot and
        // follows armory selections. Any unit with a PlayerController aims only horizontally.
        bool isBot = pc != null && !pc.isActiveAndEnabled;
        if (!rotateOnlyHorizontal && pc != null)
            rotateOnlyHorizontal = true;
        weaponManager.InitializePlayerWeaponManager(false, isBot);
        shellSpeed = weaponManager.ShellSpeed;

        if (isBot)
            SubscribeArmoryEvent(true);
    }

    /// <summary>
    /// Reads speeds from the NavMeshAgent, all 0 without one, and sets close-range turn speed to
    /// twice rotationSpeed. It gets the platforms and eye point from ComponentFinder, records the
    /// weapon's start rotation, and leaves network-dependent setup to findNetworkAgent.
    /// </summary>
    private void OnEnable()
    {
        target = null;
        targetTransform = null;
        navMeshAgent = gameObject.GetComponent<NavMeshAgent>();
        if (navMeshAgent != null)
        {
            myMaxSpeed = navMeshAgent.speed;
            originalMovingSpeed = myMaxSpeed;
            regularMovingSpeed = myMaxSpeed;
        }
        else
        {
            myMaxSpeed = 0;
            originalMovingSpeed = 0;
            regularMovingSpeed = 0;
        }
        rotationSpeedFar = rotationSpeed;
        rotationSpeedClose = rotationSpeed * 2;
        rotationSpeedCorrect = rotationSpeedFar;

        cf = GetComponent<ComponentFinder>();

        weaponPlatform = cf.WeaponPlatform();
        battlePlatform = cf.BattlePlatform();
        eyePoint = cf.EyePoint();

        weaponManager = GetComponent<WeaponManager>();

        startRotation = weaponPlatform.transform.localRotation;
        targetTransform = null;
        canSeeTarget = false;
        maxCdTime = thinkCooldownTime;
        StartCoroutine(findNetworkAgent());
        if (stopRadius == 0) stopRadius = shootRadius;
        // Units with a shootRadius of 5 or less rescan on every second retarget call instead of
        // every fourth.
        maxFindNewTargetIterations = shootRadius > 5 ? 3 : 1;

        lookControl = cf.LookControlHorizontal;
        if (lookControl != null)
        {
            haveLookControl = true;
            // The twinstick look control is the parent of the camera position that ComponentFinder
            // exposes.
            lookControlTwinstick = cf.cameraPosTwinStick.parent;
        }
    }

    /// <summary>
    /// StopAllCoroutines also ends any running HackCor, so its restore step does not run when the
    /// unit is disabled mid-hack.
    /// </summary>
    private void OnDisable()
    {
        if (navMeshAgent != null && navMeshAgent.enabled)
            navMeshAgent.enabled = false;
        thinkCooldownCorRunning = false;
        targetTransform = null;
        protectableObjectTransform = null;
        StopAllCoroutines();
        SubscribeArmoryEvent(false);
    }
}
