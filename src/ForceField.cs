using UnityEngine;

// A shield on its own collider: hits on it, and damage to its character, go to the shield first.
// It switches off when its strength is spent or its time runs out; TurnOn restores it. Only the
// controlling client spends it; ForceFieldNetworked/ForceFieldSimple show it elsewhere.
public class ForceField : MonoBehaviour
{
    public float maxStrength = 300f;
    public float lifeTime;

    private float spent;
    private float timeLeft;
    private NetworkAgent networkAgent;

    // Remaining strength from 0 to 1, 0 while switched off.
    public float Fraction
    {
        get { return gameObject.activeInHierarchy && maxStrength > 0f ? Mathf.Clamp01(1f - spent / maxStrength) : 0f; }
    }

    private bool LocalControl
    {
        get
        {
            if (networkAgent == null)
            {
                networkAgent = transform.root.GetComponent<NetworkAgent>();
            }
            return networkAgent == null || networkAgent.LocalControl;
        }
    }

    public void TurnOn()
    {
        spent = 0f;
        timeLeft = lifeTime;
        gameObject.SetActive(true);
    }

    public void RecieveDamage(float damage)
    {
        Absorb(damage);
    }

    // Returns the part of the damage the shield could not take.
    public float Absorb(float damage)
    {
        if (!gameObject.activeInHierarchy || damage <= 0f)
        {
            return damage;
        }
        if (!LocalControl)
        {
            return 0f;
        }
        spent += damage;
        if (spent < maxStrength)
        {
            return 0f;
        }
        gameObject.SetActive(false);
        return spent - maxStrength;
    }

    void Update()
    {
        if (lifeTime > 0f && LocalControl)
        {
            timeLeft -= Time.deltaTime;
            if (timeLeft <= 0f)
            {
                gameObject.SetActive(false);
            }
        }
    }

    // The vehicle's force field: ComponentFinder's, else the first one below the component.
    public static ForceField Find(Component c)
    {
        ComponentFinder componentFinder = c.transform.root.GetComponent<ComponentFinder>();
        if (componentFinder != null && componentFinder.forceField != null)
        {
            return componentFinder.forceField;
        }
        return c.GetComponentInChildren<ForceField>(true);
    }
}
