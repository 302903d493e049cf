/*
 * Each frame passes the speed held by NetworkTransformAgent to the tank tracks, so remote copies
 * animate from received data. On the controlling copy it then derives the velocity from the
 * position change and the weapon's yaw rate from the angle change. It stores both as the new
 * baselines and hands them to NetworkAgent, when the flags ask for it, and to
 * NetworkTransformAgent.
 */
using UnityEngine;

// Measures, on the controlling client, how fast the vehicle moves and how its weapon turns, and
// hands that to NetworkAgent (WpRotAngle, WpRotSpeed) and NetworkTransformAgent to send. The
// vehicle's tracks take the speed NetworkTransformAgent holds: measured here or, on a remote copy, received.
public class MovingMetricsHelper : MonoBehaviour
{
    public bool calculateWpRotAngle;
    public bool calculateWpRotSpeed;

    private NetworkAgent networkAgent;
    private NetworkTransformAgent networkTransformAgent;
    private TankTrackControl tankTracks;
    private Transform weaponPlatform;
    private Vector3 lastPosition;
    private float lastAngle;
    private bool localControl = true;

    void Awake()
    {
        networkAgent = GetComponent<NetworkAgent>();
        networkTransformAgent = GetComponent<NetworkTransformAgent>();
        tankTracks = GetComponentInChildren<TankTrackControl>();
        ComponentFinder componentFinder = GetComponent<ComponentFinder>();
        weaponPlatform = componentFinder != null ? componentFinder.WeaponPlatform() : null;
        if (weaponPlatform == null)
        {
            // Without a weapon platform, the vehicle's own yaw is measured.
            weaponPlatform = transform;
        }
        lastPosition = transform.position;
        // Taking the baselines here keeps the first measured frame from reporting a jump from the
        // origin.
        lastAngle = weaponPlatform.eulerAngles.y;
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
        if (tankTracks != null && networkTransformAgent != null)
        {
            tankTracks.Speed = networkTransformAgent.LinearMovingSpeed;
        }
        // A zero deltaTime, as when paused, would divide by zero below.
        if (!localControl || Time.deltaTime <= 0f)
        {
            return;
        }
        Vector3 speed = (transform.position - lastPosition) / Time.deltaTime;
        float angle = weaponPlatform.eulerAngles.y;
        // DeltaAngle takes the shortest signed difference across the 0/360 wrap: from 350 to 10
        // degrees it is +20, which over 0.02 s is 1000 degrees per second.
        float turnSpeed = Mathf.DeltaAngle(lastAngle, angle) / Time.deltaTime;
        lastPosition = transform.position;
        lastAngle = angle;

        if (networkAgent != null)
        {
            if (calculateWpRotAngle)
            {
                networkAgent.WpRotAngle = angle;
            }
            if (calculateWpRotSpeed)
            {
                networkAgent.WpRotSpeed = turnSpeed;
            }
        }
        if (networkTransformAgent != null)
        {
            networkTransformAgent.SetSynchronizedValues(speed, turnSpeed);
        }
    }
}
