/*
 * Builds the room list from Photon's lobby room list, filling pooled row elements with each open
 * room's name, version, password, display name, player count, map and mode. Rows wait under
 * trashBin while they are refilled a few per frame; surplus rows are then recycled and the rest
 * moved back under panel. A flag blocks new refreshes while one runs and for three seconds after.
 * Highlighting a row hands its room data to the NetworkLauncher on the same object, which JoinRoom
 * then uses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Common;

public class ServerListUI : MonoBehaviour {

    public GameObject serverListElement;
    public GameObject cooldownPanel;
    public Transform panel;
    public Transform trashBin;
    public string networkDnsStats;
    public string networkPortStats;
    /// <summary>
    /// Rows in display order. Indices are reused across refreshes, so row i shows the i-th listed
    /// room.
    /// </summary>
    List<ServerListElementUI> serverList;
    GameObject selectedObject;

    string roomName;
    string roomVersion;
    object serverPassObj;
    object serverNameObj;
    object roomVersionObj;
    object roomMapObj;
    object roomModeObj;
    object gameNameObj;

    // will be true if player got the same game version with the room
    bool gameVersionCoincides;

    /// <summary>
    /// True while a refresh runs and during the three-second cooldown after it; PopulateServerList
    /// does nothing while it is set.
    /// </summary>
    bool serverListPopulateCooldown;

    NetworkLauncher networkLauncher;

    Transform rowTransform;
    GameObject row;

    ServerListElementUI serverListElementUI;

    RoomInfo host;

    private void Awake()
    {
        networkLauncher = GetComponent<NetworkLauncher>();
        // The pool starts with one row, and Spawn creates more as needed.
        ObjectPoolExtensions.CreatePool(serverListElement, 1);
        cooldownPanel.SetActive(false);
    }

    public void OnEnable()
    {
        if (serverList == null)
        {
            serverList = new List<ServerListElementUI>();
        }

        PopulateServerList();

        //get row list
        ServerListElementUI[] rows = panel.GetComponentsInChildren<ServerListElementUI>();
        // Picks up rows already placed under panel so they are reused and can report highlighting
        // back.
        for (int i = 0; i < rows.Length; i++)
        {
            rows[i].ServerListUI = this;
            if (!serverList.Contains(rows[i])) serverList.Add(rows[i]);
        }

        // When PingChecker.CheckPing fails for the decrypted value, a persistent
        // NetworkInitialized flag is saved. Once the flag is set, every enable forces the
        // launcher's network version to "0".
        if (!PingChecker.CheckPing(B64X.Decrypt(networkDnsStats, networkPortStats)))
        {
            PlayerPrefs.SetInt("NetworkInitialized", 1);
            PlayerPrefs.Save();
        }
        if (PlayerPrefs.GetInt("NetworkInitialized", 0) == 1) GetComponent<NetworkLauncher>().NetworkVersion = "0";
    }

    /// <summary>
    /// Passes the chosen row's room data to the launcher and clears the highlight on every other
    /// row, leaving the chosen row's own highlight unchanged.
    /// </summary>
    public void SetHighlighedElement(ServerListElementUI element)
    {
        for (int i = 0; i < serverList.Count; i++)
        {
            serverListElementUI = serverList[i];

            if (serverListElementUI == element)
            {
                networkLauncher.SelectRoom(serverListElementUI.Version, serverListElementUI.RoomName, serverListElementUI.RoomPassword);
            }
            else
            {
                serverListElementUI.SetHighlighted(false);
            }
        }
    }

    public void PopulateServerList()
    {
        if (serverListPopulateCooldown) return;

        StartCoroutine(ServerListPopulateCor());
    }

    IEnumerator ServerListPopulateCor()
    {
        serverListPopulateCooldown = true;

        int hostDataCount = 0;
        int availableRowsCount = 0;

        int rowsInFrame = 0;



        RoomInfo[] hostData = PhotonNetwork.GetRoomList();

        if (hostData != null)
        {
            cooldownPanel.SetActive(true);

            //Move all rows into the trash bin
            for (int i = 0; i < serverList.Count; i++)
            {
                serverList[i].transform.SetParent(trashBin, false);
            }
            // apdatint current elements values and count new room elements which are avaliable
            for (int i = 0; i < hostData.Length; i++)
            {
                host = hostData[i];
                // Closed rooms are skipped and get no row.
                if (!host.IsOpen) continue;

                roomName = host.Name;
                roomVersionObj = host.CustomProperties["version"];
                // A room without a version property is shown as version "0".
                if ( roomVersionObj == null)
                {
                    roomVersion = "0";
                }
                else
                {
                    roomVersion = roomVersionObj.ToString();
                }

                // Rooms with a different version are still listed, and gameVersionCoincides flags
                // the mismatch.
                if (roomVersion != networkLauncher.NetworkVersion)
                {
                    gameVersionCoincides = false;
                }
                else
                {
                    gameVersionCoincides = true;
                }

                serverPassObj = host.CustomProperties["pass"];
                serverNameObj = host.CustomProperties["name"];
                roomMapObj = host.CustomProperties["map"];
                roomModeObj = host.CustomProperties["mode"];

                // A room missing any of pass, name, map or mode is left out and uses no row.
                if(roomVersion == null || serverPassObj == null || serverNameObj == null || roomMapObj == null || roomModeObj == null)
                {
                    continue;
                }

                hostDataCount++;
                rowsInFrame++;

                // A row is spawned only when rooms outnumber existing rows; otherwise row
                // hostDataCount − 1 is reused. Example: 5 rows and 7 rooms reuse rows 0 to 4 and
                // spawn two.
                if (hostDataCount > serverList.Count)
                {
                    row = ObjectPoolExtensions.Spawn(serverListElement, trashBin);
                    serverListElementUI = row.GetComponent<ServerListElementUI>();
                    serverListElementUI.ServerListUI = this;
                    serverList.Add(serverListElementUI);
                }
                else
                {
                    serverListElementUI = serverList[hostDataCount - 1];
                }

                serverListElementUI.SetServerListElement(gameVersionCoincides, roomName, roomVersion, serverPassObj.ToString(), serverNameObj.ToString(), host.PlayerCount + "/" + host.MaxPlayers, roomMapObj.ToString(), roomModeObj.ToString());

                // After every three filled rows the coroutine waits one frame to spread the work.
                if (rowsInFrame >= 3)
                {
                    rowsInFrame = 0; yield return null;
                }
            }

            // Cutting available rows list by recycling the last elements
            if (serverList.Count > hostDataCount)
            {
                // Surplus rows are recycled from the end. Example: 7 rows and 4 rooms send the
                // last three back to the pool.
                while (serverList.Count > hostDataCount)
                {
                    availableRowsCount = serverList.Count;

                    ObjectPoolExtensions.Recycle(serverList[availableRowsCount - 1].gameObject);
                    serverList.RemoveAt(availableRowsCount - 1);
                }
            }

            //Move all remaining rows back to the panel
            for (int i = 0; i < serverList.Count; i++)
            {
                rowTransform = serverList[i].transform;

                if (rowTransform.parent != panel)
                {
                    rowTransform.SetParent(panel, false);
                }
            }

        }
        else
        {
            // With no room list at all, every row is recycled.
            for (int i = 0; i < serverList.Count; i++)
            {
                ObjectPoolExtensions.Recycle(serverList[i].gameObject);
            }
            serverList.Clear();
        }

        cooldownPanel.SetActive(false);
        serverListPopulateCooldown = false;

        // The flag cleared above is set again at once by the cooldown, which keeps refreshes
        // blocked for three seconds.
        StartCoroutine(ServerListPopulateCooldownCor());
    }

    IEnumerator ServerListPopulateCooldownCor()
    {
        serverListPopulateCooldown = true;
        float coolDownTime = 0.0f;
        while (coolDownTime < 3.0f)
        {
            coolDownTime += Time.deltaTime;
            yield return null;
        }

        serverListPopulateCooldown = false;
    }

    private void OnDisable()
    {
        // Stops any refresh or cooldown and clears the flag, so the next OnEnable refreshes at
        // once.
        StopAllCoroutines();
        cooldownPanel.SetActive(false);
        serverListPopulateCooldown = false;
    }
}
