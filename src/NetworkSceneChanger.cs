/*
 * On start, the master client reads the room's "map" property, turns it into a scene name through
 * RoomPropsDecoder and loads that scene through PhotonNetwork; other clients do nothing here.
 */
using System.Collections;
using UnityEngine;

public class NetworkSceneChanger : MonoBehaviour {

    // Use this for initialization
    void Start() {
        if (PhotonNetwork.isMasterClient)
        {
            string sceneId = PhotonNetwork.room.CustomProperties["map"].ToString();
            string serverSceneName = RoomPropsDecoder.GetSceneName(sceneId);
            PhotonNetwork.LoadLevel(serverSceneName);
        }
    }

    /// <summary>
    /// Does the same load after a five-second wait.
    /// </summary>
    IEnumerator SceneChangeCor()
    {
        yield return new WaitForSeconds(5.0f);
        string sceneId = PhotonNetwork.room.CustomProperties["map"].ToString();
        string serverSceneName = RoomPropsDecoder.GetSceneName(sceneId);
        PhotonNetwork.LoadLevel(serverSceneName);
    }

  
}
