/*
 * Gives other components the vehicle's named parts. A reference set in the inspector is used as
 * is; otherwise the whole hierarchy, inactive objects included, is searched and the first match is
 * cached in the field. A part that is never found stays null, so every later call searches again.
 */
using UnityEngine;

// Holds a vehicle's parts for its other components. A part left unset is looked up once among the
// children by its name (for example "WeaponPlatform").
public class ComponentFinder : MonoBehaviour
{
    public Transform weaponPlatform;
    public Transform battlePlatform;
    public Transform eyePoint;
    public Transform bonusField;
    public Transform radar;
    public Transform collisionChecker;
    public Transform LookControlHorizontal;
    public Transform cameraPosTwinStick;
    public HumanoidAnimationControl humanAnimControl;
    public DroneFormationHelper droneFormationHelper;
    public ForceField forceField;

    public Transform WeaponPlatform()
    {
        return Find(ref weaponPlatform, "WeaponPlatform");
    }

    public Transform BattlePlatform()
    {
        return Find(ref battlePlatform, "BattlePlatform");
    }

    // Without an eye point the AI looks from its weapon platform.
    public Transform EyePoint()
    {
        // Find also assigns eyePoint, so the check reads the cached field.
        return Find(ref eyePoint, "EyePoint") != null ? eyePoint : WeaponPlatform();
    }

    public Transform BonusField()
    {
        return Find(ref bonusField, "BonusField");
    }

    public Transform Radar()
    {
        return Find(ref radar, "Radar");
    }

    public Transform CollisionChecker()
    {
        return Find(ref collisionChecker, "CollisionChecker");
    }

    public HumanoidAnimationControl HumanAnimControl()
    {
        if (humanAnimControl == null)
        {
            // The true argument includes inactive children in the search.
            humanAnimControl = GetComponentInChildren<HumanoidAnimationControl>(true);
        }
        return humanAnimControl;
    }

    public DroneFormationHelper DroneFormationHelper()
    {
        if (droneFormationHelper == null)
        {
            droneFormationHelper = GetComponentInChildren<DroneFormationHelper>(true);
        }
        return droneFormationHelper;
    }

    private Transform Find(ref Transform part, string partName)
    {
        if (part == null)
        {
            // GetComponentsInChildren includes this object itself and returns in hierarchy order,
            // so with duplicate names the first one met is kept.
            foreach (Transform child in GetComponentsInChildren<Transform>(true))
            {
                if (child.name == partName)
                {
                    part = child;
                    break;
                }
            }
        }
        return part;
    }
}
