/*
 * Holds the shared damage model for projectiles and beams. Awake calls the virtual FindComponents
 * and then CreatePool. Subclasses extend FindComponents and call the base version first, so
 * damageCorrected starts equal to damage. SetBullet assigns the owner and team, chooses an ally or
 * enemy layer mask and may scale damage. SetDamage resolves a hit collider to its CharacterStats,
 * NetworkAgent and ForceField, caching them per collider and team, decides whether the hit may
 * harm or heal, and optionally spawns a hit effect and disables the bullet. A static event lets
 * listeners react to camera shake requests.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
    public enum BulletType
    {
        Ballistic,
        Energy,
        Explosive,
        Laser,
        Melee
    }

    /// <summary>
    /// None must stay the first member: SetDamage treats any value above 0 as an effect to apply.
    /// </summary>
    public enum BulletSpecialEffect
    {
        None,
        Frost,
        Fire,
        Acid,
        Healing
    }

    public float damage, stopForce, shootDistance, bulletSpeed, camShakeCoeff;
    public float effectPower, effectTime;
    public BulletType bulletType;
    public BulletSpecialEffect bulletSpecialEffect;
    /// <summary>
    /// Inverts targeting in SetDamage: a healing bullet may only affect targets on its own team or
    /// without a NetworkAgent.
    /// </summary>
    public bool healing;

    protected int playerId;
    protected int teamId;
    protected int playersCount;

    public bool reduceDamageWithDistance = true;
    public int hePoolSize;
    public GameObject hitEffectPrefab,
                      hitEffectPrefabWall,
                      hitEffectPrefabFlesh;

    protected NetworkAgent networkAgent;
    protected bool isHittable;
    protected bool enemyHitted;

    /// <summary>
    /// The damage actually applied. It starts as damage and is recomputed by SetBullet.
    /// </summary>
    [SerializeField]protected float damageCorrected;
    /// <summary>
    /// Scale factor that subclasses set before calling SetDamage.
    /// </summary>
    protected float distanceDamageReduceCoeff;

    protected GameObject hitEffect;

    protected ForceField forceField;
    protected Bullet otherBullet;
    protected Transform myTransform;
    protected Transform hittedTransformRoot, hittedTransform;
    /// <summary>
    /// lastHittedCollider, with lastTeamId, keys the cached lookup in SetDamage.
    /// </summary>
    protected Collider lastHittedCollider, hittedCollider;
    protected Vector3 hitPosition, targetPosNormalized, relativePos;
    protected Quaternion hitEffectRotation;
    protected PlayerController myPlayerController;
    protected CharacterStats characterStats;

    protected int lastTeamId;

    /// <summary>
    /// Chosen by SetBullet from layerMaskAlly or layerMaskEnemy. Subclasses may set it earlier in
    /// FindComponents.
    /// </summary>
    protected int layerMask;
    protected int layerMaskAlly     = 4218625 ;
    protected int layerMaskEnemy    = 2121473 ;
    protected int layerMaskNoFF     = 24321 ;
    protected int layerMaskStone    = 256 ; // stone
    protected int layerMaskAlien    = 2048 ; // alien

    protected LayerMask targetLayerMask;

    protected SpecialBulletEffectApplyer specialBulletEffectApplyer;

    public int PlayerId
    {
        get { return playerId; }
        set { playerId = value; }
    }

    public int TeamId
    {
        get { return teamId; }
        set { teamId = value; }
    }

    void Awake ()
    {
        // Component setup runs before pooling, and both run once per object, not per activation.
        FindComponents();
        CreatePool();
    }

    protected virtual void FindComponents()
    {
        damageCorrected = damage;
    }

    protected virtual void DisableBullet()
    {}

    /// <summary>
    /// The default of -999 means damage stays unchanged. Only a value greater than -999 replaces
    /// damage permanently.
    /// </summary>
    public void SetBullet( int newPlayerId, int newTeamId, float _damage = -999f )
    {
        PlayerId = newPlayerId;
        TeamId = newTeamId;

        // A bullet on the same team as PlayerSpawner.TeamId uses the ally mask. Every other team
        // uses the enemy mask.
        if ( TeamId == PlayerSpawner.TeamId )
        {
            layerMask = layerMaskAlly;
        }
        else
        {
            layerMask = layerMaskEnemy;
        }

        if ( _damage > -999 )
        {
            damage = _damage;
        }

        // Team 777 scales damage by 25% for each player beyond the first. With 4 players and
        // damage 10, that gives 10 × 1.75 = 17.5.
        if ( teamId == 777 )
        {
            playersCount = NetworkScoreManager.PlayersCount;
            if ( playersCount > 1 )
            {
                damageCorrected = damage * ( 1 + ( playersCount - 1 ) * 0.25f );
            }
            else
            {
                damageCorrected = damage;
            }
        }
        else
        {
            damageCorrected = damage;
        }
    }

    public delegate void CameraShake( float power );

    /// <summary>
    /// Static, so every bullet raises the same event. The null check in ShakeCamera covers the case
    /// with no listeners.
    /// </summary>
    public static event CameraShake OnCameraShake;

    protected void ShakeCamera()
    {
        // A coefficient of zero never raises the event.
        if ( camShakeCoeff == 0.0f )
        {
            return;
        }

        if ( OnCameraShake != null )
        {
            OnCameraShake( camShakeCoeff );
        }
    }

    /// <summary>
    /// Returns false only when a force field blocks a non-hittable hit, or when a friend is passed
    /// through. In those cases no effect is spawned and the bullet is not disabled. Every other
    /// path returns true, including hits on objects without CharacterStats.
    /// </summary>
    protected bool SetDamage( Collider otherCol, Vector3 hitPos, float damageCoefficient, bool spawnHitEffect, bool destroyAfterHit, bool passThroughFriend = false )
    {
        // Repeated hits on the same collider by the same team reuse the cached components and
        // hittable flag. Beams rely on this to skip GetComponent calls on every tick.
        if ( otherCol != lastHittedCollider || teamId != lastTeamId )
        {
            lastHittedCollider = otherCol;
            lastTeamId         = teamId;

            hittedTransform       = otherCol.transform;
            hittedTransformRoot   = hittedTransform.root;
            characterStats        = hittedTransformRoot.GetComponent <CharacterStats>();
            networkAgent          = hittedTransformRoot.GetComponent <NetworkAgent>();
            forceField            = hittedTransform.GetComponent <ForceField>();
            
            // An enemy NetworkAgent is hittable unless healing is set. A teammate, or an object
            // with no agent, is hittable only when healing is set.
            if ( networkAgent != null && networkAgent.TeamId != TeamId )
            {
                isHittable = !healing;
            }
            else
            {
                isHittable = healing;
            }

            if ( spawnHitEffect )
            {
                GetHitEffect( otherCol );
            }
        }

        if ( characterStats != null )
        {
            // A ForceField on the hit collider itself absorbs the whole amount, so CharacterStats
            // takes nothing.
            if ( forceField != null )
            {
                if ( isHittable )
                {
                    forceField.RecieveDamage( damageCorrected * damageCoefficient );
                    enemyHitted = true;
                }
                else
                {
                    return false;
                }
            }
            else if ( isHittable )
            {
                characterStats.TakeDamage( damageCorrected * damageCoefficient, hitPos, bulletType, playerId );
                enemyHitted = true;

                if ( bulletSpecialEffect > 0 )
                {
                    // Looked up on every hit that carries a special effect. It is not cached.
                    specialBulletEffectApplyer = characterStats.GetComponent <SpecialBulletEffectApplyer>();

                    if ( specialBulletEffectApplyer != null )
                    {
                        specialBulletEffectApplyer.ApplyEffect( bulletSpecialEffect, effectPower, effectTime, playerId );
                    }
                }
            }
            else if ( passThroughFriend )
            {
                // Only reached for a non-hittable target without a force field. Without
                // passThroughFriend, such a hit still counts and returns true.
                return false;
            }
        }

        if ( spawnHitEffect )
        {
            SpawnHitEffect( otherCol, hitPos );
        }
        // Subclasses define what disabling means; the base version does nothing.
        if ( destroyAfterHit )
        {
            DisableBullet();
        }

        return true;
    }

    protected virtual void CreatePool()
    {
        if ( hitEffectPrefab != null )
        {
            // One pooled instance per prefab that is set. Subclasses can override this to pool
            // more.
            hitEffectPrefab.CreatePool( 1 );
        }
        if ( hitEffectPrefabWall != null )
        {
            hitEffectPrefabWall.CreatePool( 1 );
        }
        if ( hitEffectPrefabFlesh != null )
        {
            hitEffectPrefabFlesh.CreatePool( 1 );
        }
    }

    /// <summary>
    /// Relies on hittedTransform from SetDamage's cache step rather than on col.
    /// </summary>
    protected void SpawnHitEffect( Collider col, Vector3 hp )
    {
        // Lifts the hit object's position to the hit height, so relativePos is a horizontal vector
        // from its vertical axis out to the hit point. The effect then faces outward from that
        // axis.
        targetPosNormalized = new Vector3( hittedTransform.position.x, hp.y, hittedTransform.position.z );
        relativePos = hp - targetPosNormalized;

        if ( relativePos != Vector3.zero )
        {
            hitEffectRotation = Quaternion.LookRotation( relativePos );
        }
        else
        {
            // Falls back to identity when the hit lies exactly on that axis, where a look
            // direction cannot be formed.
            hitEffectRotation = Quaternion.identity;
        }

        if ( hitEffect != null )
        {
            hitEffect.Spawn( hp, hitEffectRotation );
        }
    }

    protected void GetHitEffect( Collider col )
    {
        // Turns the collider's layer into a single-bit mask, so only an exact layer match selects
        // a specific prefab.
        targetLayerMask = 1 << col.gameObject.layer;

        if ( targetLayerMask == layerMaskStone && hitEffectPrefabWall != null )
        {
            hitEffect = hitEffectPrefabWall;
        }
        else if ( targetLayerMask == layerMaskAlien && hitEffectPrefabFlesh != null )
        {
            hitEffect = hitEffectPrefabFlesh;
        }
        else
        {
            // Used for every other layer, and also when the matching wall or flesh prefab is not
            // set.
            hitEffect = hitEffectPrefab;
        }
    }
}
