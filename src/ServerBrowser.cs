/*
 * Singleton UI for browsing Steam lobbies. UpdateLobbyListUI rebuilds one row per lobby. Selecting
 * a row calls UpdateLobbyPreview, which shows the lobby's metadata and remembers that lobby.
 * JoinSelectedLobby then hands the remembered lobby to SteamManager. Refreshing only forwards the
 * request to SteamManager.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ServerBrowser : MonoBehaviour
{
    public TextMeshProUGUI lobbyTitleText;
    public TextMeshProUGUI lobbyDescriptionText;
    public static ServerBrowser instance;

    public Transform serverListParent;
    public GameObject serverListElement;
    List<GameObject> serverListElements = new List<GameObject>();

    Steamworks.Data.Lobby selectedLobby;
    void Awake()
    {
        if(instance==null)
        {
            instance = this;
        }
        else
        {
            // Destroys only this component, not its GameObject, so a duplicate browser leaves its
            // object in place.
            Destroy(this);
        }
    }

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void UpdateLobbyPreview(Steamworks.Data.Lobby lobby)
    {
        selectedLobby = lobby;
        // The lobby metadata keys "lobby_name" and "lobby_desc" must match the keys used when the
        // lobby's data is set.
        lobbyTitleText.text = lobby.GetData("lobby_name");
        lobbyDescriptionText.text = lobby.GetData("lobby_desc");
    }

    public void RefreshLobbyList()
    {
        SteamManager.Instance.TryRefreshLobbies();
    }

    public void JoinSelectedLobby()
    {
        Debug.Log("Trying to join " + selectedLobby.GetData("lobby_name"));

        SteamManager.Instance.JoinLobby(selectedLobby);
    }

    public void UpdateLobbyListUI(List<Steamworks.Data.Lobby> lobbies)
    {
        // Old rows are destroyed and the list cleared first, so repeated refreshes replace the
        // rows instead of stacking them.
        foreach (var item in serverListElements)
        {
            Destroy(item);
        }
        serverListElements.Clear();

        foreach (var item in lobbies)
        {
            GameObject temp = Instantiate(serverListElement,serverListParent);
            // Each row gets its lobby, its name and a count string such as "3/8" for members over
            // maximum.
            temp.GetComponent<ServerListUIElement>().Init(item,item.GetData("lobby_name"),item.MemberCount + "/" + item.MaxMembers);

            serverListElements.Add(temp);

        }
    }




    
}
