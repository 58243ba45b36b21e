/*
 * Keeps a single Steam client session across scene loads: the first instance initialises the
 * client, and later copies destroy themselves. It creates public lobbies and then loads scene 1,
 * fetches up to 20 lobbies for the server browser, and joins a chosen lobby before loading scene 1
 * two seconds later. Update pumps Steam callbacks, and the active instance shuts the client down
 * once on its first disable, destroy or quit.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using TMPro;
using System.Threading.Tasks;
using Steamworks;
using Steamworks.Data;
using System.Linq;
using System.Collections.Concurrent;
using UnityEngine.SceneManagement;

public class SteamManager : MonoBehaviour
{
    public TextMeshProUGUI steamFailText;

    public static SteamManager Instance; 

    public bool isInitialised = false;

    public List<Lobby> lobbies;

    // current lobby you are in 
    public Lobby curLobby;

    // just to keep hold of the public multiplayer lobby
    Lobby hostedMultiplayerLobby;

    static uint gameAppId = 480; 

    bool applicationHasQuit;

    bool isActiveInstance = false;


    public void Awake()
    {
        if (Instance == null)
        {
            // only one instance
            DontDestroyOnLoad(gameObject); // no destroy in offline <-> online loads
            Instance = this;
            isActiveInstance = true;

            try
            {
                // Any failure, including an invalid client, ends in the catch; steamFailText then
                // stays enabled and isInitialised stays false.
                SteamClient.Init(gameAppId, true);

                if (!SteamClient.IsValid)
                {
                    Debug.Log("Steam client not valid");
                    throw new System.Exception();
                }

                

                isInitialised = true;

                lobbies = new List<Lobby>();
                Debug.Log("Steam initialized: " + SteamClient.Name);
                steamFailText.enabled = false;
                
            }
            catch (System.Exception e)
            {
                
                Debug.Log("Error connecting to Steam");
                Debug.Log(e);

            }
        }
        else if (Instance != this)
        {
            // Duplicate instances remove themselves, so only the first persists.
            Destroy(gameObject);
        }
    }

    void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }


    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
    }

    private void Start()
    {
        SteamMatchmaking.OnLobbyMemberJoined += OnLobbyMemberJoinedCallback;
    }

    public void TryCreateLobby()
    {
        // The returned task is not awaited.
        CreateLobby();
    }

    public async Task<bool> CreateLobby()
    {
        try
        {
            // The lobby is requested with a limit of 2 members, then MaxMembers is set to 10
            // below.
            var createLobbyOutput = await SteamMatchmaking.CreateLobbyAsync(2);
            
            if (!createLobbyOutput.HasValue)
            {
                Debug.Log("Lobby created but not correctly instantiated");
                throw new System.Exception();
            }

            hostedMultiplayerLobby = createLobbyOutput.Value;
            hostedMultiplayerLobby.SetPublic();
            hostedMultiplayerLobby.SetJoinable(true);
            hostedMultiplayerLobby.MaxMembers = 10;
            hostedMultiplayerLobby.SetData("lobby_name", SteamClient.Name + "'s lobby");
            hostedMultiplayerLobby.SetData("lobby_desc", "Started at " + DateTime.Now.ToString());

            curLobby = hostedMultiplayerLobby;
            Debug.Log("Successfully made lobby " + curLobby.Id);

            // The creator loads scene 1 straight away.
            SceneManager.LoadScene(1);

            return true;
        }
        catch (System.Exception e)
        {
            Debug.Log("Failed to create multiplayer lobby");
            Debug.Log(e);
            return false;
        }
    }

    public async void TryRefreshLobbies()
    {
        var found = await RefreshMultiplayerLobbies();
        
        if (found) 
        {
            ServerBrowser.instance.UpdateLobbyListUI(lobbies);
        }

    }

    public async void JoinLobby(Lobby lobby)
    {
        // curLobby changes only after a successful join.
        if (await lobby.Join() != RoomEnter.Success)
        {
            Debug.Log("Failed to join lobby");
            return;
        }
        curLobby = lobby;

        // the lobby id updates asynchronously, so wait before joining
        Invoke(nameof(TryJoinGame), 2f);
    }

    void TryJoinGame()
    {
        Debug.Log(curLobby.Owner.Id);
        SceneManager.LoadScene(1);
    }

    public async Task<bool> RefreshMultiplayerLobbies()
    {
        try
        {
            // The list is cleared before the request, so after an error it stays empty.
            lobbies.Clear();
            Lobby[] lobbiesFound;

            lobbiesFound = await SteamMatchmaking.LobbyList
                .WithMaxResults(20)
                .RequestAsync();

            // A null result still counts as success, leaving the list empty.
            if (lobbiesFound != null)
            {
                // any that have come by the end of the action!
                foreach (Lobby l in lobbiesFound.ToList())
                {
                    lobbies.Add(l);
                    string lobbyName = l.GetData("lobby_name");

                    Debug.Log("Found " + lobbyName + " with " + l.MemberCount + " people present");
                }
            }

            return true;
        }
        catch (Exception e)
        {
            Debug.Log(e);
            Debug.Log("Error fetching multiplayer lobbies");
            return false;
        }
    }

    private void OnLobbyMemberJoinedCallback(Lobby lobby, Friend friend)
    {
        Debug.Log("someone joined lobby");
    }


    void Update()
    {
        // Steam callbacks, including the member-joined handler, fire only when pumped here each
        // frame.
        SteamClient.RunCallbacks();
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        // Only the instance that initialised the client shuts it down.
        if (!isActiveInstance) return;
        
        gameCleanup();
    }

    private void OnDestroy()
    {
        SteamMatchmaking.OnLobbyMemberJoined -= OnLobbyMemberJoinedCallback;
        if (!isActiveInstance) return;
        
        gameCleanup();
    }

    private void OnApplicationQuit()
    {
        if (!isActiveInstance) return;
        
        gameCleanup();
    }

    private void gameCleanup()
    {
        // applicationHasQuit makes the shutdown run once, whichever of the three events comes
        // first.
        if (!applicationHasQuit)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;

            applicationHasQuit = true;
            SteamClient.Shutdown();
        }
    }
}
