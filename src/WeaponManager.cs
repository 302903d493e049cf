/*
 * Awake sorts the weapons into slots by type, fills their ammo, builds the pools and selects the
 * first primary weapon. InitializePlayerWeaponManager must follow once ownership is known: it
 * decides whether this copy is locally controlled and whether it is the local player, and both
 * flags gate ammo use, networking and the HUD. Update is the only place a locally timed shot
 * starts. Shoot builds the projectile, and ShootRPC sends remote shots through the same method.
 * Select keeps the slot table, the visible model, NetworkAgent's weapon number and the buttons in
 * step.
 */
using UnityEngine;

// A vehicle's weapons, one active at a time. While firing, the active weapon spawns its bullet from
// the pool at its muzzle every fireRate seconds (a beam is a child of the muzzle, restarted per
// shot) with the owner's ids. Weapons whose shots the network repeats from NetworkAgent.Shooting
// (shootByNetwork) also fire on the other clients; the others send each shot by ShootRPC. The local
// player's weapons have limited ammo and drive the HUD's WeaponButtonHelper buttons. A weapon given a
// shell prefab ejects a pooled shell at its eject point with every shot.
public class WeaponManager : MonoBehaviour
{
    /// <summary>
    /// Values index the slot array, which has one entry per type.
    /// </summary>
    public enum WeaponType { Primary, Explosive, Energy }

    [System.Serializable]
    public class Weapon
    {
        public int weaponId;
        public WeaponType weaponType;
        public GameObject weaponObject;
        public GameObject bulletPrefab;
        public Transform muzzle;
        public GameObject shellPrefab;
        public Transform shellEjectPoint;
        public bool beam;
        public bool shootByNetwork;
        public float fireRate = 0.2f;
        public int maxAmmo;
        public float damage = -999f;
        public int poolSize = 5;

        /// <summary>
        /// Runtime state, set in Awake and never saved with the prefab.
        /// </summary>
        [System.NonSerialized] public int ammo;
        [System.NonSerialized] public float nextShotTime;
        [System.NonSerialized] public GameObject beamInstance;
        [System.NonSerialized] public Bullet bullet;
    }

    public Weapon[] weapons = new Weapon[0];
    public int primaryWeaponNum;
    public int energyWeaponNum;

    /// <summary>
    /// Index into weapons, or -1 while nothing is selected, which stays so for an empty array.
    /// </summary>
    private int active = -1;
    /// <summary>
    /// Last chosen weapon index for each WeaponType, or -1 when the vehicle has none of that type.
    /// </summary>
    private int[] slot = { -1, -1, -1 };
    private bool fire;
    private bool weaponsShown = true;
    private bool localControl = true;
    private bool isLocalPlayer;
    private NetworkAgent networkAgent;
    private WeaponButtonHelper[] buttons = new WeaponButtonHelper[0];

    public int ActiveWeaponNum
    {
        // Gives the weaponId rather than the array index, and 0 when there is no weapon.
        get { return active >= 0 ? weapons[active].weaponId : 0; }
    }

    // Bullet speed of the active weapon (0 for hitscan and beams); the AI leads its shots by it.
    public float ShellSpeed
    {
        get { return active >= 0 && weapons[active].bullet != null ? weapons[active].bullet.bulletSpeed : 0f; }
    }

    public bool CanShootByNetwork
    {
        get { return active >= 0 && weapons[active].shootByNetwork; }
    }

    void Awake()
    {
        networkAgent = GetComponent<NetworkAgent>();
        if (networkAgent != null)
        {
            networkAgent.HaveMultipleWeapons = weapons.Length > 1;
        }
        // Runs backwards so that, when several weapons share a type, the lowest index ends up in
        // the slot. Example: primaries at 0 and 2 leave slot[Primary] = 0.
        for (int i = weapons.Length - 1; i >= 0; i--)
        {
            Weapon w = weapons[i];
            w.ammo = w.maxAmmo;
            slot[(int)w.weaponType] = i;
            if (w.weaponObject != null)
            {
                w.weaponObject.SetActive(false);
            }
            if (w.bulletPrefab != null)
            {
                w.bullet = w.bulletPrefab.GetComponent<Bullet>();
                // Beams get no pool because Shoot makes one instance per weapon and reuses it.
                if (!w.beam)
                {
                    w.bulletPrefab.CreatePool(w.poolSize);
                }
            }
            if (w.shellPrefab != null)
            {
                w.shellPrefab.CreatePool(w.poolSize);
            }
        }
        if (weapons.Length == 0)
        {
            return;
        }
        // Index 0 is used when no weapon is Primary.
        int first = slot[(int)WeaponType.Primary] >= 0 ? slot[(int)WeaponType.Primary] : 0;
        primaryWeaponNum = weapons[first].weaponId;
        // Without an energy weapon, the energy number repeats the primary's.
        energyWeaponNum = slot[(int)WeaponType.Energy] >= 0 ? weapons[slot[(int)WeaponType.Energy]].weaponId : primaryWeaponNum;
        Select(first);
    }

    public void InitializePlayerWeaponManager(bool isPlayer, bool isBot)
    {
        CheckLocalControl();
        // Bots and remotely controlled copies never count as the local player, so only the local
        // human's weapons spend ammo or touch the HUD.
        isLocalPlayer = isPlayer && !isBot && localControl;
        buttons = new WeaponButtonHelper[0];
        if (isLocalPlayer)
        {
            GameManager gameManager = ObjectFinder.GetGameManager();
            if (gameManager != null)
            {
                // includeInactive also finds buttons under hidden HUD parts.
                buttons = gameManager.GetComponentsInChildren<WeaponButtonHelper>(true);
            }
            foreach (WeaponButtonHelper button in buttons)
            {
                button.Initialise();
            }
            UpdateButtons();
        }
        if (localControl && networkAgent != null && active >= 0)
        {
            networkAgent.ActiveVeaponNum = weapons[active].weaponId;
        }
    }

    public void CheckLocalControl()
    {
        localControl = networkAgent == null || networkAgent.LocalControl;
    }

    public void StartFire(bool startFire)
    {
        fire = startFire;
        // Only a warning: fire stays set, so Update keeps retrying and repeats the error every
        // half second.
        if (fire && active >= 0 && Empty(weapons[active]))
        {
            ShowError(weapons[active].weaponType);
        }
    }

    public void WeaponChange(int weaponNum)
    {
        // Matches by weaponId, not by index; an unknown id changes nothing.
        for (int i = 0; i < weapons.Length; i++)
        {
            if (weapons[i].weaponId == weaponNum)
            {
                Select(i);
                return;
            }
        }
    }

    public void WeaponChange(WeaponType weaponType)
    {
        // A type the vehicle lacks only shows that button's error.
        if (slot[(int)weaponType] < 0)
        {
            ShowError(weaponType);
            return;
        }
        Select(slot[(int)weaponType]);
    }

    public void ShowWeapons(bool show)
    {
        weaponsShown = show;
        if (active >= 0 && weapons[active].weaponObject != null)
        {
            weapons[active].weaponObject.SetActive(show);
        }
    }

    public void RecieveAmmoPack()
    {
        foreach (Weapon w in weapons)
        {
            w.ammo = w.maxAmmo;
        }
        UpdateButtons();
    }

    // A shot of another client's vehicle, sent by its NetworkAgent.
    public void ShootRPC(int weaponIndex, Quaternion dir, Vector3 pos)
    {
        // Indices outside the array are dropped.
        if (weaponIndex >= 0 && weaponIndex < weapons.Length)
        {
            Shoot(weaponIndex, dir, pos);
        }
    }

    void Update()
    {
        if (!fire || active < 0)
        {
            return;
        }
        Weapon w = weapons[active];
        // On a remote copy only shootByNetwork weapons fire here; its other shots come in through
        // ShootRPC.
        if ((!localControl && !w.shootByNetwork) || Time.time < w.nextShotTime)
        {
            return;
        }
        if (Empty(w))
        {
            // An empty weapon waits half a second instead of its fire rate, which also paces the
            // error display.
            w.nextShotTime = Time.time + 0.5f;
            ShowError(w.weaponType);
            return;
        }
        // The next shot is timed from now, so a long frame delays shots but never doubles them:
        // with fireRate 0.2 and 0.3 s frames, one shot fires per frame.
        w.nextShotTime = Time.time + w.fireRate;
        Transform muzzle = w.muzzle != null ? w.muzzle : transform;
        Shoot(active, muzzle.rotation, muzzle.position);
        // Everything below is for the controlling client only: sending, ammo and the HUD.
        if (!localControl)
        {
            return;
        }
        if (!w.shootByNetwork && networkAgent != null)
        {
            // Sends the array index, which ShootRPC range-checks on the receiving side.
            networkAgent.SendShootRPC(active, muzzle.rotation, muzzle.position);
        }
        WeaponButtonHelper button = Button(w.weaponType);
        // A weapon with maxAmmo 0 never spends ammo.
        if (isLocalPlayer && w.maxAmmo > 0)
        {
            w.ammo--;
            if (button != null)
            {
                button.SetText(w.ammo);
            }
        }
        // Only weapons with half a second or more between shots show a cooldown.
        if (button != null && w.fireRate >= 0.5f)
        {
            button.VisualiseCooldown(w.fireRate);
        }
    }

    private void Shoot(int index, Quaternion rotation, Vector3 position)
    {
        Weapon w = weapons[index];
        if (w.bulletPrefab == null)
        {
            return;
        }
        GameObject shot;
        if (w.beam)
        {
            // One instance is made as a child of the muzzle and kept. Switching it off and on
            // again reruns its enable logic on every shot.
            if (w.beamInstance == null)
            {
                w.beamInstance = Instantiate(w.bulletPrefab, w.muzzle != null ? w.muzzle : transform);
            }
            shot = w.beamInstance;
            shot.SetActive(false);
        }
        else
        {
            // Taken from the pool that Awake created for this prefab.
            shot = w.bulletPrefab.Spawn(position, rotation);
        }
        Bullet bullet = shot.GetComponent<Bullet>();
        if (bullet != null)
        {
            // Without a NetworkAgent, 777 is passed as both the player id and the team id.
            bullet.SetBullet(networkAgent != null ? networkAgent.PlayerIdAi : 777, networkAgent != null ? networkAgent.TeamIdAi : 777, w.damage);
        }
        // Activated only after SetBullet has given it its owner and damage.
        shot.SetActive(true);
        if (w.shellPrefab != null)
        {
            // A weapon with a shell prefab also needs shellEjectPoint, which is dereferenced here
            // without a check.
            w.shellPrefab.Spawn(w.shellEjectPoint.position, w.shellEjectPoint.rotation);
        }
    }

    private void Select(int index)
    {
        // Reselecting the active weapon skips the swap but still syncs the network number and the
        // buttons.
        if (index != active)
        {
            if (active >= 0)
            {
                Weapon old = weapons[active];
                if (old.weaponObject != null)
                {
                    old.weaponObject.SetActive(false);
                }
                if (old.beamInstance != null)
                {
                    old.beamInstance.SetActive(false);
                }
            }
            active = index;
            // The chosen weapon becomes its type's slot, so WeaponChange by type returns to the
            // weapon picked last.
            slot[(int)weapons[index].weaponType] = index;
            if (weapons[index].weaponObject != null)
            {
                // Follows ShowWeapons, so a hidden set stays hidden after a change.
                weapons[index].weaponObject.SetActive(weaponsShown);
            }
        }
        if (localControl && networkAgent != null)
        {
            networkAgent.ActiveVeaponNum = weapons[index].weaponId;
        }
        UpdateButtons();
    }

    private bool Empty(Weapon w)
    {
        // Only the local player can run empty; bots and remote copies always count as loaded.
        return isLocalPlayer && w.maxAmmo > 0 && w.ammo <= 0;
    }

    private WeaponButtonHelper Button(WeaponType weaponType)
    {
        foreach (WeaponButtonHelper button in buttons)
        {
            if (button.weaponType == weaponType)
            {
                return button;
            }
        }
        return null;
    }

    private void ShowError(WeaponType weaponType)
    {
        WeaponButtonHelper button = Button(weaponType);
        if (button != null)
        {
            button.VisualiseError();
        }
    }

    // Unlimited ammo passes 999, which leaves the button's own text.
    private void UpdateButtons()
    {
        foreach (WeaponButtonHelper button in buttons)
        {
            // Buttons for types the vehicle lacks are hidden.
            int i = slot[(int)button.weaponType];
            button.gameObject.SetActive(i >= 0);
            if (i >= 0)
            {
                button.SetText(weapons[i].maxAmmo > 0 ? weapons[i].ammo : 999);
                button.ActivateButton(i == active);
            }
        }
    }
}
