/*
 * A pooled mine that can be triggered half a second after it is enabled, and that a frame after
 * enabling picks its material by team and turns on its NavMeshAgent. It detonates when an enemy
 * NetworkAgent enters or stays in its trigger while armed, or when twelve seconds run out.
 * Detonation disarms it, plays the jump effect and sound, and lifts the body over half a second.
 * Explode then damages colliders in a sphere, with damage falling off by distance, and recycles
 * the object. OnDisable stops the coroutines and disables the agent, so a reused instance starts
 * clean.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;

public class BulletMine : Bullet {
    public float explosionRadius;

	public Transform mineBody;
	public GameObject jumpEffect;
	public AudioSource jumpSuound;
    public Renderer myRenderer;
	public Material allyMaterial;
	public Material enemyMaterial;
	public Material hiddenMaterial;
    private Vector3 mineStartPos;
    private Vector3 mineEndPos;
    private NavMeshAgent navMeshAgent;

    private float lifeTime;
    private float maxLifeTime = 12f;
    float timeBeforeArm;
    float maxTimeBeforeArm = 0.5f;
    private float damageReduceDist;

    private Collider[] colliders;
	private bool armed;
    private int hittableLayerMask = 22528;

    private bool isAlly = false;
    private int maxHits = 0;
    private int hits;

	protected override void FindComponents() {
		base.FindComponents();
        navMeshAgent = GetComponent<NavMeshAgent>();
        // The agent stays off until LifeTime enables it a frame after spawning, and OnDisable
        // turns it off again.
        navMeshAgent.enabled = false;
    }

    void OnEnable() {
        myTransform = transform;
        armed = false;
		jumpEffect.SetActive(false);
        StartCoroutine(WaitForArming());
        StartCoroutine(LifeTime());

        mineStartPos = Vector3.zero;
        // The body rises 1.5 units above its local origin during the jump, and it is put back at
        // zero on each reuse.
        mineEndPos = new Vector3(mineStartPos.x, mineStartPos.y + 1.5f, mineStartPos.z);
        mineBody.localPosition = mineStartPos;
    }

    void ChangeMaterial(bool detonated) {
        if (myRenderer == null) {
            return;
        }
        // Enemies see the hidden material until detonation swaps in the enemy material; allies
        // always see the ally material.
        if (!isAlly) {
			myRenderer.material = detonated ? enemyMaterial : hiddenMaterial;
		} else {
			myRenderer.material = allyMaterial;
		}        
    }

    IEnumerator WaitForArming() {
        timeBeforeArm = 0f;
        while (timeBeforeArm < maxTimeBeforeArm) {
            timeBeforeArm += Time.deltaTime;
            yield return null;
        }
        armed = true;
    }

    IEnumerator LifeTime() {
        lifeTime = 0f;
		// Waiting one frame lets TeamId be assigned after spawning, before the ally check reads
		// it.
		yield return null;
		isAlly = TeamId == PlayerSpawner.TeamId;
        ChangeMaterial(false);
        navMeshAgent.enabled = true;
		
        while (lifeTime < maxLifeTime) {
            lifeTime += Time.deltaTime;
            yield return null;
        }
        StartCoroutine(Detonation());
    }

    IEnumerator Detonation() {
        // Clearing armed makes the trigger callbacks return early, so they cannot start another
        // Detonation while this one runs.
        armed = false;
        ChangeMaterial(true);
		
        jumpEffect.SetActive(true);
        if (SettingsManager.enableSounds) {
			jumpSuound.Play();
        }
        timeBeforeArm = 0f;
        while (timeBeforeArm < maxTimeBeforeArm) {
            timeBeforeArm += Time.deltaTime;

            // The cube root followed by sine gives a fast rise that eases off. At half time the
            // ratio is about 0.79 and the sine about 0.71. At the end sin(1) is about 0.84, so the
            // body stops short of mineEndPos.
            mineBody.localPosition = Vector3.Lerp(mineStartPos, mineEndPos, Mathf.Sin(Mathf.Pow(timeBeforeArm / maxTimeBeforeArm, 1f/3f)));
            yield return null;
        }
		jumpEffect.SetActive(false);
        Explode();
    }

    void Explode() {
        hitEffectPrefab.Spawn(mineBody.position, mineBody.rotation);
        colliders = null;
        colliders = Physics.OverlapSphere(transform.position, explosionRadius, hittableLayerMask);
        maxHits = 5;
        hits = 0;
        foreach (var col in colliders) {
            // Damage falls linearly with the distance to the collider's root. With radius 5, a
            // root 2 units away gets 0.6, and roots outside the radius clamp to 0.
            damageReduceDist = (1f - Vector3.Distance(col.transform.root.position, myTransform.position) / explosionRadius);
            damageReduceDist = Mathf.Max(0f, damageReduceDist);
            SetDamage(col, myTransform.position, damageReduceDist, false, false, false);
            hits++;
            // The count is checked after the increment, so up to six colliders are damaged.
            if (hits > maxHits) {
                break;
            }
        }
        DisableBullet();
    }

	protected override void DisableBullet() {
		base.DisableBullet();
        gameObject.Recycle();
    }

    /// <summary>
    /// The stay callback also catches an enemy who was already inside the trigger when the mine
    /// armed.
    /// </summary>
    void OnTriggerStay(Collider other) {
        if (!armed) {
            return;
        }
        // Only an agent on another team sets it off; objects with no NetworkAgent on their root
        // are ignored.
        networkAgent = other.transform.root.GetComponent<NetworkAgent>();

        if (networkAgent != null && networkAgent.TeamId != TeamId) {
            isHittable = true;
        } else {
            isHittable = false;
        }
        if (!isHittable) {
            return;
        }

        StartCoroutine(Detonation());
    }

    void OnTriggerEnter(Collider other) {
        if (!armed) {
            return;
        }
        networkAgent = other.transform.root.GetComponent<NetworkAgent>();

        if (networkAgent != null && networkAgent.TeamId != TeamId) {
            isHittable = true;
        } else {
            isHittable = false;
        }
        if (!isHittable) {
            return;
        }

        StartCoroutine(Detonation());
    }

    void OnDisable() {
        armed = false;
        StopAllCoroutines();
        navMeshAgent.enabled = false;
    }
}
