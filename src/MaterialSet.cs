/*
 * Holds a mesh material and a laser material for other components; the attributes keep values
 * saved under the older field names.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class MaterialSet : MonoBehaviour
{
    /* Components */
    [FormerlySerializedAs("meshMaterial")]
    [SerializeField]
    public Material materialMesh;
    [FormerlySerializedAs("laserMaterial")]
    [SerializeField]
    public Material materialLaser;

}//class
