/*
 * Replicates a networked character's state over Photon. Awake caches the sibling components and
 * decides whether this instance controls itself, which is true offline, outside a room, in demo
 * mode, or when it owns its view. Start then runs a delayed setup that assigns player and team ids
 * unless a buffered RPC has already done so. The controlling instance pushes identity, material,
 * shots, abilities and death to other clients through RPCs, while OnPhotonSerializeView streams
 * per-tick state in a conditional order that both sides must read the same way. Death runs through
 * Destroy, CharacterDeath and UpdateScores, which award score and show kill messages before the
 * object is removed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// Control network replication of the player.
public class NetworkAgent : Photon.PunBehaviour, IPunObservable
{
	private GameObject prefab;
	private CharacterStats characterStats;
	private PlayerController playerController;
	private WeaponManager weaponManager;
	private AbilitiesManager abilitiesManager;
	private MaterialManager materialManager;
	private ComponentFinder componentFinder;
	private MovingMetricsHelper movingMetricsHelper;
	private ForceFieldNetworked forceFieldNetworked;
	private ForceFieldSimple forceFieldSimple;
	private Ai ai;

    /// <summary>
    /// Holds the game object of the player this client owns; Awake sets it and OnDisable clears it.
    /// </summary>
    public static GameObject LocalPlayerInstance;
    /// <summary>
    /// True when this instance decides its own state and sends it out; the other copies only
    /// receive.
    /// </summary>
    [Space(20)] [SerializeField] private bool localControl = false;
	/// <summary>
	/// True offline, outside a room or in demo mode, in which case RPCs are replaced by direct
	/// local calls.
	/// </summary>
	[SerializeField] private bool localGame = false;
	[SerializeField] private bool isPlayer = false;
	/// <summary>
	/// These flags choose which optional values OnPhotonSerializeView writes and reads, so the
	/// sender and receiver must end up with the same values or every later value in the stream is
	/// read at the wrong position.
	/// </summary>
	[SerializeField] [Space(20)] private bool haveBattlePlatform = false;
	[SerializeField] private bool haveForceField = false;
	[SerializeField] private bool calculateWpRotAngle = false;
	[SerializeField] private bool calculateWpRotSpeed = false;
	[SerializeField] private bool haveMultipleWeapons = false;
	[SerializeField] private bool rotateWpOnlyHorizontal = false;
	/// <summary>
	/// While set, PlayerIdAi and TeamIdAi return their own override values instead of playerId and
	/// teamId.
	/// </summary>
	[Space(20)] private bool hacked = false;
	private bool droneSetProtector = false;

	private bool characterIsDead = false;

	private int materialId;

	public int MaterialId
	{
		get
		{
			return materialId;
		}
	}

	private float currentHealth;
	private float maxHealth;
	private Quaternion weaponPlatformRotation = Quaternion.identity;
	private float battlePlatformRotationAngle;
	private float weaponPlatformRotationAngle;
	private float wpRotAngle;
	private float wpRotSpeed;
	private float forceFieldScale = 1;
	private bool shooting;
    private bool healthStatsChanged;
	[SerializeField] private int activeVeaponNum;
	/// <summary>
	/// 10000 means no id has been assigned yet; AutoSetCharacter replaces it with 777, the id
	/// UpdateScores treats as an enemy.
	/// </summary>
	[SerializeField] private int playerId = 10000;
	[SerializeField] private int teamId = 10000;
	/// <summary>
	/// Returned only through the Ai properties, and only while hacked is set.
	/// </summary>
	private int teamIdAi = 1000;
	private int playerIdAi = 1000;
	/// <summary>
	/// The health value seen on the previous received tick, used to detect a change and refresh the
	/// stats.
	/// </summary>
	private float currentHealthLastTick;
	private float maxHealthLastTick;
	/// <summary>
	/// These start at -1 so that the first write sees a difference from any non-negative health and
	/// sends the health block.
	/// </summary>
	private float currentHealthPrev = -1;
	private float maxHealthPrev = -1;
	private float forceFieldScalePrev = -1;
	/// <summary>
	/// Makes sure the bonus pack is spawned at most once, even if Destroy is called again.
	/// </summary>
	private bool bonusSpawned = false;
	/// <summary>
	/// Set by SetCharacterRPC so that AutoSetCharacter skips its default assignment once ids have
	/// arrived.
	/// </summary>
	private bool isSetedUp = false;
	/// <summary>
	/// The delegate is kept so that OnDestroy can remove the same instance from sceneLoaded.
	/// </summary>
	private UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoadedHandler;

	public float CurrentHealth
	{
		get
		{
			return currentHealth;
		}
		set
		{
			currentHealth = value;
		}
	}

	public float MaxHealth
	{
		get
		{
			return maxHealth;
		}
		set
		{
			maxHealth = value;
		}
	}

	public Quaternion WeaponPlatformRotation
	{
		get
		{
			return weaponPlatformRotation;
		}
		set
		{
			weaponPlatformRotation = value;
		}
	}

	public float WeaponPlatformRotationAngle
	{
		get
		{
			return weaponPlatformRotationAngle;
		}
		set
		{
			weaponPlatformRotationAngle = value;
		}
	}

	public float BattlePlatformRotationAngle
	{
		get
		{
			return battlePlatformRotationAngle;
		}
		set
		{
			battlePlatformRotationAngle = value;
		}
	}

	public float WpRotAngle
	{
		get
		{
			return wpRotAngle;
		}
		set
		{
			wpRotAngle = value;
		}
	}

	public float WpRotSpeed
	{
		get
		{
			return wpRotSpeed;
		}
		set
		{
			wpRotSpeed = value;
		}
	}

	public int ActiveVeaponNum
	{
		get
		{
			return activeVeaponNum;
		}
		set
		{
			activeVeaponNum = value;
		}
	}

	public float ForceFieldScale
	{
		get
		{
			return forceFieldScale;
		}
		set
		{
			forceFieldScale = value;
		}
	}

	public bool LocalControl
	{
		get
		{
			return localControl;
		}
	}

	public bool LocalGame
	{
		get
		{
			return localGame;
		}
	}

    public bool IsPlayer
    {
        get
        {
            return isPlayer;
        }
    }

    public bool Hacked
    {
        set
        {
            hacked = value;
        }
    }

    public int PlayerId
	{
		get
		{
			return playerId;
		}
		set
		{
			playerId = value;
		}
	}

	/// <summary>
	/// The getter returns the override only while hacked is set, but the setter always writes the
	/// override and never playerId.
	/// </summary>
	public int PlayerIdAi
	{
		get
		{
			if (hacked)
			{
				return playerIdAi;
			}
			else
			{
				return playerId;
			}
		}
		set
		{
			playerIdAi = value;
		}
	}

	public int TeamId
	{
		get
		{
			return teamId;
		}
		set
		{
			teamId = value;
		}
	}

	public int TeamIdAi
	{
		get
		{
			if(hacked)
			{
				return teamIdAi;
			}
			else
			{
				return teamId;
			}
		}
		set
		{
			teamIdAi = value;
		}
	}

	public bool Shooting
	{
		get
		{
			return shooting;
		}
		set
		{
			if (shooting != value)
			{
				shooting = value;
			}
		}
	}

	public ForceFieldNetworked ForceFieldNetworked
	{
		get
		{
			return forceFieldNetworked;
		}
		set
		{
			forceFieldNetworked = value;
		}
	}

	public ForceFieldSimple ForceFieldSimple
	{
		get
		{
			return forceFieldSimple;
		}
		set
		{
			forceFieldSimple = value;
		}
	}

	public bool HaveMultipleWeapons
	{
		set
		{
			haveMultipleWeapons = value;
		}
	}


	/// <summary>
	/// CharacterStats and ComponentFinder are read without null checks, so both must be on the same
	/// object; the other components are optional.
	/// </summary>
	public void Awake ()
	{
		characterStats = GetComponent<CharacterStats> ();
		playerController = GetComponent<PlayerController> ();
		materialManager = GetComponent<MaterialManager> ();
		weaponManager = GetComponent<WeaponManager> ();
		movingMetricsHelper = GetComponent<MovingMetricsHelper> ();
		componentFinder = GetComponent<ComponentFinder> ();
		ai = GetComponent<Ai> ();

		bonusSpawned = false;
		// Starting the last-tick value equal to the current health means the first received tick
		// calls UpdateHealth only if the owner's health differs.
		currentHealth = characterStats.maxHealth;
		currentHealthLastTick = currentHealth;

		if (componentFinder.forceField != null)
		{
			haveForceField = true;
		}

		if (componentFinder.battlePlatform != null)
		{
			haveBattlePlatform = true;
		}

		if (movingMetricsHelper != null && movingMetricsHelper.calculateWpRotAngle)
		{
			calculateWpRotAngle = true;
		}

		if (movingMetricsHelper != null && movingMetricsHelper.calculateWpRotSpeed)
		{
			calculateWpRotSpeed = true;
		}

		if (PhotonNetwork.offlineMode || !PhotonNetwork.inRoom)
		{
			localGame = true;
		}
		else
		{
			localGame = false;
		}

		// In a local game every instance controls itself; otherwise only the owner of the photon
		// view does.
		if (LocalGame)
		{
			localControl = true;
		}
		else
		{
			localControl = photonView.isMine;
		}

		// Demo mode overrides both flags, even inside a room.
		if (ObjectFinder.GetDemoMode())
		{
			localGame = true;
			localControl = true;
		}

		if (playerController != null && playerController.isActiveAndEnabled)
		{
			isPlayer = true;
		}

		// Characters with a PlayerController always sync only a horizontal angle, AI characters
		// follow their own setting, and any other object keeps the serialized value.
		if (playerController != null)
		{
			rotateWpOnlyHorizontal = true;
		}
		else if (ai != null)
		{
			rotateWpOnlyHorizontal = ai.rotateOnlyHorizontal;
		}

		if (photonView.isMine)
		{
			if (IsPlayer)
			{
				LocalPlayerInstance = gameObject;
			}
		}
	}

	private void Start()
    {
		// The lambda is stored in sceneLoadedHandler as it is added, which lets OnDestroy
		// unsubscribe it.
		StartCoroutine (AutoSetCharacter ());
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += sceneLoadedHandler =
        (Scene scene, UnityEngine.SceneManagement.LoadSceneMode loadingMode) =>
		{
            CalledOnLevelWasLoaded(scene.buildIndex);
        };
    }

	public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
	{
		base.OnPhotonPlayerConnected(newPlayer);
		if (localControl)
		{
			// Resetting the previous value forces the next write to send the health block, so the
			// player who just joined receives current health and shield values.
			forceFieldScalePrev = -1;
		}
	}

	/// <summary>
	/// This handles only views owned by the scene. Control moves to the new master client, which
	/// re-sends the ids and material as buffered RPCs for clients that join later and then tells
	/// each component to recheck its own control.
	/// </summary>
	public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
	{
		base.OnMasterClientSwitched(newMasterClient);

        if (!photonView.isSceneView)
		{
			return;
		}

		// If control already matches the master status, nothing has changed and the rest is
		// skipped.
		if (localControl == PhotonNetwork.isMasterClient)
		{
			return;
		}

		localControl = PhotonNetwork.isMasterClient;

		if (PhotonNetwork.offlineMode || !PhotonNetwork.inRoom)
		{
			localGame = true;
		}
		else
		{
			localGame = false;
		}

		if (localControl)
		{
			photonView.RPC("SetCharacterRPC", PhotonTargets.OthersBuffered, PlayerId, TeamId);
			photonView.RPC("SetCharacterMaterial", PhotonTargets.OthersBuffered, materialId);
		}
		if (ai != null)
		{
			ai.CheckLocalControl();
		}

		if (characterStats != null)
		{
			characterStats.CheckLocalControl();
		}

		if (forceFieldNetworked != null)
		{
			forceFieldNetworked.CheckLocalControl();
		}

		if (forceFieldSimple != null)
		{
			forceFieldSimple.CheckLocalControl();
		}

		if (weaponManager != null)
		{
			weaponManager.CheckLocalControl();
		}

		if (movingMetricsHelper != null)
		{
			movingMetricsHelper.CheckLocalControl();
		}

	}

	public void ReinitializeForceField()
	{
		if (forceFieldNetworked != null)
		{
			forceFieldNetworked.CheckLocalControl();
		}
		if (forceFieldSimple != null)
		{
			forceFieldSimple.CheckLocalControl();
		}

	}

	private void CalledOnLevelWasLoaded(int level)
	{
	}

	public string PlayerName()
	{
		return photonView.owner.NickName;
	}

	/// <summary>
	/// Waits half a second so that a buffered SetCharacterRPC can arrive first, then recomputes the
	/// flags because the room state may have changed since Awake. For example, if playerId is still
	/// 10000, SetCharacter(777, 777) marks the character as an enemy; SetCharacter ignores the call
	/// when this instance lacks control.
	/// </summary>
	protected IEnumerator AutoSetCharacter()
	{
		yield return new WaitForSeconds(0.5f);

		if (isSetedUp)
		{
			yield break;
		}
		localGame = PhotonNetwork.offlineMode || !PhotonNetwork.inRoom || ObjectFinder.GetDemoMode();
		if (LocalGame)
		{
			localControl = true;
		}
		else
		{
			localControl = photonView.isMine;
		}
		if (playerController != null && playerController.isActiveAndEnabled)
		{
			isPlayer = true;
		}
		if  (playerId == 10000)
		{
			SetCharacter(777, 777);
		}
		else
		{
			SetCharacter(playerId, TeamId);
		}
	}

	/// <summary>
	/// Zero means use the active material set id, but only when a MaterialManager exists; otherwise
	/// the previous materialId is applied again. In a network game the buffered RPC goes to all
	/// clients, including this one, so the material is applied there too.
	/// </summary>
	public void SetMaterial(int newMaterialId = 0)
	{
		if (newMaterialId == 0)
		{
			if (materialManager != null)
			{
				materialId = MaterialCollectionManager.GetActiveMaterialSetId();
			}
		}
		else
		{
			materialId = newMaterialId;
		}
		if (localGame)
		{
			SetCharacterMaterial(materialId);
		}
		else if (localControl)
		{
			photonView.RPC("SetCharacterMaterial", PhotonTargets.AllBuffered, materialId);
		}
	}

	/// <summary>
	/// Only the controlling instance may assign ids. The buffered RPC also runs on this client,
	/// where it sets isSetedUp.
	/// </summary>
	public void SetCharacter(int newPlayerId, int newTeamId)
	{
		if (!localControl)
		{
			return;
		}

		PlayerId = newPlayerId;
		TeamId = newTeamId;
		if (localGame)
		{
			SetCharacterRPC(PlayerId, TeamId);
		}
		else if (localControl)
		{
			photonView.RPC("SetCharacterRPC", PhotonTargets.AllBuffered, PlayerId, TeamId);
		}
	}

	/// <summary>
	/// The RPC goes only to the others, since this client has already fired locally; nothing is
	/// sent in a local game.
	/// </summary>
	public void SendShootRPC(int weaponIndex, Quaternion dir, Vector3 pos)
	{
		if(!localControl || localGame)
		{
			return;
		}
		photonView.RPC("ShootRPC", PhotonTargets.Others, weaponIndex, dir, pos);
	}

	public void SendAbilityRPC(int _abilityType, int _abilityId)
	{
		if (!localControl || localGame) return;

        photonView.RPC("AbilityRPC", PhotonTargets.Others, _abilityType, _abilityId);
	}

	[PunRPC]
	public void SetCharacterRPC(int newPlayerId, int newTeamId)
	{
		PlayerId = newPlayerId;
		TeamId = newTeamId;
		characterStats.SetSearhableCharacter();
		isSetedUp = true;
	}

	[PunRPC]
	public void SetCharacterMaterial(int matId)
	{
		if (materialManager != null)
		{
			materialManager.SetDefaultMaterial(matId);
			materialId = matId;
		}
	}

	[PunRPC]
	public void SetCharacterName(string name)
	{
	}

	[PunRPC]
	public void TurnOnForceField()
	{
		if(characterStats != null)
		{
			characterStats.TurnOnForceField();
		}
	}

	[PunRPC]
	public void ShootRPC(int weaponIndex, Quaternion dir, Vector3 pos)
	{
		if(weaponManager != null)
		{
			weaponManager.ShootRPC(weaponIndex, dir, pos);
		}
	}

	/// <summary>
	/// AbilitiesManager is not cached in Awake, so it is looked up on the first ability call.
	/// </summary>
	[PunRPC]
	public void AbilityRPC(int _abilityType, int _abilityId)
	{
		if (abilitiesManager == null)
		{
			abilitiesManager = GetComponent<AbilitiesManager>();
		}

		if(abilitiesManager != null)
		{
			abilitiesManager.UseAbility(_abilityType, _abilityId);
		}
	}

	/// <summary>
	/// The spawned object takes this agent's player and team ids and the active material. Its own
	/// SetCharacter and SetMaterial still check its localControl, which it set in its own Awake.
	/// </summary>
	public void ClientSpawn(string prefabName, bool setProtector,Vector3 pos, Quaternion rot)
	{
		if(!localControl)
		{
			return;
		}
		GameObject spawnedObject = PhotonNetwork.Instantiate(prefabName, pos, rot, 0);
		NetworkAgent agent = spawnedObject.GetComponent<NetworkAgent>();
		if(agent != null)
		{
			agent.SetCharacter(playerId, teamId);
			agent.SetMaterial();
		}
		Ai ai = spawnedObject.GetComponent<Ai>();
		if (ai != null)
		{
			ai.Protector = setProtector;
		}
	}

	/// <summary>
	/// Only the owner, or any instance in a local game, spawns the bonus and starts the death; in a
	/// network game the death RPC also reaches the owner itself.
	/// </summary>
	public void Destroy(int hitmanId)
	{
		if (localGame)
		{
			SpawnBonus();
			CharacterDeath(hitmanId);
		}
		else if (photonView.isMine)
		{
			
			SpawnBonus();
			photonView.RPC("CharacterDeath", PhotonTargets.All, hitmanId);
		}
	}

	/// <summary>
	/// Runs on every client. characterIsDead makes sure scores are counted once even if the RPC
	/// arrives twice, and only the owner removes the network object.
	/// </summary>
	[PunRPC]
	public void CharacterDeath(int hitmanId)
	{
		if (characterStats != null)
		{
			characterStats.CharacterDeath();
		}
		if(!characterIsDead)
		{
			UpdateScores(hitmanId);
			characterIsDead = true;
		}
		if (localGame)
		{
			Destroy(gameObject);
		}
		else if (photonView.isMine)
		{
			PhotonNetwork.Destroy(gameObject);
		}
	}

	/// <summary>
	/// Change killer score
	/// </summary>
	/// <param name="killerId">Killer player id</param>
	private void UpdateScores(int killerId)
	{
		// The rewards are read before the game-over check; once the game is over, nothing is
		// awarded.
		int score = characterStats.GetRewardScore();
		int exp = characterStats.GetRewardExp();
		GameManager gm = ObjectFinder.GetGameManager();
		if (gm != null && gm.GameIsOver)
		{
			return;
		}

		// The local player gains experience for any kill they make, whatever kind of character the
		// victim is.
		if(killerId == PlayerSpawner.PlayerId)
		{
			CrystalsManager.ChangeExperienceCount(exp);
		}

		// player or enemy
		if (IsPlayer)
		{
			//local player
			if (killerId == PlayerSpawner.PlayerId)
			{
				ScoreManager.ChangeScore(score);
				PlayerSpawner.myScoreCounter.AddScore(score);
				PlayerSpawner.myScoreCounter.AddKills(1);
				PhotonNetwork.player.AddScore(1);
				NetworkMsgVisualizer.ShowKillMessage(killerId, PlayerId, 
					TeamId, KillMessage.KillMessageType.MyFrag);
			}
			//player who was killed
			else if (PlayerId == PlayerSpawner.PlayerId)
			{
				PlayerSpawner.myScoreCounter.AddKDeaths(1);
				if (killerId == 777)
				{
					NetworkMsgVisualizer.ShowKillMessage(killerId, PlayerId, 
						TeamId, KillMessage.KillMessageType.Regular);
				}
				else
				{
					NetworkMsgVisualizer.ShowKillMessage(killerId, PlayerId, 
						TeamId, KillMessage.KillMessageType.MeFragged);
				}
			}
			else
			{
				NetworkMsgVisualizer.ShowKillMessage(killerId, PlayerId, 
					TeamId, KillMessage.KillMessageType.Regular);
			}

			// Only the master client changes the team score, so the point for teamId is counted
			// once across the room.
			if (PhotonNetwork.isMasterClient)
			{
				ObjectFinder.GetDirector().UpdateTeamScore(teamId, 1);
			}
		}
		else if (PlayerSpawner.MyGameMode == PlayerSpawner.GameMode.Defence ||
			PlayerSpawner.MyGameMode == PlayerSpawner.GameMode.Single ||
			PlayerSpawner.MyGameMode == PlayerSpawner.GameMode.Training)
		{
			// was killed enemy
			if (PlayerId == 777)
			{
				//i killed him
				if(killerId == PlayerSpawner.PlayerId)
				{
					score = characterStats.GetRewardScore();
					if(score > 0)
					{
						PlayerSpawner.myScoreCounter.AddKills(1);
					}
				}
				else
				{
					if(PlayerSpawner.myActivePlayer == null)
					{
						return;
					}
					else
					{
					// Another client's kill of an enemy gives the local player half the reward,
					// for example 20 out of 40, but only while they have an active player.
					score = characterStats.GetRewardScore()/2;
					}
				}
				ScoreManager.ChangeScore(score);
				PlayerSpawner.myScoreCounter.AddScore(score);
			}
		}
		else if(PlayerSpawner.MyGameMode == PlayerSpawner.GameMode.CoopAssault)
		{
			if (PlayerId == 777)
			{
				//i killed him
				if(killerId == PlayerSpawner.PlayerId)
				{
					PlayerSpawner.myScoreCounter.AddKills(1);
				}
			}
		}
	}

	/// <summary>
	/// BonusSpawner is looked up on the root object. The flag is set even when no spawner exists,
	/// so later calls spawn nothing.
	/// </summary>
	private void SpawnBonus()
	{
		BonusSpawner bs = transform.root.GetComponent<BonusSpawner>();
		if (!bonusSpawned)
		{
			if (bs != null)
			{
				List<GameObject> ls = bs.GetBonusPack();
				if (ls != null && ls.Count > 0)
				{
					foreach (GameObject go in ls)
					{
						if (go != null)
						{
							PhotonNetwork.Instantiate(go.name, transform.position, 
								transform.rotation, 0);
						}
					}
				}
			}
			bonusSpawned = true;
		}
	}
		
	private void OnDisable ()
	{
		StopAllCoroutines ();
		if (photonView.isMine)
		{
			if (IsPlayer)
			{
				LocalPlayerInstance = null;
			}
		}
	}

	private void OnDestroy()
	{
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= sceneLoadedHandler;
	}

	/// <summary>
	/// The owner writes a sequence of values that each remote copy reads back in exactly the same
	/// order, with the same flag checks deciding which values are present.
	/// </summary>
	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{
			//We own this player: send the others our data
			stream.SendNext(shooting);

			if (calculateWpRotAngle)
			{
				stream.SendNext(wpRotAngle);
			}
			if (calculateWpRotSpeed)
			{
				stream.SendNext(wpRotSpeed);
			}
			if (haveMultipleWeapons)
			{
				stream.SendNext(activeVeaponNum);
			}
			if (haveBattlePlatform)
			{
				stream.SendNext(battlePlatformRotationAngle);
			}
			if (rotateWpOnlyHorizontal)
			{
				stream.SendNext(weaponPlatformRotationAngle);
			}
			else
			{
				stream.SendNext(weaponPlatformRotation);
			}
			// Health is sent only when health, max health or shield scale has changed since the
			// last send, and a leading bool tells the reader whether the block follows. For
			// example, unchanged values send only false.
			if (currentHealthPrev != currentHealth || maxHealthPrev != maxHealth ||
				forceFieldScalePrev != forceFieldScale)
			{
				healthStatsChanged = true;
			}
			else
			{
				healthStatsChanged = false;
			}
			stream.SendNext(healthStatsChanged);
			if (healthStatsChanged)
			{
				currentHealthPrev = currentHealth;
				maxHealthPrev = maxHealth;
				forceFieldScalePrev = forceFieldScale;
				stream.SendNext(currentHealth);
				stream.SendNext(maxHealth);
				// The shield scale is added only when a force field exists, so both sides need the
				// same haveForceField value.
				if (haveForceField)
				{
					stream.SendNext(forceFieldScale);
				}
			}
		}
		else
		{
			//Network player, receive data
			shooting = (bool)stream.ReceiveNext();
			{
				if (calculateWpRotAngle)
				{
					wpRotAngle = (float)stream.ReceiveNext();
				}
				if (calculateWpRotSpeed)
				{
					wpRotSpeed = (float)stream.ReceiveNext();
				}
				if (haveMultipleWeapons)
				{
					activeVeaponNum = (int)stream.ReceiveNext();
				}
				if (haveBattlePlatform)
				{
					battlePlatformRotationAngle = (float)stream.ReceiveNext();
				}
				if (rotateWpOnlyHorizontal)
				{
					weaponPlatformRotationAngle = (float)stream.ReceiveNext();
				}
				else
				{
					weaponPlatformRotation = (Quaternion)stream.ReceiveNext();
				}
				healthStatsChanged = (bool)stream.ReceiveNext();
				if (healthStatsChanged)
				{
					currentHealth = (float)stream.ReceiveNext();
					maxHealth = (float)stream.ReceiveNext();
					if (haveForceField)
					{
						forceFieldScale = (float)stream.ReceiveNext();
					}
				}
			}
			// When the received health differs from the previous tick, the stats are refreshed by
			// calling UpdateHealth with zero.
			if (currentHealthLastTick != currentHealth)
			{
				characterStats.UpdateHealth(0);
			}
			currentHealthLastTick = currentHealth;
		}
	}
}
