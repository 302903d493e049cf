/*
 * The owner increments testFloat about every two seconds and streams it; remote copies read each
 * value and log it.
 */
using UnityEngine;

public class SerializeTest : Photon.PunBehaviour, IPunObservable
{

    public float testFloat;
    private float tickTime;
    private float tickMaxTime = 2.0f;

    private void Update()
    {
        if (tickTime > tickMaxTime)
        {
            if (photonView.isMine)
            {
                testFloat++;
            }
            tickTime = 0;
        }

        tickTime += Time.deltaTime;
    }


    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(testFloat);
        }
        else
        {
            testFloat = (float)stream.ReceiveNext();
            Debug.Log("RECIEVED " + testFloat);
        }
    }
}
