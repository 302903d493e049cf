/*
 * Drives a player character each frame from touch axes (CrossPlatformInputManager) or gamepad axes
 * (Input). Moving lerps the position and the battle platform, Turning or TurningThirdPerson aims
 * the weapon platform, and Shooting turns buttons and intention flags into StartFire and weapon or
 * ability calls. Whether this object is steered locally is settled two frames after enable by
 * FindNetworkAgent, which also subscribes the handlers that OnDisable removes. A local player with
 * a NetworkAgent writes its platform angles and shooting flag to it; a remote copy reads them back
 * and applies them with smoothing. FindComponents runs in Awake and caches the references every
 * other path uses.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using UnityStandardAssets.CrossPlatformInput;

public class PlayerController : MonoBehaviour
{
    private float playerSpeed;
    private float maxPlayerSpeed;
    /// <summary>
    /// Starts true, so the first Update frames drive the object from local input until
    /// FindNetworkAgent has run, even without a NetworkAgent.
    /// </summary>
    private bool localControl = true;

    private float direction_x = 0f,
    direction_z = 0f,
    look_x = 0f,
    look_z = 0f;

    [SerializeField] private bool useGamepad = false,
    thirdPersonMode = false;
    [SerializeField] private bool actionRunning = false;
    [SerializeField] private bool shootingIntentionManual = false,
    shootingIntentionAuto = false,
    shootingIntentionGamepad = false,
    shooting = false;
    [SerializeField] private int activeVeaponNum;

    private float joystickDeadzone = 0.5f;

    private Transform LookControlHorizontal,
    weaponPlatform,
    battlePlatform,
    bonusField,
    radar;

    private CharacterStats characterStats;
    private NavMeshAgent nma;
    private NetworkAgent networkAgent;
    private CollisionChecker collisionChecker;
    private WeaponManager weaponManager;
    private HumanoidAnimationControl humanoidAnimationControl;
    private AbilitiesManager abilitiesManager;
    private NetworkAgent shooterScript;
    private bool activeShootingState = false;
    private bool turnToMoveDirectionCooldown = false;
    private bool turnToMoveDirection = false;
    private bool controlStarted = false;
    /// <summary>
    /// Holds, as text, the square of 1.1 times the starting speed; Update takes its square root
    /// every 5 seconds as the speed limit.
    /// </summary>
    private string gameData;
    private Vector2 joystickInput;
    private float weaponPlatformRotationAngle;
    private float battlePlatformRotationAngle;
    private float speedCheckTimer = 0f;
    private float speedForCheck;
    private Transform myTransform;
    private Coroutine canTurnToMoveDirection;

    /// <summary>
    /// Starts at 999, so the first remote Update with any other weapon number calls WeaponChange.
    /// </summary>
    private int lastActiveVeaponNum = 999;

    public float rotationSmoothCoef = 10f;
    public float rotationSpeedX = 0.5f;
    private float lookX, controlX, lastLookX;
    private Vector3 lookDirection, currentPos, speed, goToPos, newLookDir, autoAimDirectionV3, controlDirectionV3, resultDirectionV3;
    private Quaternion qWPhorizontal;

    public float MaxSpeed { get { return maxPlayerSpeed; } }
    public float PlayerSpeed { get { return playerSpeed; } set { playerSpeed = value; } }
    public bool ActionRunning { get { return actionRunning; } set { actionRunning = value; } }
    private Vector3 moveInputDirection;
    private Vector3 direction;
    private float actionMovingSpeedCoeff = 0f;
    public float ActionMovingSpeedCoeff { get { return actionMovingSpeedCoeff; } set { actionMovingSpeedCoeff = value; } }
    private float lookXtouchPrev, lookXtouch, lookXjoy, lastLookXjoy;

    void Awake()
    {
        FindComponents();
    }

    void Start()
    {
        SetLookSensSetting(SettingsManager.lookSensitivity);
    }

    void Update()
    {
        // Without a NetworkAgent only this branch can run, so once FindNetworkAgent sets
        // localControl false for such an object, Update does nothing.
        if (networkAgent == null && localControl)
        {
            Moving();

            if (thirdPersonMode)
            {
                TurningThirdPerson();
            }
            else
            {
                Turning();
            }
            Shooting();
        }
        else if (networkAgent != null)
        {
            if (localControl)
            {
                Moving();

                if (thirdPersonMode)
                {
                    TurningThirdPerson();
                }
                else
                {
                    Turning();
                }
                Shooting();

                if (battlePlatform != null)
                {
                    networkAgent.BattlePlatformRotationAngle = battlePlatformRotationAngle;
                }
                if (weaponPlatform != null)
                {
                    networkAgent.WeaponPlatformRotationAngle = weaponPlatformRotationAngle;
                }

                // The flag is reported as shooting only when the weapon manager also allows
                // network shooting.
                networkAgent.Shooting = shooting && weaponManager.CanShootByNetwork;

                // Example: a NavMeshAgent speed of 10 stores about 121, whose root 11 is the
                // limit; if playerSpeed is above 11 at a 5-second check, the client disconnects
                // from Photon.
                speedCheckTimer += Time.deltaTime;
                if (speedCheckTimer > 5f)
                {
                    speedCheckTimer = 0f;
                    speedForCheck = Mathf.Sqrt(float.Parse(gameData));
                    if (playerSpeed > speedForCheck)
                    {
                        PhotonNetwork.Disconnect();
                    }
                }
            }
            else
            {
                // A remote copy eases toward the received yaw angles with lerp factors of 25 and
                // 35 times the frame time, and Lerp clamps those factors at 1.
                weaponPlatformRotationAngle = networkAgent.WeaponPlatformRotationAngle;
                battlePlatformRotationAngle = networkAgent.BattlePlatformRotationAngle;

                if (battlePlatform != null)
                {
                    battlePlatform.rotation = Quaternion.Lerp(battlePlatform.rotation, Quaternion.Euler(0f, battlePlatformRotationAngle, 0f), 25f * Time.deltaTime);
                }
                if (weaponPlatform != null)
                {
                    weaponPlatform.rotation = Quaternion.Lerp(weaponPlatform.rotation, Quaternion.Euler(0f, weaponPlatformRotationAngle, 0f), 35f * Time.deltaTime);
                }

                activeVeaponNum = networkAgent.ActiveVeaponNum;
                if (lastActiveVeaponNum != activeVeaponNum)
                {
                    WeaponChange(activeVeaponNum);
                    lastActiveVeaponNum = activeVeaponNum;
                }

                // Any difference between the received shooting flag and the local one goes through
                // StartFire, which can still refuse to fire while in contact or during an action.
                activeShootingState = networkAgent.Shooting;
                if (shooting != activeShootingState)
                {
                    StartFire(activeShootingState);
                    activeShootingState = shooting;
                }
            }
        }
    }

    public bool IsShooting { get { return shooting; } }

    private void Moving()
    {
        // Touch axes are read first, and the gamepad is used only when both are exactly zero.
        direction_x = CrossPlatformInputManager.GetAxisRaw("Horizontal");
        direction_z = CrossPlatformInputManager.GetAxisRaw("Vertical");

        if (direction_x == 0 && direction_z == 0)
        {
            #region gamepad
            // The vertical gamepad axis is negated and read with smoothed GetAxis, unlike the raw
            // horizontal axis. Stick lengths under 0.5 count as no input, and larger ones are
            // normalized to length 1.
            joystickInput = new Vector2(Input.GetAxisRaw("Horizontal"), -Input.GetAxis("Vertical"));

            if (joystickInput.magnitude < joystickDeadzone)
            {
                joystickInput = Vector2.zero;
            }
            else
            {
                joystickInput = joystickInput.normalized;
            }

            direction_x = joystickInput.x;
            direction_z = joystickInput.y;
            // Any stick push turns useGamepad on for good; nothing in this class sets it back to
            // false.
            if (Mathf.Abs(direction_x) + Mathf.Abs(direction_z) > 0.1f)
            {
                useGamepad = true;
            }
            #endregion
        }

        moveInputDirection = new Vector2(direction_x, direction_z);

        // Lengths above 1 are clamped to 1 and lengths below 0.4 are raised to 0.4 in the same
        // direction, so (0.2, 0) becomes (0.4, 0). Zero input stays zero because a zero vector
        // normalizes to zero.
        if (moveInputDirection.magnitude > 1f)
        {
            moveInputDirection = moveInputDirection.normalized;
        }
        else if (moveInputDirection.magnitude < 0.4f)
        {
            moveInputDirection = 0.4f * moveInputDirection.normalized;
        }

        // direction eases toward the input at 5 times the frame time, so movement ramps up and
        // coasts down over several frames instead of snapping.
        direction = Vector3.Lerp(direction, new Vector3(moveInputDirection.x, 0f, moveInputDirection.y), Time.deltaTime * 5f);

        currentPos = myTransform.position;
        // In third person the input is turned by the weapon platform's yaw, so forward follows the
        // camera heading.
        speed =
        (thirdPersonMode) ? Quaternion.Euler(new Vector3(0f, weaponPlatform.rotation.eulerAngles.y, 0f)) * direction :
        direction;
        if (actionMovingSpeedCoeff > 1f)
        {
            actionMovingSpeedCoeff = 1f;
        }
        // goToPos is one input length away, and the Lerp moves a deltaTime*playerSpeed fraction of
        // that step. Example: full input at playerSpeed 6 and 60 fps moves 0.1 units per frame
        // once direction has settled.
        goToPos = currentPos + speed * actionMovingSpeedCoeff;
        myTransform.position = Vector3.Lerp(currentPos, goToPos, Time.deltaTime * playerSpeed);

        // In top-down mode with no look input, a two-second CanTurnToMoveDirection cooldown
        // starts. After it ends, or before any look input has ever been given, the weapon platform
        // swings toward the movement direction.
        if (look_x == 0 && look_z == 0 && !thirdPersonMode)
        {
            if (!turnToMoveDirectionCooldown && !turnToMoveDirection && controlStarted)
            {
                canTurnToMoveDirection = StartCoroutine(CanTurnToMoveDirection());
            }

            if (turnToMoveDirection || !controlStarted)
            {
                weaponPlatform.forward = Vector3.Lerp(weaponPlatform.forward, speed.normalized, Time.deltaTime * playerSpeed * 1.0f); ;
            }
        }
        else
        {
            // Any look input cancels a running cooldown and the turn-to-move state.
            turnToMoveDirection = false;
            if (turnToMoveDirectionCooldown)
            {
                StopCoroutine(canTurnToMoveDirection);
            }
            turnToMoveDirectionCooldown = false;
        }

        if (battlePlatform != null)
        {
            // Zeroing y keeps the battle platform level, and the zero check avoids calling
            // LookRotation with a zero vector while standing still.
            speed.y = 0f;
            if (speed != Vector3.zero)
            {
                battlePlatform.rotation = Quaternion.Lerp(battlePlatform.rotation, Quaternion.LookRotation(speed), Time.deltaTime * playerSpeed * 2f);

                battlePlatformRotationAngle = battlePlatform.eulerAngles.y;
            }
        }
    }

    /// <summary>
    /// For two seconds this pins the weapon platform to the last aim direction newLookDir each
    /// frame. It then sets turnToMoveDirection so Moving can turn the platform toward movement.
    /// </summary>
    IEnumerator CanTurnToMoveDirection()
    {
        turnToMoveDirectionCooldown = true;
        float coolDownTime = 0f;
        while (coolDownTime < 2f)
        {
            weaponPlatform.rotation = Quaternion.FromToRotation(Vector3.forward, newLookDir);

            coolDownTime += Time.deltaTime;
            yield return null;
        }
        turnToMoveDirection = true;
        turnToMoveDirectionCooldown = false;
    }

    /// <summary>
    /// Builds yaw from horizontal look input and adds it to resultDirectionV3. Touch changes are
    /// scaled by rotationSpeedX and gamepad values by four times that. LookControlHorizontal slerps
    /// toward the summed yaw, and the weapon platform copies its forward.
    /// </summary>
    private void TurningThirdPerson()
    {
        lookXtouchPrev = lookX;
        lookX = CrossPlatformInputManager.GetAxisRaw("HorizontalLook");
        lookXtouch = lookX;

        // A touch value unchanged since last frame counts as no touch. The gamepad axis is then
        // summed into lookXjoy, so its per-frame change equals the current stick value: a stick at
        // 0.5 with rotationSpeedX 0.5 adds 1 degree per frame.
        if (lookXtouchPrev - lookXtouch == 0f)
        {
            joystickInput = new Vector2(Input.GetAxisRaw("HorizontalLook"), 0f);
            lookXjoy = lookXjoy + joystickInput.x;
            controlX = (lookXjoy - lastLookXjoy) * 4 * rotationSpeedX;
            lastLookXjoy = lookXjoy;

            // lookXjoy is a running sum, so useGamepad turns on once the summed stick input is
            // positive.
            if (lookXjoy > 0f)
            {
                useGamepad = true;
            }
        }
        else
        {
            controlStarted = true;
            // Touch adds only the change since lastLookX, so holding a touch still adds no
            // rotation.
            controlX = (lookX - lastLookX) * rotationSpeedX;
            lastLookX = lookX;
        }

        controlDirectionV3 = new Vector3(0f, controlX, 0f);
        autoAimDirectionV3 = Vector3.zero;
        resultDirectionV3 += (controlDirectionV3 + autoAimDirectionV3);

        // The Slerp factor rotationSmoothCoef*deltaTime lets the look pivot trail the summed yaw
        // instead of snapping to it.
        LookControlHorizontal.rotation = Quaternion.Slerp(LookControlHorizontal.rotation, Quaternion.Euler(0f, resultDirectionV3.y, 0f), rotationSmoothCoef * Time.deltaTime);

        qWPhorizontal = Quaternion.LookRotation(LookControlHorizontal.forward, weaponPlatform.up);
        weaponPlatform.rotation = qWPhorizontal;
        weaponPlatformRotationAngle = weaponPlatform.eulerAngles.y;
    }

    /// <summary>
    /// Top-down aim takes touch look axes, or gamepad axes under the same 0.5 deadzone. It faces
    /// the weapon platform along (look_x, 0, look_z) measured from world forward, and an input
    /// length of at least 0.75 marks a manual intention to shoot.
    /// </summary>
    private void Turning()
    {
        look_x = CrossPlatformInputManager.GetAxisRaw("HorizontalLook");
        look_z = CrossPlatformInputManager.GetAxisRaw("VerticalLook");

        if (look_x == 0 && look_z == 0)
        {
            #region gamepad
            joystickInput = new Vector2(Input.GetAxisRaw("HorizontalLook"), -Input.GetAxis("VerticalLook"));

            if (joystickInput.magnitude < joystickDeadzone)
            {
                joystickInput = Vector2.zero;
            }
            else
            {
                joystickInput = joystickInput.normalized;
            }

            look_x = joystickInput.x;
            look_z = joystickInput.y;
            #endregion
        }
        else
        {
            controlStarted = true;
        }

        if (look_x != 0 || look_z != 0)
        {
            // Whenever any look input exists, a near-zero x is nudged to 0.01, so (0, -1) becomes
            // (0.01, -1) and the target is never exactly opposite Vector3.forward.
            if (Mathf.Abs(look_x) < 0.01f)
            {
                look_x = 0.01f;
            }

            // When both components are under 0.1, the platform keeps its last rotation.
            if (Mathf.Abs(look_x) >= 0.1f || Mathf.Abs(look_z) >= 0.1f)
            {
                newLookDir = new Vector3(look_x, 0, look_z);
                weaponPlatform.rotation = Quaternion.FromToRotation(Vector3.forward, newLookDir);

            }

            // Example: (0.6, 0.6) has length about 0.85 and sets the manual intention; shorter
            // input aims without firing.
            if (Mathf.Pow(Mathf.Pow(look_x, 2) + Mathf.Pow(look_z, 2), 0.5f) >= 0.75f)
            {
                shootingIntentionManual = true;
            }
            else
            {
                shootingIntentionManual = false;
            }
        }
        else
        {
            shootingIntentionManual = false;
        }

        weaponPlatformRotationAngle = weaponPlatform.eulerAngles.y;
    }

    /// <summary>
    /// Gamepad buttons act only once useGamepad is set. Fire3, Fire1 and Fire2 pick weapon slots,
    /// Jump toggles drone mode, Fire4 to Fire6 use abilities, and a positive Fire7 axis holds fire.
    /// StartFire always receives the OR of the three intention flags.
    /// </summary>
    private void Shooting()
    {
        if (useGamepad)
        {
            if (Input.GetButtonDown("Fire3"))
            {
                WeaponChange(WeaponManager.WeaponType.Primary);
            }
            if (Input.GetButtonDown("Fire1"))
            {
                WeaponChange(WeaponManager.WeaponType.Explosive);
            }
            if (Input.GetButtonDown("Fire2"))
            {
                WeaponChange(WeaponManager.WeaponType.Energy);
            }
            if (Input.GetButtonDown("Jump"))
            {
                DroneModeControl.SwitchDroneModeRemote();
            }
            if (Input.GetButtonDown("Fire4"))
            {
                WeaponSpecialFire((int)AbilitiesManager.SpecialAbility.Turrel_Healpack);
            }
            if (Input.GetButtonDown("Fire5"))
            {
                WeaponSpecialFire((int)AbilitiesManager.SpecialAbility.Reflector);
            }
            if (Input.GetButtonDown("Fire6"))
            {
                WeaponSpecialFire((int)AbilitiesManager.SpecialAbility.Time);
            }
            if (Input.GetAxisRaw("Fire7") > 0)
            {
                shootingIntentionGamepad = true;
            }
            else
            {
                shootingIntentionGamepad = false;
            }
        }
        else
        {
            shootingIntentionGamepad = false;
        }

        StartFire(shootingIntentionManual || shootingIntentionAuto || shootingIntentionGamepad);
    }

    /// <summary>
    /// Contact or a running action forces fire off. The weapon manager is called only when the
    /// result differs from shooting, so frames that repeat the same intent do nothing.
    /// </summary>
    private void StartFire(bool fire)
    {
        if (collisionChecker.IsInContact || actionRunning)
        {
            fire = false;
        }

        if (shooting.Equals(fire))
        {
            return;
        }

        shooting = fire;

        weaponManager.StartFire(fire);
    }

    /// <summary>
    /// Weapons are hidden for the action and shown again by StopAction; without an animation
    /// controller both calls do nothing.
    /// </summary>
    public void StartAction(int _actionType, int _actionId)
    {
        if (humanoidAnimationControl != null)
        {
            humanoidAnimationControl.StartAction(_actionType, _actionId);
            weaponManager.ShowWeapons(false);
        }
    }
    public void StopAction()
    {
        if (humanoidAnimationControl != null)
        {
            humanoidAnimationControl.StopAction();
            weaponManager.ShowWeapons(true);
        }
    }

    /// <summary>
    /// Remote copies ignore the bonus. Setting bonusField inactive and then active again re-runs
    /// OnEnable on its components.
    /// </summary>
    public void RecieveAmmoPack()
    {
        if (!localControl)
        {
            return;
        }

        weaponManager.RecieveAmmoPack();

        if (bonusField != null)
        {
            bonusField.gameObject.SetActive(false);
            bonusField.gameObject.SetActive(true);
        }
    }

    public void Repair()
    {
        if (!localControl)
        {
            return;
        }
        characterStats.Repair();
    }

    public void WeaponChange(int weaponNum)
    {
        weaponManager.WeaponChange(weaponNum);
    }

    /// <summary>
    /// Unlike the number overload, the slot overload also reads the resulting ActiveWeaponNum back
    /// into activeVeaponNum.
    /// </summary>
    public void WeaponChange(WeaponManager.WeaponType weaponSlot)
    {
        weaponManager.WeaponChange(weaponSlot);
        activeVeaponNum = weaponManager.ActiveWeaponNum;
    }

    /// <summary>
    /// The Time ability is refused for a locally controlled player in contact. Other abilities, and
    /// calls on remote copies, go straight to UseAbility with -1 as the second argument.
    /// </summary>
    public void WeaponSpecialFire(int _weaponSpecialType)
    {
        if(_weaponSpecialType == (int)AbilitiesManager.SpecialAbility.Time)
        {
            if(collisionChecker.IsInContact && localControl)
            {
                return;
            }
        }

        abilitiesManager.UseAbility(_weaponSpecialType, -1);
    }

    /// <summary>
    /// Maps sensitivity linearly: 0 gives 0.25 and 1 gives 1.
    /// </summary>
    private void SetLookSensSetting(float _sense)
    {
        rotationSpeedX = 0.25f + _sense * 0.75f;
    }

    /// <summary>
    /// Waits two frames before reading the NetworkAgent and its LocalControl. Local players then
    /// get event subscriptions, perks and local abilities, remote copies have their NavMeshAgent
    /// disabled, and both initialize their weapons.
    /// </summary>
    IEnumerator FindNetworkAgent()
    {
        yield return null;
        yield return null;

        networkAgent = myTransform.GetComponent<NetworkAgent>();
        if (networkAgent != null)
        {
            localControl = networkAgent.LocalControl;
        }
        else
        {
            localControl = false;
        }

        if (localControl)
        {
            SubscribeEvents();

            PerksManager perksManager = GetComponent<PerksManager>();
            perksManager.Initialize();

            abilitiesManager.InitializeLocal();
        }
        else
        {
            nma.enabled = false;
        }

        weaponManager.InitializePlayerWeaponManager(true, false);
    }

    /// <summary>
    /// On entering third person, the look pivot and resultDirectionV3 are aligned to the current
    /// weapon yaw, and lastLookX to the current touch value, so the first TurningThirdPerson frame
    /// adds no jump.
    /// </summary>
    private void SetThirdPersonMode(bool _activate)
    {
        thirdPersonMode = _activate;
        if (thirdPersonMode)
        {
            LookControlHorizontal.rotation = Quaternion.Euler(0f, weaponPlatform.rotation.eulerAngles.y, 0f);
            lastLookX = CrossPlatformInputManager.GetAxisRaw("HorizontalLook");
            resultDirectionV3 = new Vector3(0f, LookControlHorizontal.rotation.eulerAngles.y, 0f);
        }
    }

    public void WeaponFireAuto(bool fire)
    {
        shootingIntentionManual = fire;
    }

    void OnEnable()
    {
        StartCoroutine(FindNetworkAgent());
        thirdPersonMode = SettingsManager.enableThirdPersonMode;
        SetThirdPersonMode(thirdPersonMode);
    }

    /// <summary>
    /// Removing the handlers here means each enable cycle subscribes them once, through
    /// FindNetworkAgent, for local players.
    /// </summary>
    void OnDisable()
    {
        StopAllCoroutines();

        GameManager.OnRecieveBonus -= RecieveAmmoPack;
        GameManager.OnRepair -= Repair;

        ButtonsListener.OnPlayerWeaponFireAuto -= WeaponFireAuto;

        SettingsManager.OnThirdPersonModeChange -= SetThirdPersonMode;
        SettingsManager.OnLookSensSettingsChange -= SetLookSensSetting;
    }

    private void SubscribeEvents()
    {
        GameManager.OnRecieveBonus += RecieveAmmoPack;
        GameManager.OnRepair += Repair;

        ButtonsListener.OnPlayerWeaponFireAuto += WeaponFireAuto;

        SettingsManager.OnThirdPersonModeChange += SetThirdPersonMode;
        SettingsManager.OnLookSensSettingsChange += SetLookSensSetting;
    }

    /// <summary>
    /// Speed is taken once from the NavMeshAgent as both the maximum and the current speed, and the
    /// speed limit in gameData is derived from it. weaponPlatform, LookControlHorizontal and
    /// collisionChecker are used elsewhere without null checks, so ComponentFinder must supply
    /// them.
    /// </summary>
    private void FindComponents()
    {
        myTransform = GetComponent<Transform>();

        abilitiesManager = GetComponent<AbilitiesManager>();

        nma = GetComponent<NavMeshAgent>();
        maxPlayerSpeed = nma.speed;
        playerSpeed = maxPlayerSpeed;
        speedForCheck = playerSpeed * 1.1f;      
        gameData = Mathf.Pow(speedForCheck, 2).ToString();

        ComponentFinder playerFinder = GetComponent<ComponentFinder>();
        humanoidAnimationControl = playerFinder.HumanAnimControl();
        bonusField = playerFinder.BonusField();
        weaponPlatform = playerFinder.WeaponPlatform();
        battlePlatform = playerFinder.BattlePlatform();
        radar = playerFinder.Radar();
        LookControlHorizontal = playerFinder.LookControlHorizontal;
        collisionChecker = playerFinder.CollisionChecker().GetComponent<CollisionChecker>();

        weaponManager = GetComponent<WeaponManager>();

        actionMovingSpeedCoeff = 1f;
        shooting = false;

        if (radar != null)
        {
            radar.gameObject.SetActive(true);
        }

        characterStats = myTransform.GetComponent<CharacterStats>();
    }
}
