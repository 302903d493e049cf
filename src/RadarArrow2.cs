/*
 * Holds the mesh and target of one arrow created by Radar2. Initialize picks one of seven meshes
 * by comparing the character's team with PlayerSpawner.TeamId and checking its player, boss, base
 * and bonus flags. ReInitialize repeats that choice when Radar2 sees the team change. Radar2 reads
 * myTransform and myTargetTransform every frame to rotate the arrow, so Initialize must run first.
 */
using UnityEngine;

public class RadarArrow2 : MonoBehaviour
{
    public Mesh allyBigMesh;
    public Mesh allySmallMesh;
    public Mesh allyBaseMesh;
    public Mesh enemyBigMesh;
    public Mesh enemySmallMesh;
    public Mesh enemyBaseMesh;
    public Mesh bonusMesh;

    public Transform myTransform;
    public Transform myTargetTransform;
    public float speed = 3.0f;

    private RadarArrowType radarArrowType;
    private bool allyArrow;
    private Vector3 targetPositionCorrected;
    private Vector3 myPosition;
    private SearchableCharacter mySearchableCharacter;

    public enum RadarArrowType
    {
        AllyBig,
        AllySmall,
        AllyBase,
        EnemyBig,
        EnemySmall,
        EnemyBase,
        Bonus
    }

    private MeshFilter meshFilter;

    public void Initialize(SearchableCharacter searchableCharacter, Radar2 radar)
    {
        mySearchableCharacter = searchableCharacter;

        // The MeshFilter is cached here, not in Awake, so ReInitialize depends on Initialize
        // having run.
        meshFilter = GetComponent<MeshFilter>();
        myTransform = GetComponent<Transform>();
        myTargetTransform = searchableCharacter.scTransform;

        // The side is fixed here and changes later only through ReInitialize.
        allyArrow = searchableCharacter.scTeamId == PlayerSpawner.TeamId;

        if (allyArrow)
        {
            // Order matters: the player or boss flag wins over base, e.g. a character flagged both
            // boss and base gets the big mesh.
            if (searchableCharacter.scIsPlayer || searchableCharacter.scIsBoss)
            {
                meshFilter.mesh = allyBigMesh;
            }
            else if (searchableCharacter.scIsBase)
            {
                meshFilter.mesh = allyBaseMesh;
            }
            else
            {
                meshFilter.mesh = allySmallMesh;
            }
        }
        else
        {
            if (searchableCharacter.scIsPlayer || searchableCharacter.scIsBoss)
            {
                meshFilter.mesh = enemyBigMesh;
            }
            else if (searchableCharacter.scIsBase)
            {
                meshFilter.mesh = enemyBaseMesh;
            }
            else if(searchableCharacter.scIsBonus)
            {
                meshFilter.mesh = bonusMesh;
            }
            else
            {
                meshFilter.mesh = enemySmallMesh;
            }
        }
    }

    public void ReInitialize()
    {
        // If there is no object to target
        if(mySearchableCharacter == null)
        {
            return;
        }

        allyArrow = mySearchableCharacter.scTeamId == PlayerSpawner.TeamId;

        if (allyArrow)
        {
            if (mySearchableCharacter.scIsPlayer || mySearchableCharacter.scIsBoss)
            {
                meshFilter.mesh = allyBigMesh;
            }
            else if (mySearchableCharacter.scIsBase)
            {
                meshFilter.mesh = allyBaseMesh;
            }
            else
            {
                meshFilter.mesh = allySmallMesh;
            }
        }
        else
        {
            if (mySearchableCharacter.scIsPlayer || mySearchableCharacter.scIsBoss)
            {
                meshFilter.mesh = enemyBigMesh;
            }
            else if (mySearchableCharacter.scIsBase)
            {
                meshFilter.mesh = enemyBaseMesh;
            }
            else if (mySearchableCharacter.scIsBonus)
            {
                meshFilter.mesh = bonusMesh;
            }
            else
            {
                meshFilter.mesh = enemySmallMesh;
            }
        }
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }
}
