/*
 * Keeps a moving object's local position and y rotation in step over Photon, sending each position
 * together with a linear speed and smoothing the remote copies. The owner, or any client while
 * disconnected, takes its speed either from frame-to-frame movement, when no MovingMetricsHelper
 * is attached, or from SetSynchronizedValues. The owner then writes position, speed and heading in
 * OnPhotonSerializeView. Remote clients keep the latest and previous received positions and
 * extrapolate ahead from their difference, scaled by send rate and elapsed time. Each frame they
 * lerp toward that target, snapping when nearly stopped or too far off.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.AI;

// Sends extra movement metrics from navMeshAgent component
public class NetworkTransformAgent : MonoBehaviour, IPunObservable
{
    public bool syncPosition = true;
    public bool syncRotation = true;
    /// <summary>
    /// Distance in units beyond which the remote copy jumps onto the network position; zero or less
    /// turns jumping off.
    /// </summary>
    public float teleportIfDistanceGreaterThen = 3.0f;
    /// <summary>
    /// When true, the ping in seconds is added to the time used for extrapolation.
    /// </summary>
    public bool extrapolateIncludingRoundTripTime = true;
    /// <summary>
    /// Scales the extrapolated offset: 1 keeps it as computed, and smaller values shorten the lead.
    /// </summary>
    public float extrapolateCoeff = 1.0f;

    /// <summary>
    /// With one stored position, the extrapolation speed comes from the last two received
    /// positions.
    /// </summary>
    private int extrapolateNumberOfStoredPositions = 1;

    public float interpolatePositionSpeed = 10.0f;
    public float interpolateRotationSpeed = 10.0f;

    /// <summary>
    /// Set in OnEnable so the first received update places the object directly instead of lerping
    /// it.
    /// </summary>
    private bool m_firstTake;

    private Transform myTransform;
    private PhotonView m_PhotonView;

    /// <summary>
    /// Update neither moves nor rotates the remote copy until at least one update has been read.
    /// </summary>
    private bool m_ReceivedNetworkUpdate;

    /// <summary>
    /// Frequency when the NetworkManager is sending. Used for SmartSmoothening.
    /// </summary>
    private float sendRateOnSerialize;

    private float timePassed;

    [SerializeField]
    private float linearMovingSpeed;

    // linear speed
    private float m_SynchronizedSpeed = 0;

    // True if velocity needs calculate manualy because it's not agent or moving metrics helper is not attached
    private bool calculateVelocity;

    private Vector3 targetPosition;

    // GLOBAL OPTIMIZING VARS
    private Vector3 extrapolatePosition;
    private Vector3 moveDelta;
    private Vector3 readPosition;

    // vars for calking speed manually
    private Vector3 posOneFrameAgo;
    private Vector3 movingVector;

    private Queue<Vector3> m_OldNetworkPositions = new Queue<Vector3>();

    // Network Position Variables
    private Vector3 m_NetworkPosition;

    // Angle of linear moving vector
    private float m_NetworkRotationAngle;

    /// <summary>
    /// Photon time of the last write or read; GetExtrapolatedPositionOffset measures elapsed time
    /// from it.
    /// </summary>
    private double m_LastSerializeTime;
    private float estimatedSpeed;


    public float LinearMovingSpeed
    {
        get
        {
            return linearMovingSpeed;
        }

        set
        {
            linearMovingSpeed = value;
        }
    }

    /// <summary>
    /// syncRotation must match on both ends, because rotation is written and read only when it is
    /// on. A NavMeshAgent with zero angularSpeed turns it off here.
    /// </summary>
    void Awake()
    {
        m_PhotonView = GetComponent<PhotonView>();
        myTransform = transform;
        MovingMetricsHelper metricsHelper = GetComponent<MovingMetricsHelper>();
        if (metricsHelper == null)
        {
            calculateVelocity = true;
        }

        NavMeshAgent navMeshAgent = gameObject.GetComponent<NavMeshAgent>();
        if (navMeshAgent != null)
        {
            if(navMeshAgent.angularSpeed == 0)
            {
                syncRotation = false;
            }
        }
    }

    private void OnEnable()
    {
        m_firstTake = true;
        // Captured on enable, so a later change to the send rate is only seen after re-enabling.
        sendRateOnSerialize = PhotonNetwork.sendRateOnSerialize;
    }

    /// <summary>
    /// Only the magnitude of speed is kept, as the synced linear speed.
    /// </summary>
    public void SetSynchronizedValues(Vector3 speed, float turnSpeed)
    {
        m_SynchronizedSpeed = speed.magnitude;
        linearMovingSpeed = m_SynchronizedSpeed;
    }
    void Update()
    {
        // Owned objects, and every object while disconnected, only measure their own speed;
        // smoothing applies to remote copies.
        if (!PhotonNetwork.connected || m_PhotonView.isMine)
        {
            //update moving metrics if no moving metrics helper
            if (calculateVelocity)
            {
                movingVector = myTransform.position - posOneFrameAgo;
                posOneFrameAgo = myTransform.position;

                // Example: 0.1 units moved in a 0.02 s frame gives a speed of 5. posOneFrameAgo
                // starts at zero, so the first frame measures from the origin.
                m_SynchronizedSpeed = movingVector.magnitude / Time.deltaTime;
                linearMovingSpeed = m_SynchronizedSpeed;
            }

            //Do nothing more if local controlin
            return;
        }

        UpdatePosition();
        UpdateRotation();
    }

    void UpdatePosition()
    {
        if (!m_ReceivedNetworkUpdate)
        {
            return;
        }

        // Works on localPosition, matching the local positions the owner sends.
        myTransform.localPosition = UpdatePosition(myTransform.localPosition);
    }


    void UpdateRotation()
    {
        if (!m_ReceivedNetworkUpdate || !syncRotation)
        {
            return;
        }

        // Rotates about y only, closing deltaTime × 15 of the remaining gap each frame.
        myTransform.localRotation = Quaternion.Lerp(myTransform.localRotation, Quaternion.Euler(0, m_NetworkRotationAngle, 0), Time.deltaTime * 15);
    }

    /// <summary>
    /// Moves currentPosition part way toward the extrapolated target, then applies two overrides,
    /// so a later one wins. Example: interpolatePositionSpeed 10 at 60 fps closes about a sixth of
    /// the gap per frame.
    /// </summary>
    public Vector3 UpdatePosition(Vector3 currentPosition)
    {
        // -  Base: Interpolates towards the server state.
        //		Since NetworkPosition position is thousang/second and this runs in
        //		frame/second we must adjust it accordingly
        targetPosition = GetNetworkPosition() + GetExtrapolatedPositionOffset();
        currentPosition = Vector3.Lerp(currentPosition, targetPosition, Time.deltaTime * interpolatePositionSpeed);

        // using navMeshAgent.velocity might be more exact
        if(m_SynchronizedSpeed < 0.1f)
        {
            // Below a speed of 0.1 the object counts as stopped and snaps to the last received
            // position, dropping extrapolation so it does not drift past a standstill.
            currentPosition = GetNetworkPosition();
        }

        // If the position error gets too large, we teleport the Player
        if (teleportIfDistanceGreaterThen > 0 && Vector3.Distance(currentPosition, GetNetworkPosition()) > teleportIfDistanceGreaterThen)
        {
            // Example: with the default 3, a copy 3.5 units from the network position jumps onto
            // it.
            currentPosition = GetNetworkPosition();
        }

        return currentPosition;
    }

    /// <summary>
    /// The offset is (latest − oldest stored position) × sendRateOnSerialize × elapsed seconds ×
    /// extrapolateCoeff. Example: positions 0.5 apart, send rate 10, and 0.05 s since the update
    /// plus 100 ms ping give 0.5 × 10 × 0.15 = 0.75 units.
    /// </summary>
    public Vector3 GetExtrapolatedPositionOffset()
    {
        // Calculate Time since the last NetworkUpdate
        timePassed = (float)(PhotonNetwork.time - m_LastSerializeTime);

        // With Round trip time support
        if (extrapolateIncludingRoundTripTime)
        {
            // GetPing is in milliseconds, so dividing by 1000 matches the seconds from
            // PhotonNetwork.time.
            timePassed += PhotonNetwork.GetPing() / 1000.0f;
        }

        extrapolatePosition = Vector3.zero;

        // - Base, No Smoothning: The faster we are moving, the more we move.
        moveDelta = (m_NetworkPosition - GetOldestStoredNetworkPosition()) * sendRateOnSerialize;
        extrapolatePosition = moveDelta * timePassed;

        // to slow lagging remote movement
        extrapolatePosition *= extrapolateCoeff;
        return extrapolatePosition;
    }

    /// <summary>
    /// Falls back to the current network position when nothing is queued, which gives a zero
    /// offset.
    /// </summary>
    private Vector3 GetOldestStoredNetworkPosition()
    {
        Vector3 oldPos = m_NetworkPosition;
        if (m_OldNetworkPositions.Count > 0)
        {
            oldPos = m_OldNetworkPositions.Peek();
        }
        return oldPos;
    }
    public Vector3 GetNetworkPosition()
    {
        return m_NetworkPosition;
    }
    /// <summary>
    /// Position is handled before rotation on both writer and reader, so the stream order matches.
    /// The first read snaps the transform straight to the received pose.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        OnPhotonSerializeViewPosition(myTransform.localPosition, stream, info);
        OnPhotonSerializeViewRotation(stream, info);

        if (stream.isReading)
        {
            m_ReceivedNetworkUpdate = true;

            //First recieved update so set current position and store data
            if (m_firstTake)
            {
                m_firstTake = false;

                if (syncPosition)
                {
                    myTransform.localPosition = m_NetworkPosition;
                }

                if (syncRotation)
                {
                    myTransform.localRotation = Quaternion.Euler(0, m_NetworkRotationAngle, 0);
                }
            }
        }
    }

    /// <summary>
    /// Unity serialization. Photon uses this to exchange NetworkTransform updates with other clients.
    /// Used by PhotonNetworkingMessage.PhotonSerializeView.
    /// Modifies the passed PhotonStream by adding or reading various NetworkTransform values.
    /// </summary>
    public void OnPhotonSerializeViewPosition(Vector3 currentPosition, PhotonStream stream, PhotonMessageInfo info)
    {
        if (!syncPosition)
        {
            return;
        }

        if (stream.isWriting)
        {
            // Post data
            stream.SendNext(currentPosition);
            stream.SendNext(m_SynchronizedSpeed);

            //Update store data
            m_NetworkPosition = currentPosition;
        }
        else
        {
            //Update stored data from network
            readPosition = (Vector3)stream.ReceiveNext();
            // The reader adopts the sender's speed, which drives the stop snap in UpdatePosition.
            m_SynchronizedSpeed = (float)stream.ReceiveNext();
            linearMovingSpeed = m_SynchronizedSpeed;

            //Update store data

            if (m_OldNetworkPositions.Count == 0)
            {
                // On the first read the queue is empty, so the new position also serves as the old
                // one and the first offset is zero.
                m_NetworkPosition = readPosition;
            }

            //Storing Old Position
            m_OldNetworkPositions.Enqueue(m_NetworkPosition);
            m_NetworkPosition = readPosition;

            // remove old
            while (m_OldNetworkPositions.Count > extrapolateNumberOfStoredPositions)
            {
                // Trimmed to extrapolateNumberOfStoredPositions, so the queue holds only the
                // position received before the latest.
                m_OldNetworkPositions.Dequeue();
            }
            
        }

        // Stamped on both write and read, but skipped when position sync is off, because that
        // return comes first.
        m_LastSerializeTime = PhotonNetwork.time;
    }

    public void OnPhotonSerializeViewRotation(PhotonStream stream, PhotonMessageInfo info)
    {
        if (!syncRotation)
        {
            return;
        }

        if (stream.isWriting)
        {
            //store y angle of moving
            if (myTransform.forward != Vector3.zero)
            {
                // Skipped while forward is zero, which keeps the last heading.
                m_NetworkRotationAngle = myTransform.eulerAngles.y;
            }
            stream.SendNext(m_NetworkRotationAngle);
        }
        else
        {
                m_NetworkRotationAngle = (float)stream.ReceiveNext();
        }
    }
}
