using UnityEngine;

// Paints the vehicle with one of its material sets: the set's mesh material on the body renderers
// (and melee weapons), its laser material on the laser renderers.
public class MaterialManager : MonoBehaviour
{
    public MaterialSet[] materialSets = new MaterialSet[0];
    public Renderer[] meshRenderers = new Renderer[0];
    public Renderer[] laserRenderers = new Renderer[0];

    public void SetDefaultMaterial(int materialSetId)
    {
        if (materialSets.Length == 0)
        {
            return;
        }
        MaterialSet set = materialSets[Mathf.Clamp(materialSetId, 0, materialSets.Length - 1)];
        if (set == null)
        {
            return;
        }
        if (set.materialMesh != null)
        {
            foreach (Renderer r in meshRenderers)
            {
                r.material = set.materialMesh;
            }
            foreach (WeaponCustomizerMelee melee in GetComponentsInChildren<WeaponCustomizerMelee>())
            {
                melee.ApplyDefaultMaterial(set.materialMesh);
            }
        }
        if (set.materialLaser != null)
        {
            foreach (Renderer r in laserRenderers)
            {
                r.material = set.materialLaser;
            }
        }
    }
}
