/*
 * One row in the server list. Init stores its lobby and fills the name and player-count labels.
 * SelectThis sends the stored lobby to the ServerBrowser singleton's preview.
 */
using Steamworks.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ServerListUIElement : MonoBehaviour
{
    public TextMeshProUGUI serverTitle;
    public TextMeshProUGUI serverPlayerCount;

    Steamworks.Data.Lobby lobby;

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void Init(Steamworks.Data.Lobby _lobby, string serverName, string playerCount)
    {
        lobby = _lobby;

        serverTitle.text = serverName;
        serverPlayerCount.text = playerCount;
    }

    public void SelectThis()
    {
        // Relies on ServerBrowser.instance having been set in that browser's Awake.
        ServerBrowser.instance.UpdateLobbyPreview(lobby);
    }
}
