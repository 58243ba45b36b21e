/*
 * Builds the menu and game scenes in code and registers them as build indices 0 and 1, so
 * SceneManager.LoadScene can create them by number. Small helpers make named objects under a
 * parent, add a UI component, or set non-public fields by reflection. Reusable templates, such as
 * the player, zombie, pickups and shop listing, go under a Prefabs root that is switched off, so
 * copies are made from them while the originals stay inactive. Game builds assets, templates, the
 * network manager, UI, shop, managers and world objects and wires them onto GameManager. Its pvp
 * flag is used only to turn off wave spawning.
 */
using System.Collections.Generic;
using System.Reflection;
using Netcode.Transports.Facepunch;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Components;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations.Rigging;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// What the engine would load from the project's scenes and assets: the menu (build index 0) and the game (1),
/// set up in code with the values an inspector would hold. Only what the scripts read.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// These numbers serve both as GameObject.layer values and as bit positions in GameManager's
    /// layer masks, so changing one changes which objects the player and enemy masks select.
    /// </summary>
    public const int PlayerLayer = 6, EnemyLayer = 7;

    public static void Register(bool pvp)
    {
        Engine.RegisterScene(0, Menu);
        // The lambda captures pvp, so every load of scene 1 builds the game in the mode chosen at
        // start.
        Engine.RegisterScene(1, () => Game(pvp));
    }

    static GameObject Make(string name, Transform parent = null, Vector3 position = default)
    {
        var go = new GameObject(name);
        // The parent is set with worldPositionStays false and then localPosition is set, so
        // position is relative to the parent, or in world space when parent is null.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        return go;
    }

    static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        TextMeshProUGUI t = Make(name, parent).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    static Button Button(string name, Transform parent, UnityAction onClick)
    {
        Button b = Make(name, parent).AddComponent<Button>();
        b.onClick.AddListener(onClick);
        return b;
    }

    static Image Image(string name, Transform parent, Color color)
    {
        Image image = Make(name, parent).AddComponent<Image>();
        image.color = color;
        return image;
    }

    static RectTransform Bar(string name, Transform parent)
    {
        // The bar is sized 100 by 100, which Program.Screen prints as 'size 100 x 100'.
        RectTransform bar = Make(name, parent).AddComponent<RectTransform>();
        bar.sizeDelta = new Vector2(100, 100);
        return bar;
    }

    /// <summary>
    /// Sets a non-public instance field by exact name. A misspelled name makes GetField return null
    /// and SetValue throw, so the scene fails to build.
    /// </summary>
    static void SetPrivate(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    static GameObject Prefabs()
    {
        GameObject prefabs = Make("Prefabs");
        // Deactivating this root makes everything under it inactive in the hierarchy. Program's
        // Active, click, set and Screen all skip it, and its templates take part only through
        // copies.
        prefabs.SetActive(false);
        return prefabs;
    }

    static void Menu()
    {
        Transform prefabs = Prefabs().transform;
        Transform canvas = Make("Menu").transform;

        // SteamManager and MainMenuManager share one object, and the buttons below call their
        // methods directly through onClick.
        GameObject steam = Make("SteamManager");
        SteamManager steamManager = steam.AddComponent<SteamManager>();
        steamManager.steamFailText = Text("SteamFailText", canvas, "Steam is not running");
        MainMenuManager menu = steam.AddComponent<MainMenuManager>();
        menu.ipField = Make("IP", canvas).AddComponent<TMP_InputField>();
        menu.nicknameField = Make("Nickname", canvas).AddComponent<TMP_InputField>();
        // Buttons are named by their label, so Program's click command finds them by object name,
        // for example 'click Create Lobby'.
        Button("Host", canvas, menu.HostServer);
        Button("Join", canvas, menu.JoinServer);
        Button("Play", canvas, menu.GoToGame);
        Button("Create Lobby", canvas, steamManager.TryCreateLobby);

        // The server-list row template lives under the inactive Prefabs root, and its own Button
        // calls SelectThis on the same row.
        GameObject element = Make("ServerListElement", prefabs);
        ServerListUIElement row = element.AddComponent<ServerListUIElement>();
        element.AddComponent<Button>().onClick.AddListener(row.SelectThis);
        row.serverTitle = Text("ServerTitle", element.transform);
        row.serverPlayerCount = Text("PlayerCount", element.transform);

        ServerBrowser browser = Make("ServerBrowser", canvas).AddComponent<ServerBrowser>();
        browser.lobbyTitleText = Text("LobbyTitle", browser.transform);
        browser.lobbyDescriptionText = Text("LobbyDescription", browser.transform);
        browser.serverListParent = Make("ServerList", browser.transform).transform;
        browser.serverListElement = element;
        Button("Refresh", browser.transform, browser.RefreshLobbyList);
        Button("Join Lobby", browser.transform, browser.JoinSelectedLobby);

        DropdownSample sample = Make("DropdownSample", canvas).AddComponent<DropdownSample>();
        // DropdownSample keeps these references in private fields, so they are set by reflection
        // and the field names must match exactly.
        SetPrivate(sample, "text", Text("DropdownResult", sample.transform));
        SetPrivate(sample, "dropdownWithoutPlaceholder", Make("Dropdown", sample.transform).AddComponent<TMP_Dropdown>());
        TMP_Dropdown withPlaceholder = Make("DropdownWithPlaceholder", sample.transform).AddComponent<TMP_Dropdown>();
        // This dropdown starts at -1 while the other keeps its default, and Screen shows it as
        // 'option -1'.
        withPlaceholder.value = -1;
        SetPrivate(sample, "dropdownWithPlaceholder", withPlaceholder);
        Button("Submit", sample.transform, sample.OnButtonClick);
    }

    static T Asset<T>(string name) where T : ScriptableObject, new()
    {
        // ScriptableObject.CreateInstance is how such assets are made at run time, and the name is
        // set to the display name passed in.
        T asset = ScriptableObject.CreateInstance<T>();
        asset.name = name;
        return asset;
    }

    static WeaponScriptableObject Weapon(string name, float value, WeaponScriptableObject.WeaponType type, WeightClass weight, Transform prefabs)
    {
        WeaponScriptableObject weapon = Asset<WeaponScriptableObject>(name);
        weapon.itemName = name;
        weapon.value = value;
        weapon.itemType = BaseItemSO.ItemType.Weapon;
        weapon.weaponType = type;
        weapon.weightClass = weight;
        // Each weapon gets its own empty model template under Prefabs, named with a Model suffix,
        // for example 'PistolModel'.
        weapon.gunPrefab = Make(name + "Model", prefabs);
        return weapon;
    }

    static Animator.State State(string trigger, string tag, float length, string eventMethod = null, float eventTime = 0f)
    {
        var state = new Animator.State { trigger = trigger, tag = tag, length = length };
        // An event calls the named method at eventTime into a state lasting length, for example
        // Fire at 0.2 of a 0.5 melee state.
        if (eventMethod != null) state.events.Add(new Animator.AnimationEvent { time = eventTime, functionName = eventMethod });
        return state;
    }

    static Rigidbody Bone(string name, Transform parent, Vector3 position, Vector3 size, int layer, string tag = "Untagged")
    {
        GameObject bone = Make(name, parent, position);
        bone.layer = layer;
        bone.tag = tag;
        // Each bone is kinematic and has gravity off, so physics leaves it where it is placed. Its
        // collider carries the given layer and tag, 'Head' for heads.
        bone.AddComponent<BoxCollider>().size = size;
        Rigidbody rb = bone.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        rb.useGravity = false;
        return rb;
    }

    static GameObject Player(Transform prefabs, GameObject muzzleFlash)
    {
        GameObject player = Make("Player", prefabs);
        // The tag and layer set on the root template carry over to each copy made from it.
        player.tag = "Player";
        player.layer = PlayerLayer;
        PlayerController pc = player.AddComponent<PlayerController>();
        PlayerMovementController pmc = player.AddComponent<PlayerMovementController>();
        PlayerWeaponController pwc = player.AddComponent<PlayerWeaponController>();
        player.AddComponent<CharacterController>().center = new Vector3(0, 1, 0);
        // PlayerInput starts disabled on the template. Program's input command sends only to
        // enabled PlayerInputs, so it reaches none until a script enables one.
        player.AddComponent<PlayerInput>().enabled = false;
        player.AddComponent<NetworkObject>();
        pc.anim = player.AddComponent<Animator>();
        pc.anim.states.Add(State("Reload", "Reloading", 1f));
        pc.anim.states.Add(State("MeleeAttack", "Attack", 0.5f, "Fire", 0.2f));

        pc.maxStamina = 3f;
        pc.staminaRegen = 1f;
        pc.staminaRegenCooldown = 1f;
        pc.fovSmoothing = 0.002f;
        pc.fov = 90f;
        // Three null entries make three weapon slots, the same count as the three WeaponSlotUI
        // rows built in the shop.
        pc.weapons.AddRange(new WeaponScriptableObject[3]);
        pc.armMesh = new Mesh();

        // The camera holder sits 1.8 above the player's origin, and Program.Aim measures its
        // direction from this point.
        GameObject cameraHolder = Make("CameraHolder", player.transform, new Vector3(0, 1.8f, 0));
        // PlayerController and PlayerMovementController share one holder transform, so turning it
        // turns the view for both.
        pc.cameraHolder = pmc.cameraHolder = cameraHolder.transform;
        pmc.cam = cameraHolder.AddComponent<Camera>();
        pmc.cam.fieldOfView = pc.fov;
        cameraHolder.AddComponent<AudioListener>();
        // The shoot point is a child of the camera holder, 0.2 below and 0.8 ahead, so it follows
        // the view as it turns.
        pwc.shootPoint = Make("ShootPoint", cameraHolder.transform, new Vector3(0, -0.2f, 0.8f)).transform;

        pwc.gunRigParent = Make("GunRig", player.transform).transform;
        // The rig, scope parent and gun holder are nested, so moving the rig or the scope parent
        // carries the held gun with it.
        pwc.scopeParent = Make("ScopeParent", pwc.gunRigParent).transform;
        pwc.gunHolder = Make("GunHolder", pwc.scopeParent).transform;
        pwc.muzzleFlashEffect = muzzleFlash;

        GameObject thirdPerson = Make("ThirdPerson", player.transform);
        pc.thirdPersonParent = thirdPerson.transform;
        thirdPerson.AddComponent<Animator>();
        pc.rc = thirdPerson.AddComponent<RagdollController>();
        // The body box spans 0 to 1.5 up and the head box 1.5 to 2.0: centres 0.75 and 1.75,
        // heights 1.5 and 0.5. Both sit under ThirdPerson on the player layer.
        Bone("Body", thirdPerson.transform, new Vector3(0, 0.75f, 0), new Vector3(0.8f, 1.5f, 0.8f), PlayerLayer).gameObject.AddComponent<SkinnedMeshRenderer>();
        Bone("Head", thirdPerson.transform, new Vector3(0, 1.75f, 0), new Vector3(0.5f, 0.5f, 0.5f), PlayerLayer, "Head");
        pc.leftHandIK = Make("LeftHandIK", player.transform).AddComponent<ChainIKConstraint>();

        GameObject slide = Make("SlideEffect", player.transform);
        pmc.slideEffect = slide.AddComponent<ParticleSystem>();
        pmc.slideSoundEffect = slide.AddComponent<AudioSource>();
        pmc.SlideParent = Make("SlideParent", player.transform).transform;
        pmc.slideDecay = 1f;
        pmc.slideLinearFalloff = 2f;
        pmc.slideExponentialFalloff = 1f;
        return player;
    }

    static GameObject Zombie(Transform prefabs)
    {
        GameObject zombie = Make("Zombie", prefabs);
        // The Enemy tag and layer 7 on the template put every copy inside targetEnemiesLayerMask
        // (bit 7).
        zombie.tag = "Enemy";
        zombie.layer = EnemyLayer;
        EnemyController enemy = zombie.AddComponent<EnemyController>();
        Animator anim = zombie.AddComponent<Animator>();
        // A single Attack state of 1 second calls DoHitScan halfway through, at 0.5.
        anim.states.Add(State("Attack", "Attack", 1f, "DoHitScan", 0.5f));
        zombie.AddComponent<NetworkAnimator>();
        NavMeshAgent agent = zombie.AddComponent<NavMeshAgent>();
        // The agent stops 1.5 short of its destination.
        agent.stoppingDistance = 1.5f;
        zombie.AddComponent<Rigidbody>().isKinematic = true;
        zombie.AddComponent<NetworkObject>();
        enemy.rc = zombie.AddComponent<RagdollController>();
        // The body box spans 0 to 1.5 up, under the head bone at 1.5 to 2.0, the same split as the
        // player. Aim at the zombie's root targets this centre, 0.75 up.
        BoxCollider body = zombie.AddComponent<BoxCollider>();
        body.center = new Vector3(0, 0.75f, 0);
        body.size = new Vector3(1, 1.5f, 1);
        Bone("Head", zombie.transform, new Vector3(0, 1.75f, 0), new Vector3(0.5f, 0.5f, 0.5f), EnemyLayer, "Head");
        // The attack point sits 1 up and 0.8 ahead of the zombie's origin.
        enemy.attackPoint = Make("AttackPoint", zombie.transform, new Vector3(0, 1, 0.8f)).transform;

        enemy.maxHealth = 30;
        enemy.startAggressionMultiplier = 0.5f;
        enemy.aggressionGainSpeed = 0.5f;
        enemy.aggressionFallSpeed = 0.1f;
        enemy.aggressionGainDistanceCutoff = 15f;
        enemy.centerMapBiasStrength = 0.2f;
        enemy.minPathfindingFrequency = 1f;
        enemy.wanderErraticness = 0.3f;
        enemy.minMoveSpeed = 1.5f;
        enemy.maxMoveSpeed = 3f;
        return zombie;
    }

    /// <summary>
    /// Templates that are spawned over the network get a NetworkObject on their root.
    /// </summary>
    static GameObject Networked(string name, Transform prefabs)
    {
        GameObject go = Make(name, prefabs);
        go.AddComponent<NetworkObject>();
        return go;
    }

    static void Game(bool pvp)
    {
        Transform prefabs = Prefabs().transform;

        // Assets
        WeightClass weight = Asset<WeightClass>("Standard");
        // Pistol and Pistol Mk2 cost 0 and are not purchaseable. The Mk2 is reached through the
        // upgrade entry added to the shop below.
        WeaponScriptableObject pistol = Weapon("Pistol", 0, WeaponScriptableObject.WeaponType.Pistol, weight, prefabs);
        pistol.purchaseable = false;
        pistol.magazineCount = 12;
        WeaponScriptableObject pistolMk2 = Weapon("Pistol Mk2", 0, WeaponScriptableObject.WeaponType.Pistol, weight, prefabs);
        pistolMk2.purchaseable = false;
        pistolMk2.damage = 15;
        WeaponScriptableObject rifle = Weapon("Rifle", 60, WeaponScriptableObject.WeaponType.Rifle, weight, prefabs);
        // The chained assignment sets both isAutomatic and canScope to true.
        rifle.isAutomatic = rifle.canScope = true;
        rifle.isOneHanded = false;
        rifle.fireRate = 10;
        rifle.magazineCount = 30;
        rifle.damage = 8;
        // Scoping narrows the view from the player's fov of 90 to 40 and scales spread by 0.3.
        rifle.scopeFov = 40;
        rifle.scopedSpreadMultiplier = 0.3f;
        rifle.shootSoundID = "rifle";
        WeaponScriptableObject launcher = Weapon("Launcher", 80, WeaponScriptableObject.WeaponType.Special, weight, prefabs);
        // The launcher fires projectiles. Its projectilePrefab is set to the Rocket template
        // further down, moving at projectileSpeed 20.
        launcher.isProjectile = true;
        launcher.damage = 25;
        launcher.magazineCount = 2;
        launcher.fireRate = 1;
        launcher.projectileSpeed = 20;
        launcher.shootSoundID = "launcher";
        WeaponScriptableObject knife = Weapon("Knife", 0, WeaponScriptableObject.WeaponType.Special, weight, prefabs);
        knife.purchaseable = false;
        knife.isMelee = true;
        knife.damage = 15;
        knife.range = 2.5f;
        knife.fireRate = 2;
        knife.shootSoundID = "knife";

        UtilityItemSO medkit = Asset<UtilityItemSO>("Medkit");
        medkit.itemName = "Medkit";
        medkit.value = 20;
        ((BaseItemSO)medkit).itemType = BaseItemSO.ItemType.UtilityItem;
        medkit.healthGain = 10;
        medkit.cooldown = 5;
        UtilityItemSO ammoBox = Asset<UtilityItemSO>("AmmoBox");
        ammoBox.itemName = "Ammo Box";
        ammoBox.value = 10;
        ((BaseItemSO)ammoBox).itemType = BaseItemSO.ItemType.UtilityItem;
        // The four entries line up with startingAmmos below. Gains of 12, 30 and 2 equal one
        // magazine of pistol, rifle and launcher, starting ammo is two magazines of each, and the
        // third entry is 0 in both.
        ammoBox.ammoGains = new[] { 12, 30, 0, 2 };
        ammoBox.autoConsume = true;
        DeployableSO barricade = Asset<DeployableSO>("Barricade");
        barricade.itemName = "Barricade";
        barricade.value = 30;
        barricade.itemType = BaseItemSO.ItemType.Deployable;
        // The deployable template is a networked object with a solid, non-trigger collider.
        barricade.deployablePrefab = Networked("Barricade", prefabs);
        barricade.deployablePrefab.AddComponent<BoxCollider>();

        // Prefabs
        GameObject muzzleFlash = Make("MuzzleFlash", prefabs);
        // The player template and its weapon controller reference the shared MuzzleFlash template
        // built just above.
        GameObject player = Player(prefabs, muzzleFlash);
        GameObject zombie = Zombie(prefabs);
        GameObject itemDrop = Networked("ItemDrop", prefabs);
        itemDrop.AddComponent<Pickup>();
        GameObject ammoDrop = Networked("AmmoDrop", prefabs);
        // The ammo drop carries the Ammo Box item, is picked up on contact through a trigger
        // collider, and is the one drop added to the loot manager here.
        Pickup ammoPickup = ammoDrop.AddComponent<Pickup>();
        ammoPickup.item = ammoBox;
        ammoPickup.pickupOnContact = true;
        ammoDrop.AddComponent<BoxCollider>().isTrigger = true;
        GameObject rocket = Networked("Rocket", prefabs);
        rocket.AddComponent<Projectile>();
        // The rocket is kinematic and has gravity off, with a 0.3 trigger cube, so it registers
        // overlaps without a physical collision response.
        Rigidbody rocketBody = rocket.AddComponent<Rigidbody>();
        rocketBody.isKinematic = true;
        rocketBody.useGravity = false;
        BoxCollider rocketCollider = rocket.AddComponent<BoxCollider>();
        rocketCollider.isTrigger = true;
        rocketCollider.size = Vector3.one * 0.3f;
        launcher.projectilePrefab = rocket;
        GameObject sound = Make("Sound", prefabs);
        sound.AddComponent<AudioSource>();
        GameObject trail = Make("BulletTrail", prefabs);
        trail.AddComponent<LineRenderer>();

        // Network
        GameObject network = Make("NetworkManager");
        NetworkManager networkManager = network.AddComponent<NetworkManager>();
        // The player template is what NetworkManager instantiates for each connected client,
        // including the host's own client 0.
        networkManager.NetworkConfig.PlayerPrefab = player;
        // The UnityTransport is the one set on the config, so it decides where the host listens
        // and the client connects.
        networkManager.NetworkConfig.NetworkTransport = network.AddComponent<UnityTransport>();
        network.AddComponent<FacepunchTransport>();

        // The ground's top lies at y 0: a 1-high box centred at -0.5, 200 by 200, on the default
        // layer 0 that levelLayermask selects.
        Make("Ground", null, new Vector3(0, -0.5f, 0)).AddComponent<BoxCollider>().size = new Vector3(200, 1, 200);

        // UI
        Transform canvas = Make("UI").transform;
        UIManager ui = canvas.gameObject.AddComponent<UIManager>();
        ui.hudParent = Make("HUD", canvas);
        Transform hud = ui.hudParent.transform;
        ui.leaderboard = Text("Leaderboard", hud);
        ui.matchTimerUI = Text("MatchTimer", hud);
        ui.waveCounterUI = Text("WaveCounter", hud);
        ui.weaponUpgradeAvaliable = Text("UpgradeHint", hud, "Upgrade available: press U");
        // The hints start with their text component disabled, so Screen leaves them out until a
        // script enables them.
        ui.weaponUpgradeAvaliable.enabled = false;
        ui.magCounter = Text("Magazine", hud);
        ui.ammoCounter = Text("Ammo", hud);
        ui.waveSkipHint = Text("SkipHint", hud, "Press G to skip the wait");
        ui.waveSkipHint.enabled = false;
        ui.playerHealthbar = Bar("HealthBar", hud);
        ui.playerStaminabar = Bar("StaminaBar", hud);
        GameObject crosshair = Make("Crosshair", hud);
        ui.crosshairController = crosshair.AddComponent<CrosshairController>();
        // The crosshair's size is its RectTransform, which Screen prints as 'size' and
        // SetCrosshairSpread overwrites.
        ui.crosshairController.crosshair = crosshair.AddComponent<RectTransform>();
        // The death overlay starts as fully transparent black.
        ui.deathOverlayUI = Image("DeathOverlay", canvas, new Color(0, 0, 0, 0));
        ui.winText = Text("WinText", canvas).gameObject;
        ui.winText.SetActive(false);

        GameObject gameManagerObject = Make("GameManager");
        GameManager gm = gameManagerObject.AddComponent<GameManager>();
        SettingsManager settings = Make("Settings").AddComponent<SettingsManager>();

        ui.escapeMenuParent = Make("EscapeMenu", canvas);
        ui.lookSensitivitySlider = Make("Sensitivity", ui.escapeMenuParent.transform).AddComponent<Slider>();
        // Moving the slider calls SettingsManager.UpdateGameSettings with the new value.
        ui.lookSensitivitySlider.onValueChanged.AddListener(settings.UpdateGameSettings);
        Button("Leave", ui.escapeMenuParent.transform, gm.LeaveMatch);
        Button("Quit", ui.escapeMenuParent.transform, gm.QuitGame);
        // The escape menu is built active so its children are created under it, then hidden. Until
        // it is shown, 'click Leave' finds no button, because inactive objects are skipped.
        ui.escapeMenuParent.SetActive(false);

        ShopManager shop = Make("ShopManager").AddComponent<ShopManager>();
        ui.shopUI = Make("Shop", canvas);
        Transform shopUI = ui.shopUI.transform;
        string[] categories = { "Pistols", "Rifles", "Shotguns", "Specials", "Utilities", "Deployables" };
        // There are six category parents in this fixed order, each a child of the shop UI.
        shop.weaponCategoryParents = System.Array.ConvertAll(categories, c => Make(c, shopUI).transform);
        GameObject listing = Make("Listing", prefabs);
        ShopListingUI listingUI = listing.AddComponent<ShopListingUI>();
        // Clicking a listing calls Buy on that same listing.
        listing.AddComponent<Button>().onClick.AddListener(listingUI.Buy);
        listingUI.weaponName = Text("ItemName", listing.transform);
        listingUI.price = Text("Price", listing.transform);
        listingUI.noBuyIndicator = Image("CantAfford", listing.transform, new Color(1, 0, 0, 0.5f));
        shop.shopListingPrefab = listing;
        // Slots are numbered 1 to 3, the same as the player's three weapon entries. The sell
        // buttons are named Sell1 to Sell3, so click can reach each slot on its own.
        for (int i = 1; i <= 3; i++)
        {
            WeaponSlotUI slot = Make("Slot" + i, shopUI).AddComponent<WeaponSlotUI>();
            slot.slotIndexText = Text("SlotIndex" + i, slot.transform);
            slot.weaponName = Text("SlotWeapon" + i, slot.transform);
            slot.sellButton = Button("Sell" + i, slot.transform, slot.Sell);
            shop.weaponSlotUI.Add(slot);
        }
        // The only upgrade turns Pistol into Pistol Mk2 for 50, half of the starting gold of 100.
        shop.upgrades.Add(new ShopManager.UpgradeData { startWeapon = pistol, endWeapon = pistolMk2, cost = 50 });
        ui.shopUI.SetActive(false);

        // Managers
        gm.uiManager = ui;
        gm.settingsManager = settings;
        gm.shopManager = shop;
        gm.soundManager = gameManagerObject.AddComponent<SoundManager>();
        gm.soundManager.soundPrefab = sound;
        foreach (string id in new[] { "cancel", "dash_whoosh", "headshot", "heal", "hit", "impact_sound", "punch_hit", "punch_whoosh", "gold", "kill_player", "footstep", "p1", "rifle", "launcher", "knife" })
        {
            var clip = new AudioClip { name = id, length = 0.5f };
            // Only p1, rifle and launcher are flagged agroZombies; the knife and every other sound
            // are not.
            bool loud = id == "p1" || id == "rifle" || id == "launcher";
            gm.soundManager.soundEffects.Add(new SoundManager.SFXParameters { sfxName = id, clip = new[] { clip }, agroZombies = loud });
        }
        gm.vfxManager = gameManagerObject.AddComponent<VFXManager>();
        gm.vfxManager.bulletTrailPrefab = trail;
        gm.vfxManager.bloodImpactPrefab = Make("BloodImpact", prefabs);
        foreach (string id in new[] { "impact", "gold", "explosion" })
        {
            gm.vfxManager.vfxList.Add(new VFXManager.VFXParameters { vfxName = id, effect = Make(id + "Effect", prefabs) });
        }
        gm.lootManager = gameManagerObject.AddComponent<LootManager>();
        gm.lootManager.drops.Add(ammoDrop);
        gm.waveManager = gameManagerObject.AddComponent<WaveManager>();
        // Zombies appear from wave 0 on, with multiplier 1.
        gm.waveManager.waveTemplate.enemies.Add(new WaveManager.EnemyTemplate { enemyPrefab = zombie, multiplier = 1, startWave = 0 });
        var spawners = new List<EnemySpawner>();
        // Two spawners stand 12 ahead on z at x = ±8, each with a spawn radius of 2.
        foreach (Vector3 at in new[] { new Vector3(8, 0.5f, 12), new Vector3(-8, 0.5f, 12) })
        {
            EnemySpawner spawner = Make("EnemySpawner", null, at).AddComponent<EnemySpawner>();
            spawner.spawnRadius = 2;
            spawners.Add(spawner);
        }
        gm.waveManager.enemySpawners = spawners.ToArray();

        // Victory comes at wave 3, with a waveDelay of 5 and a matchTime of 30. In pvp mode wave
        // spawning is turned off but these values stay set.
        gm.victoryWave = 3;
        gm.waveDelay = 5;
        gm.matchTime = 30;
        gm.disableWaveSpawning = pvp;
        // Two respawn points, both at z -6 and 4 apart on x.
        gm.respawnPoints = new[] { Make("RespawnPoint", null, new Vector3(0, 0, -6)).transform, Make("RespawnPoint", null, new Vector3(4, 0, -6)).transform };
        gm.startingAmmos = new[] { 24, 60, 0, 4 };
        // Players start with the pistol and the knife.
        gm.starterWeapons.AddRange(new[] { pistol, knife });
        gm.allWeapons.AddRange(new[] { pistol, pistolMk2, rifle, launcher, knife });
        gm.allUtilityItems.AddRange(new[] { medkit, ammoBox });
        gm.allDeployables.Add(barricade);
        // allItems lists each of the eight assets built above exactly once.
        gm.allItems.AddRange(new BaseItemSO[] { pistol, pistolMk2, rifle, launcher, knife, medkit, ammoBox, barricade });
        // The masks are bit sets: level = bit 0 = 1, all targets = 1|64|128 = 193, enemies = 128,
        // players = 64.
        gm.levelLayermask = 1 << 0;
        gm.targetAllLayerMask = (1 << 0) | (1 << PlayerLayer) | (1 << EnemyLayer);
        gm.targetEnemiesLayerMask = 1 << EnemyLayer;
        gm.targetPlayerLayerMask = 1 << PlayerLayer;
        gm.startingGold = 100;
        gm.itemDropPrefab = itemDrop;

        // World
        GameObject keeper = Make("ShopKeeper", null, new Vector3(4, 0, 0));
        // The shop keeper stands 4 along x, with a collider centred 1 up.
        keeper.AddComponent<ShopKeeper>();
        keeper.AddComponent<BoxCollider>().center = new Vector3(0, 1, 0);
        GameObject worldItem = Make("WorldMedkit", null, new Vector3(-4, 1, 0));
        // The world medkit is networked, sells the Medkit asset, and has a default box collider.
        worldItem.AddComponent<NetworkObject>();
        worldItem.AddComponent<PurchaseableWorldItem>().item = medkit;
        worldItem.AddComponent<BoxCollider>();
    }
}
