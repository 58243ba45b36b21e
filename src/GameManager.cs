/*
 * Runs a networked match as a scene-wide singleton. It picks a transport and starts hosting or
 * joining, keeps a replicated score-and-gold record per client, and drives either a timed score
 * match or a wave-survival loop from the server's Update. Connection callbacks subscribed in Awake
 * add and remove each client's record and player object on the server, and give the local player
 * its starter inventory. Gold, item drops, deployables, sounds and effects travel from a client
 * through server RPCs, and items and deployables are sent as indices into lists that every peer
 * must hold in the same order. When a match ends by timer or by reaching the victory wave, clients
 * see a win text, and four seconds later the server resets scores, gold, wave and timer and tells
 * every client to respawn.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Netcode.Transports.Facepunch;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = UnityEngine.Random;


public class GameManager : NetworkBehaviour
{
    /// <summary>
    /// Set by the first instance whose Awake runs; other code reaches the manager through this
    /// static field.
    /// </summary>
    public static GameManager instance;

    [Header("Player Settings")]
    public List<GameObject> players;
    public List<PlayerController> pcs;

    public GameObject localPlayer;
    public PlayerController localPC;

    [Header("Managers")]
    public SoundManager soundManager;
    public VFXManager vfxManager;
    public LootManager lootManager;

    [Header("Wave Settings")]
    public WaveManager waveManager;
    /// <summary>
    /// Replicated wave counter written only by the server. It rises by one each time the field is
    /// found empty during a running match, and ResetMatch sets it back to 0.
    /// </summary>
    public NetworkVariable<int> currentWave;

    /// <summary>
    /// Compared against currentWave in StartNextWave. With 5, the counter goes 0→1 and wave 1
    /// spawns, and clearing wave 4 raises it to 5, which calls PlayerWins instead of spawning, so
    /// four waves are fought.
    /// </summary>
    public int victoryWave = 5;
    public float waveDelay;
    /// <summary>
    /// Starts at 0, so the first empty-field frame after the match starts goes below zero at once
    /// and spawns wave 1 without delay. StartNextWave refills it from waveDelay for later waves.
    /// </summary>
    private float waveDelayTimer;
    /// <summary>
    /// Chooses the server loop in Update: true runs the timed score match on curMatchTime, false
    /// runs the wave loop.
    /// </summary>
    public bool disableWaveSpawning;
    private bool isGameFinished;

    [Header("Respawn Settings")]
    public Transform[] respawnPoints;

    [Header("Multiplayer Settings")]
    public float matchTime = 300;
    public NetworkVariable<float> curMatchTime = new NetworkVariable<float>();

    /// <summary>
    /// One entry per connected client, found by clientID rather than by position.
    /// </summary>
    public NetworkList<PlayerMatchInfo> playerMatchInfos;
    public NetworkVariable<bool> matchHasStarted;
    public NetworkVariable<bool> matchOver;

    [Header("UI Settings")]
    public UIManager uiManager;

    [Header("IngameSettings")]
    public SettingsManager settingsManager;
    public bool isEscapeMenuOpen;

    [Header("Weapon Settings")]
    [FormerlySerializedAs("startingAmmo")] public int[] startingAmmos;
    public List<WeaponScriptableObject> starterWeapons;
    public List<WeaponScriptableObject> allWeapons;

    [Header("Utility Settings")]
    public List<UtilityItemSO> allUtilityItems;

    [Header("Deployable Settings")]
    public List<DeployableSO> allDeployables;

    [Header("General Settings")]
    public LayerMask levelLayermask;
    public LayerMask targetAllLayerMask;
    public LayerMask targetEnemiesLayerMask;
    public LayerMask targetPlayerLayerMask;

    [Header("Shop Settings")]
    public float startingGold;
    public bool isShopOpen;
    public ShopManager shopManager;

    [Header("Networking Settings")]
    public bool isUsingSteam;
    public UnityTransport transport;
    public FacepunchTransport fpTransport;

    [Header("Item Settings")]
    public GameObject itemDropPrefab;
    /// <summary>
    /// Positions in this list act as item IDs in DropItemServerRPC, so every peer needs the same
    /// list in the same order.
    /// </summary>
    public List<BaseItemSO> allItems;

    [Header("Physical Shop Settings")]
    public Animator helicopterAnim;
    /// <summary>
    /// Keeps the wave counter from rising on every frame while the field stays empty; set after the
    /// increment and cleared by StartNextWave.
    /// </summary>
    private bool hasWaveTickedOver;

    public UnityEvent gameStarted;


    private void Awake()
    {
        if (instance != null)
        {
            Destroy(this);
        }
        else
        {
            instance = this;
        }

        // Built in Awake, before Start, which may already begin hosting or joining.
        playerMatchInfos = new NetworkList<PlayerMatchInfo>();

        currentWave = new NetworkVariable<int>();

        transport = FindObjectOfType<UnityTransport>();
        uiManager = FindObjectOfType<UIManager>();

        // Subscribed in Awake because Start can call StartSteamHost or StartSteamClient, whose
        // server-start and connection events must already reach these handlers.
        NetworkManager.Singleton.OnClientConnectedCallback += ClientStart;
        NetworkManager.Singleton.OnServerStarted += ServerStarted;
        NetworkManager.Singleton.OnClientDisconnectCallback += ClientDisconnected;
    }

    public override void OnDestroy()
    {
        // The network manager can outlive this scene; a reloaded scene's GameManager subscribes anew
        if (NetworkManager.Singleton != null)
        {
            NetworkManager.Singleton.OnClientConnectedCallback -= ClientStart;
            NetworkManager.Singleton.OnServerStarted -= ServerStarted;
            NetworkManager.Singleton.OnClientDisconnectCallback -= ClientDisconnected;
        }
        base.OnDestroy();
    }

    public PlayerMatchInfo FetchLocalPlayerMatchInfo()
    {
        // Callers must only use this once the local entry exists, since the index helper returns
        // -1 when no entry matches.
        return playerMatchInfos[GetLocalPlayerMatchInfoIndex()];
    }

    public void IncrementScore(int clientID)
    {
        // Bumps every entry whose clientID matches, and logs each entry's score on every call,
        // matching or not.
        for (int i = 0; i < playerMatchInfos.Count; i++)
        {
            if(playerMatchInfos[i].clientID == clientID)
            {
                PlayerMatchInfo values = playerMatchInfos[i];
                values.score++;
                playerMatchInfos[i] = values;
            }
            Debug.Log(playerMatchInfos[i].clientID.ToString() + "'s score is: " + playerMatchInfos[i].score.ToString());
        }
    }

    public void AddGold(int clientID, float gold)
    {
        // An unknown clientID changes nothing; the struct is copied out, changed and written back
        // because NetworkList holds values.
        for (int i = 0; i < playerMatchInfos.Count; i++)
            {
                if(playerMatchInfos[i].clientID == clientID)
                {
                    PlayerMatchInfo values = playerMatchInfos[i];
                    values.gold += gold;
                    playerMatchInfos[i] = values;
                    Debug.Log(playerMatchInfos[i].clientID.ToString() + "'s gold is: " + playerMatchInfos[i].gold.ToString());
            }
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void AddGoldServerRPC(int clientID, float gold)
    {
        AddGold(clientID, gold);
    }

    [ServerRpc(RequireOwnership = false)]
    public void ShareGoldServerRPC(float gold)
    {
        ShareGold(gold);
    }

    // Splits the gold amongst all the players evenly
    public void ShareGold(float gold)
    {
        // Each entry receives gold divided by the entry count, e.g. 90 gold among 3 players gives
        // 30 each; AddGold does not change the count, so every share is equal.
        for (int i = 0; i < playerMatchInfos.Count; i++)
        {
            AddGold(playerMatchInfos[i].clientID, gold/playerMatchInfos.Count);
        }
    }


    private void ClientStart(ulong playerID)
    {
        // On the server each connection gets a record with startingGold, score 0 and nicknameCode
        // -1, and the client's player object is looked up in ConnectedClients.
        if (IsServer)
        {
            PlayerMatchInfo tempPMI = new PlayerMatchInfo();
            tempPMI.gold = startingGold;
            tempPMI.score = 0;
            tempPMI.clientID = (int)playerID;
            tempPMI.nicknameCode = -1;

            playerMatchInfos.Add(tempPMI);

            players.Add(NetworkManager.Singleton.ConnectedClients[playerID].PlayerObject.gameObject);
            pcs.Add(NetworkManager.Singleton.ConnectedClients[playerID].PlayerObject.gameObject.GetComponent<PlayerController>());
        }

        // Runs the local setup once per instance, on the first connect event this peer sees; on a
        // host that is the host's own client connecting.
        if (localPlayer == null)
        {
            localPC = NetworkManager.Singleton.LocalClient.PlayerObject.GetComponent<PlayerController>();
            localPlayer = localPC.gameObject;

            GiveStarterInventory();

            gameStarted.Invoke();
        }
    }

    private void ClientDisconnected(ulong playerID)
    {
        if (IsServer)
        {
            // Null entries for destroyed objects are removed first, so the owner checks below do
            // not touch destroyed objects; each loop removes only the first match and breaks,
            // since a List cannot keep being enumerated after Remove.
            pcs.RemoveAll(item => item == null);

            foreach (PlayerController item in pcs)
            {
                if (item.OwnerClientId == playerID)
                {
                    pcs.Remove(item);
                    break;
                }
            }

            players.RemoveAll(item => item == null);

            foreach (GameObject item in players)
            {
                if (item.GetComponent<NetworkObject>().OwnerClientId == playerID)
                {
                    players.Remove(item);
                    break;
                }
            }

            // Remove finds the entry by PlayerMatchInfo.Equals, which compares all four fields.
            foreach (PlayerMatchInfo info in playerMatchInfos)
            {
                if(info.clientID == (int)playerID)
                {
                    playerMatchInfos.Remove(info);
                    break;
                }
            }
        }
    }

    void ServerStarted()
    {
        // Starts the match clock and flags as soon as this peer begins serving.
        curMatchTime.Value = matchTime;
        matchOver.Value = false;
        matchHasStarted.Value = true;
    }

    private void Start()
    {
        settingsManager.LoadSettings();
        // Inside a Steam lobby the lobby owner hosts and everyone else connects to the owner's
        // SteamId.
        if (SteamClient.IsValid)
        {
            if (SteamManager.Instance.curLobby.Owner.Id == SteamClient.SteamId)
            {
                StartSteamHost();
            }
            else
            {
                StartSteamClient();
            }
        }
    }

    private void Update()
    {
        // Escape closes an open shop first; otherwise it toggles the escape menu.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (isShopOpen)
            {
                uiManager.CloseShop();
            }
            else
            {
                if (isEscapeMenuOpen)
                {
                    uiManager.CloseEscapeMenu();
                }
                else
                {
                    uiManager.OpenEscapeMenu();
                }
            }
        }

        if (Input.GetKeyDown(KeyCode.B))
        {
            if (isShopOpen)
            {
                uiManager.CloseShop();
            }
            else
            {
                uiManager.OpenShop();
            }
        }

        // H and J start a plain UTP host, or join one at the loopback address, without Steam.
        if (Input.GetKeyDown(KeyCode.H))
        {
            HostGame();
        }

        if(Input.GetKeyDown(KeyCode.J))
        {
            JoinGame("127.0.0.1");
        }

        // Sends 20% of the local gold for redistribution, e.g. 100 gold sends 20; the -1 check
        // skips the key until this client has a record.
        if(Input.GetKeyDown(KeyCode.C) && GetLocalPlayerMatchInfoIndex() != -1)
        {
            GiveMoneyServerRPC(NetworkManager.Singleton.LocalClientId, playerMatchInfos[GetLocalPlayerMatchInfoIndex()].gold * 0.2f);
        }

        // For some reason, I cannot call it from anywhere else but here
        if (IsServer && disableWaveSpawning)
        {
            // Timed mode: only the server counts the clock down, and MatchOver runs once because
            // it sets matchOver, which fails this check on later frames.
            curMatchTime.Value -= Time.deltaTime;
            

            if (curMatchTime.Value <= 0 && matchHasStarted.Value && !matchOver.Value)
            {
                MatchOver();
            }
        }

        // Checks if there are enemies left, if no, starts the next wave as the server
        if (IsServer && !disableWaveSpawning && FindObjectOfType<EnemyController>() == null && !matchOver.Value && matchHasStarted.Value)
        {
            // The first frame with no enemies raises the wave counter once and sends the
            // helicopter up.
            if(!hasWaveTickedOver)
            {
                currentWave.Value++;
                hasWaveTickedOver = true;
                // Move the helicopter up
                if(helicopterAnim != null)
                    helicopterAnim.SetBool("AtMap", true);
            }

            waveDelayTimer -= Time.deltaTime;
            
            if (!uiManager.waveSkipHint.enabled)
            {
                uiManager.waveSkipHint.enabled = true;
            }

            // The G check runs only in the server's Update, so only the host's key press skips the
            // delay.
            if (waveDelayTimer < 0 || Input.GetKeyDown(KeyCode.G))
            {
                StartNextWave();
            }
        }
    }

    // Directly gives the item to the person, even if its local
    public bool GiveItemLocal(BaseItemSO item)
    {
        // Give weapon to player
        if (item.itemType == BaseItemSO.ItemType.Weapon)
        {
            // A full weapon set refuses the item and plays the cancel sound only locally.
            if(localPC.ActiveWeaponCount() == localPC.pwc.maxWeaponCount)
            {
                PlaySound("cancel", Vector3.zero, false);
                return false;
            }
            
            for (int i = 0; i < localPC.weapons.Count; i++)
            {
                // If slot is empty or the weapon inside is null
                if(localPC.weapons[i] == null)
                {
                    // Set the slot to the item
                    localPC.weapons[i] = (WeaponScriptableObject)item;
                    // Change to the weapon they just got
                    localPC.pwc.ChangeWeapon(instance.localPC.pwc.curWeaponIndex);

                    // Only the first empty slot is filled; ChangeWeapon is called with the current
                    // index.
                    break;
                }
            }
        }

        if (item.itemType == BaseItemSO.ItemType.UtilityItem)
        {
            UtilityItemSO utility = (UtilityItemSO)item;
            instance.localPC.utilityItems.Add(utility);
            // Max health rises even for auto-consumed items, since the gain is applied before
            // ConsumeUtility.
            localPC.maxHealth += utility.maxHealthGain;

            if(utility.autoConsume)
            {
                instance.localPC.ConsumeUtility(utility);
            }
        }

        if (item.itemType == BaseItemSO.ItemType.Deployable)
        {
            instance.localPC.deployables.Add((DeployableSO) item);
        }

        // Any result other than a refused weapon returns true, including item types no branch
        // handles.
        return true;
    }
    
    public void DropItem(BaseItemSO item, Vector3 pos)
    {
        // The item travels as its index in allItems.
        DropItemServerRPC(pos, allItems.IndexOf(item));
    }

    [ServerRpc(RequireOwnership = false)]
    public void DropItemServerRPC(Vector3 pos, int itemID)
    {
        GameObject go = SpawnGameObject(itemDropPrefab, pos);
        // The server spawns a pickup for all clients and sets it up with the item looked up by
        // that index.
        go.GetComponent<Pickup>().Init(allItems[itemID]);
    }

    public GameObject SpawnGameObject(GameObject obj, Vector3 pos)
    {
         GameObject spawnedObj = Instantiate(obj, pos, quaternion.identity);
        // Spawn(false) sets destroyWithScene to false; it must run on the server.
        spawnedObj.GetComponent<NetworkObject>().Spawn(false);

        return spawnedObj;
    }

    [ServerRpc(RequireOwnership = false)]
    public void GiveMoneyServerRPC(ulong origin, float quantity)
    {
        for (int i = 0; i < playerMatchInfos.Count; i++)
        {
            if (playerMatchInfos[i].clientID == (int)origin)
            {
                PlayerMatchInfo spent = playerMatchInfos[i];
                spent.gold -= quantity;

                playerMatchInfos[i] = spent;
            }
            else
            {
                PlayerMatchInfo gained = playerMatchInfos[i];
                gained.gold += quantity / (playerMatchInfos.Count - 1);

                playerMatchInfos[i] = gained;
            }
        }
    }

    private void MatchOver()
    {
        matchOver.Value = true;

        // Starting at -1 lets a score of 0 win; the strict comparison gives ties to the earlier
        // entry; an empty list leaves -1 in the text.
        int highestScore = -1;
        int winnerClientID = -1;

        for (int i = 0; i < playerMatchInfos.Count; i++)
        {
            if(highestScore < playerMatchInfos[i].score)
            {
                highestScore = playerMatchInfos[i].score;
                winnerClientID = playerMatchInfos[i].clientID;
            }
        }

        CloseMatchClientRPC("Player_" + winnerClientID.ToString() + " Wins!");
        // Gives clients four seconds to show the result before the reset.
        Invoke(nameof(ResetMatch), 4f);
    }

    public void HostGame()
    {
        isUsingSteam = false;
        // The transport must be assigned before StartHost, since it replaces the Facepunch
        // transport a Steam session may have set.
        NetworkManager.Singleton.NetworkConfig.NetworkTransport = FindObjectOfType<UnityTransport>();
        NetworkManager.Singleton.StartHost();
    }

    public void JoinGame(string ip)
    {
        isUsingSteam = false;
        // Connects on port 7777 at the given address.
        instance.transport.SetConnectionData(ip, 7777);
        NetworkManager.Singleton.NetworkConfig.NetworkTransport = FindObjectOfType<UnityTransport>();
        NetworkManager.Singleton.StartClient();
    }

    public void StartSteamHost()
    {
        isUsingSteam = true;
        fpTransport = FindObjectOfType<FacepunchTransport>();
        NetworkManager.Singleton.NetworkConfig.NetworkTransport = fpTransport;
        NetworkManager.Singleton.StartHost();
    }

    public void StartSteamClient()
    {
        isUsingSteam = true;
        fpTransport = FindObjectOfType<FacepunchTransport>();
        // The client connects to the lobby owner, matching the host chosen in Start.
        fpTransport.targetSteamId = SteamManager.Instance.curLobby.Owner.Id;
        NetworkManager.Singleton.NetworkConfig.NetworkTransport = fpTransport;
        NetworkManager.Singleton.StartClient();
    }

    public int GetLocalPlayerMatchInfoIndex()
    {
        // Linear search by clientID; IndexOf then finds the first entry equal by value, and
        // entries with different clientIDs are never equal.
        foreach (PlayerMatchInfo item in playerMatchInfos)
        {
            if(item.clientID == (int)NetworkManager.Singleton.LocalClientId)
            {
                return playerMatchInfos.IndexOf(item);
            }
        }
        return -1;
    }

    [ClientRpc]
    void CloseMatchClientRPC(string winnerText)
    {
        uiManager.SetWinText(winnerText);
    }

    [ClientRpc]
    void StartMatchClientRPC()
    {
        // Each client respawns itself, which restores starter inventory locally and asks the
        // server to restore health.
        RespawnPlayer();

        uiManager.winText.SetActive(false);
    }

    public void ResetMatch()
    {
        // Runs on the server through Invoke; curMatchTime, wave and flags go back to their start
        // values so either match mode begins again.
        curMatchTime.Value = matchTime;
        currentWave.Value = 0;

        matchOver.Value = false;
        matchHasStarted.Value = true;

        //Makes all the scores and money stats revert to default
        for (int i = 0; i < playerMatchInfos.Count; i++)
        {
            PlayerMatchInfo temp = playerMatchInfos[i];
            temp.score = 0;
            temp.gold = startingGold;

            playerMatchInfos[i] = temp;
        }
        StartMatchClientRPC();
    }

    public void PlaySound(string soundID, Vector3 pos, bool propagate = true, float delay = 0f)
    {
        // Plays locally right away; the RPC round trip only serves the other peers.
        soundManager.PlaySound(soundID, pos, delay);
        if (propagate)
        {
            // The sender's ID travels with the sound so the client RPC can skip the peer that
            // already played it.
            SpawnSoundServerRPC(soundID, pos, NetworkManager.Singleton.LocalClientId, delay);
        }
    }

    // Telling the server to spawn the sound for the other players
    [ServerRpc(RequireOwnership = false)]
    void SpawnSoundServerRPC(string soundID, Vector3 pos, ulong originID, float delay = 0f)
    {
        SpawnSoundClientRPC(soundID, pos, originID, delay);
    }

    // Actually propagating the sound to all the other clients
    [ClientRpc]
    void SpawnSoundClientRPC(string soundID, Vector3 pos, ulong originID, float delay = 0f)
    {
        // The originating peer already heard the sound in PlaySound, and replaying with propagate
        // false ends the chain with no further RPC.
        if (originID == NetworkManager.Singleton.LocalClientId)
        {
            return;
        }

        PlaySound(soundID, pos, false, delay);
    }

    [ClientRpc]
    public void SpawnSoundTargetedClientRPC(string soundID, Vector3 pos, ulong targetID, float delay = 0f)
    {
        // Only the named client plays the sound.
        if (targetID != NetworkManager.Singleton.LocalClientId)
        {
            return;
        }

        PlaySound(soundID, pos, false, delay);
    }

    public void SpawnEffect(string vfxId, Vector3 pos, bool propagate = true)
    {
        // Same path as PlaySound: spawn locally, then relay through the server to every other
        // client.
        vfxManager.SpawnEffect(vfxId, pos);

        if (propagate)
        {
            SpawnEffectServerRPC(vfxId, pos, NetworkManager.Singleton.LocalClientId);
        }
    }

    [ServerRpc(RequireOwnership = false)]
    void SpawnEffectServerRPC(string vfxId, Vector3 pos, ulong originID)
    {
        SpawnEffectClientRPC(vfxId, pos, originID);
    }

    // Actually propagating the effect to all the other clients
    [ClientRpc]
    void SpawnEffectClientRPC(string vfxId, Vector3 pos, ulong originID)
    {
        // Skips the origin, which already spawned the effect.
        if (originID == NetworkManager.Singleton.LocalClientId)
        {
            return;
        }

        SpawnEffect(vfxId, pos, false);
    }

    [ClientRpc]
    public void SpawnEffectTargetedClientRPC(string vfxId, Vector3 pos, ulong targetID)
    {
        if (targetID != NetworkManager.Singleton.LocalClientId)
        {
            return;
        }

        SpawnEffect(vfxId, pos, false);
    }

    // Ticks up the wave count and spawns in the next wave when there are no more enemies
    void StartNextWave()
    {
        // Move the helicopter down 
        if (helicopterAnim != null)
            helicopterAnim.SetBool("AtMap", false);
        // Resets the empty-field cycle: the next cleared field raises the wave once more and waits
        // a full waveDelay.
        hasWaveTickedOver = false;
        waveDelayTimer = waveDelay;
        uiManager.waveSkipHint.enabled = false;

        // If game is over (player won), do gameover;

        if (currentWave.Value == victoryWave)
        {
            uiManager.waveCounterUI.text = "";
            
            PlayerWins();
        }
        // Else, spawn the wave
        else
        {
            SpawnWave();
        }
    }

    // Close the match and show a win, then restart the game
    void PlayerWins()
    {
        uiManager.SetWinText("You Win!");
        matchOver.Value = true;
        CloseMatchClientRPC("You Win!");
        Invoke(nameof(ResetMatch), 4f);
    }

    // When losing or when quitting out, go back to menu
    void GoToMenu()
    {
        // Scene with build index 0.
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
    }

    // Spawns in a wave with different difficulty stats based on the current wave number
    void SpawnWave()
    {
        // The wave number is passed on so that wave's difficulty comes from it.
        waveManager.SpawnWave(currentWave.Value);
    }

    public void GiveStarterInventory()
    {
        for (int i = 0; i < startingAmmos.Length; i++)
        {
            // Casting i to WeaponType pairs array positions with enum values.
            localPC.ammo[(WeaponScriptableObject.WeaponType)i] = startingAmmos[i];
        }

        for (int i = 0; i < starterWeapons.Count; i++)
        {
            // Writes by index, so localPC.weapons must already have at least as many slots as
            // starterWeapons.
            localPC.weapons[i] = starterWeapons[i];
        }
    }

    public void RespawnPlayer()
    {
        // Give player their starter ammo and inventory again
        GiveStarterInventory();

        // Inventory is reset locally; health is owned by the server, so that goes through the RPC.
        RespawnPlayerServerRPC(localPC.OwnerClientId);
    }

    [ServerRpc(RequireOwnership = false)]
    void RespawnPlayerServerRPC(ulong playerID)
    {
        PlayerController respawningPlayer = NetworkManager.Singleton.ConnectedClients[playerID].PlayerObject.GetComponent<PlayerController>();
        // Health is restored from the player's maxHealth, which includes gains from utility items.
        respawningPlayer.health.Value = respawningPlayer.maxHealth;

        PlayerMatchInfo pmi = playerMatchInfos[(int)playerID];
        playerMatchInfos[(int)playerID] = pmi;
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void LeaveMatch()
    {
        // The network session is shut down before the menu scene loads.
        NetworkManager.Singleton.Shutdown();
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
    }

    public void DeployDeployable(DeployableSO deployable, Vector3 pos)
    {
        // Deployables travel as indices into allDeployables, so every peer must hold the same list
        // in the same order.
        DeployDeployableServerRPC(allDeployables.IndexOf(deployable), pos);
    }

    [ServerRpc(RequireOwnership = false)]
    void DeployDeployableServerRPC(int deployableIndex, Vector3 pos)
    {
        // Spawn the deployable at the server
        DeployableSO deployableObj = allDeployables[deployableIndex];
        // Spawned on the server so every client receives the object.
        Instantiate(deployableObj.deployablePrefab, pos, quaternion.identity).GetComponent<NetworkObject>().Spawn(false);
    }

    public struct PlayerMatchInfo : INetworkSerializable, IEquatable<PlayerMatchInfo>
    {
        public int nicknameCode;
        public int score;
        public int clientID;
        public float gold;

        // The NetworkList requires an IEquatable implemented this way so it can test for equality
        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            // One method both writes and reads through ref, so the field order here fixes the wire
            // layout on both ends.
            serializer.SerializeValue(ref nicknameCode);
            serializer.SerializeValue(ref score);
            serializer.SerializeValue(ref clientID);
            serializer.SerializeValue(ref gold);
        }

        public bool Equals(PlayerMatchInfo other)
        {
            // All fields must match, gold exactly as a float, so two records differ if any value
            // differs.
            return nicknameCode == other.nicknameCode && score == other.score && clientID == other.clientID && gold == other.gold;
        }

        // Equals(object) and GetHashCode are overridden to make the compiler not yell at us
        public override bool Equals(object obj)
        {
            if (obj is PlayerMatchInfo)
            {
                PlayerMatchInfo pmi = (PlayerMatchInfo)obj;
                return Equals(pmi);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Combines the same four fields Equals compares, so equal records hash alike.
            return HashCode.Combine(nicknameCode, score, clientID, gold);
        }
    }
}
