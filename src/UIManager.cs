/*
 * Drives the in-game HUD and menus from GameManager state. Every frame, Update writes the match
 * timer, leaderboard and health and stamina bars. Once the match has started, it also writes the
 * wave counter and the current gun's ammo. The open and close pairs for the escape menu and the
 * shop each toggle the local player's freeze, the cursor lock, a GameManager flag and the HUD.
 * They are kept symmetric, so a close undoes its matching open.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Unity.Netcode;
using UnityEngine.EventSystems;

public class UIManager : MonoBehaviour
{
    public TextMeshProUGUI leaderboard;
    public TextMeshProUGUI matchTimerUI;
    public TextMeshProUGUI waveCounterUI;
    public TextMeshProUGUI weaponUpgradeAvaliable;
    public TextMeshProUGUI magCounter;
    public TextMeshProUGUI ammoCounter;
    public TextMeshProUGUI waveSkipHint;

    public GameObject winText;

    public RectTransform playerHealthbar;
    public RectTransform playerStaminabar;

    public Image deathOverlayUI;

    public GameObject hudParent;
    public GameObject shopUI;

    public CrosshairController crosshairController;
    [Header("Game Settings UI")]
    public Slider lookSensitivitySlider;
    public GameObject escapeMenuParent;

    void Start()
    {

    }

    void Update()
    {
        // The int cast truncates the remaining time, so 59.8 is shown as 59.
        matchTimerUI.text = "Match Time Remaining: " + ((int)GameManager.instance.curMatchTime.Value).ToString();
        LeaderboardUpdate();
        PlayerHealthbarUpdate();
        if (GameManager.instance.matchHasStarted.Value)
        {
            waveCounterUI.text = "Wave: " + GameManager.instance.currentWave.Value.ToString() + "/" + GameManager.instance.victoryWave.ToString();

            // Skips the ammo text while there is no local player or no equipped gun, leaving the
            // previous text on screen.
            if(GameManager.instance.localPC != null && GameManager.instance.localPC.pwc.curGun != null)
            {
                if (GameManager.instance.localPC.pwc.curGun.isMelee)
                {
                    magCounter.text = "";
                    ammoCounter.text = "";
                    // Returns early after blanking the counters, since melee weapons have no
                    // magazine or ammo.
                    return;
                }

                // Shown as "current/capacity", for example "12/30".
                magCounter.text = GameManager.instance.localPC.pwc.curGun.curMagazineCount.ToString() + "/" + GameManager.instance.localPC.pwc.curGun.magazineCount.ToString();
                // Reserve ammo is looked up in the player's ammo collection by the gun's
                // weaponType.
                ammoCounter.text = GameManager.instance.localPC.ammo[GameManager.instance.localPC.pwc.curGun.weaponType].ToString() ?? "";
            }
        }
    }

    public void LeaderboardUpdate()
    {
        string leaderboardText = "";
        for (int i = 0; i < GameManager.instance.playerMatchInfos.Count; i++)
        {
            float currentRtt = -1;
            // Round-trip time comes from the Steam transport when Steam is used, otherwise from
            // the default transport, keyed by each player's client ID.
            if (GameManager.instance.isUsingSteam)
                currentRtt = GameManager.instance.fpTransport.GetCurrentRtt((ulong)GameManager.instance.playerMatchInfos[i].clientID);
            else
                currentRtt = GameManager.instance.transport.GetCurrentRtt((ulong)GameManager.instance.playerMatchInfos[i].clientID);

            // Each row reads like "Player_1 | 5 kills | 200 Gold | 42 ms", and the whole text is
            // rebuilt every frame.
            leaderboardText += "Player_" + GameManager.instance.playerMatchInfos[i].clientID + " | " 
                + GameManager.instance.playerMatchInfos[i].score + " kills | " 
                + GameManager.instance.playerMatchInfos[i].gold + " Gold | "
                + currentRtt + " ms \n";
        }
        leaderboard.text = leaderboardText;
    }

    public void PlayerHealthbarUpdate()
    {
        if (GameManager.instance.localPC != null)
        {
            // Bar width is the fraction of the maximum scaled to 100 units, with the height fixed
            // at 100. For example, 75 health of 100 gives a width of 75.
            playerHealthbar.sizeDelta = new Vector2(100 * GameManager.instance.localPC.health.Value / GameManager.instance.localPC.maxHealth, 100);
            playerStaminabar.sizeDelta = new Vector2(100 * GameManager.instance.localPC.curStamina / GameManager.instance.localPC.maxStamina, 100);
        }
    }

    public void SetDeathOverlay(Color color)
    {
        deathOverlayUI.color = color;
    }

    public void SetWinText(string text)
    {
        winText.SetActive(true);
        // winText must carry a TextMeshProUGUI component.
        winText.GetComponent<TextMeshProUGUI>().text = text;
    }

    public void OpenEscapeMenu()
    {
        // Freezing the player and unlocking the cursor lets the mouse be used on the menu instead
        // of looking around.
        GameManager.instance.localPC.isFrozen = true;

        Cursor.lockState = CursorLockMode.None;

        GameManager.instance.isEscapeMenuOpen = true;
        escapeMenuParent.SetActive(true);

        hudParent.SetActive(false);
    }

    public void CloseEscapeMenu()
    {
        GameManager.instance.localPC.isFrozen = false;
        Cursor.lockState = CursorLockMode.Locked;
        GameManager.instance.isEscapeMenuOpen = false;
        escapeMenuParent.SetActive(false);

        // Closing the escape menu writes the current settings to disk.
        GameManager.instance.settingsManager.SaveSettings();

        hudParent.SetActive(true);
    }

    public void CloseShop()
    {
        GameManager.instance.localPC.isFrozen = false;
        Cursor.lockState = CursorLockMode.Locked;
        GameManager.instance.isShopOpen = false;
        shopUI.SetActive(false);

        hudParent.SetActive(true);
    }

    public void OpenShop()
    {
        GameManager.instance.localPC.isFrozen = true;
        Cursor.lockState = CursorLockMode.None;
        GameManager.instance.isShopOpen = true;
        shopUI.SetActive(true);

        hudParent.SetActive(false);

        // The shop's contents are refreshed each time it opens.
        GameManager.instance.shopManager.UpdateShop();
    }
}
