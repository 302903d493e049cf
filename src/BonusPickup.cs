/*
 * A dropped pickup that adds itself to the shared searchable list as a bonus on team 999, so
 * ability targeting skips it. When the local player's root touches its trigger, it refills ammo or
 * repairs once, marks itself taken, and is removed. The owner removes it for everyone with
 * PhotonNetwork.Destroy; any other client hides it and tells the others by RPC, and the owner
 * destroys it on receipt. Uncollected, it is destroyed by its owner after lifeTime seconds.
 */
using UnityEngine;

// A dropped bonus (BonusSpawner): seen on radars as team 999; touched by the local player it
// refills his ammo (GameManager.OnRecieveBonus) or repairs him (GameManager.OnRepair) and goes.
public class BonusPickup : Photon.PunBehaviour
{
    public enum BonusType { Ammo, Repair }

    public BonusType bonusType;
    /// <summary>
    /// Seconds before the owner removes an untaken pickup.
    /// </summary>
    public float lifeTime = 30f;

    private SearchableCharacter searchable;
    private float age;
    private bool taken;

    /// <summary>
    /// Each enable starts a fresh age and adds a new entry, which OnDisable removes again.
    /// </summary>
    void OnEnable()
    {
        age = 0f;
        taken = false;
        searchable = new SearchableCharacter();
        searchable.scTransform = transform;
        searchable.scTeamId = 999;
        searchable.scPlayerId = -1;
        searchable.scIsBonus = true;
        searchable.IsInvisible = true;
        CharacterStats.searhableCharacters.Add(searchable);
    }

    void OnDisable()
    {
        CharacterStats.searhableCharacters.Remove(searchable);
    }

    void Update()
    {
        age += Time.deltaTime;
        // Only the owner destroys it; taken stops a second destroy in later frames.
        if (age > lifeTime && !taken && photonView.isMine)
        {
            taken = true;
            PhotonNetwork.Destroy(gameObject);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Only the local player's active vehicle counts; any of its child colliders qualify
        // through the root comparison.
        if (taken || PlayerSpawner.myActivePlayer == null || other.transform.root.gameObject != PlayerSpawner.myActivePlayer)
        {
            return;
        }
        taken = true;
        if (bonusType == BonusType.Ammo)
        {
            GameManager.RecieveBonus();
        }
        else
        {
            GameManager.Repair();
        }
        if (photonView.isMine)
        {
            PhotonNetwork.Destroy(gameObject);
        }
        else
        {
            // A non-owner cannot destroy it, so it hides it locally and asks the others; the
            // owner's BonusTaken destroys it.
            photonView.RPC("BonusTaken", PhotonTargets.Others);
            gameObject.SetActive(false);
        }
    }

    [PunRPC]
    public void BonusTaken()
    {
        // Marks it taken so a client that receives the message can no longer grant it.
        taken = true;
        if (photonView.isMine)
        {
            PhotonNetwork.Destroy(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
