/*
 * Runs on every copy of a vehicle. The controlling copy reads ForceField.Fraction and writes it to
 * NetworkAgent.ForceFieldScale. The other copies read that value back and switch the field object
 * on or off by whether it is above zero. Every copy scales the field between minScale and its full
 * size.
 */
using UnityEngine;

// Keeps a force field alike on every client: the owner sends its remaining strength as
// NetworkAgent.ForceFieldScale, the others show the field shrunk to that strength.
public class ForceFieldNetworked : MonoBehaviour
{
    public float minScale = 0.5f;

    private ForceField forceField;
    private NetworkAgent networkAgent;
    private Vector3 baseScale;
    private bool localControl = true;

    void Awake()
    {
        networkAgent = transform.root.GetComponent<NetworkAgent>();
        forceField = ForceField.Find(this);
        if (forceField != null)
        {
            baseScale = forceField.transform.localScale;
        }
        if (networkAgent != null)
        {
            networkAgent.ForceFieldNetworked = this;
        }
    }

    void Start()
    {
        CheckLocalControl();
    }

    public void CheckLocalControl()
    {
        // Without a NetworkAgent the object counts as locally controlled.
        localControl = networkAgent == null || networkAgent.LocalControl;
    }

    void Update()
    {
        if (forceField == null)
        {
            return;
        }
        float scale;
        if (localControl)
        {
            scale = forceField.Fraction;
            if (networkAgent != null)
            {
                networkAgent.ForceFieldScale = scale;
            }
        }
        else
        {
            scale = networkAgent.ForceFieldScale;
            // SetActive is called only when the state differs.
            if (forceField.gameObject.activeSelf != scale > 0f)
            {
                forceField.gameObject.SetActive(scale > 0f);
            }
        }
        if (scale > 0f)
        {
            // Lerp clamps its factor to 0..1: minScale 0.5 and a scale of 0.5 give 0.75 of
            // baseScale, and a scale of 1 gives the full size taken in Awake.
            forceField.transform.localScale = baseScale * Mathf.Lerp(minScale, 1f, scale);
        }
    }
}
