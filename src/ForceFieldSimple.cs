using UnityEngine;

// A force field the other clients see only as on or off: the owner sends 1 while it is up and 0
// when it is down (NetworkAgent.ForceFieldScale).
public class ForceFieldSimple : MonoBehaviour
{
    private ForceField forceField;
    private NetworkAgent networkAgent;
    private bool localControl = true;

    void Awake()
    {
        networkAgent = transform.root.GetComponent<NetworkAgent>();
        forceField = ForceField.Find(this);
        if (networkAgent != null)
        {
            networkAgent.ForceFieldSimple = this;
        }
    }

    void Start()
    {
        CheckLocalControl();
    }

    public void CheckLocalControl()
    {
        localControl = networkAgent == null || networkAgent.LocalControl;
    }

    void Update()
    {
        if (forceField == null || networkAgent == null)
        {
            return;
        }
        if (localControl)
        {
            networkAgent.ForceFieldScale = forceField.Fraction > 0f ? 1f : 0f;
        }
        else if (forceField.gameObject.activeSelf != networkAgent.ForceFieldScale > 0f)
        {
            forceField.gameObject.SetActive(networkAgent.ForceFieldScale > 0f);
        }
    }
}
