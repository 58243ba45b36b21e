/*
 * Holds the player's settings and keeps them in step with disk and the UI. Settings are saved as
 * pretty-printed JSON under persistentDataPath and loaded back. Loading then pushes the look
 * sensitivity into the UI slider, and UpdateGameSettings reads it back out of the slider.
 */
using UnityEngine;
using System.IO;

public class SettingsManager : MonoBehaviour
{
    [System.Serializable]
    public class GameSettings
    {
        public float lookSensitivity;

        public GameSettings(float lookSensitivity)
        {
            this.lookSensitivity = lookSensitivity;

        }
    }

    public GameSettings gameSettings;

    void Start()
    {
        // Requests a cap of 165 frames per second and locks the cursor as soon as the manager
        // starts.
        Application.targetFrameRate = 165;

        Cursor.lockState = CursorLockMode.Locked;
    }

    void Update()
    {
        
    }

    public void SetQuality()
    {
    }

    public void SaveSettings()
    {
        string path = Application.persistentDataPath + "/GameSettings.json";
        string jsonData = JsonUtility.ToJson(gameSettings, true);

        File.WriteAllText(path, jsonData);
    }

    public void LoadSettings()
    {
        string path = Application.persistentDataPath + "/GameSettings.json";
        // When no file exists, the current gameSettings is kept and only the UI refresh runs.
        if (File.Exists(path))
        {
            string jsonData = File.ReadAllText(path);
            gameSettings = JsonUtility.FromJson<GameSettings>(jsonData);
        }

        UpdateGameSettingsUI();
    }

    void UpdateGameSettingsUI()
    {
        // A null settings object, for example from JSON that parsed to nothing, is replaced by a
        // default look sensitivity of 1 before the slider is written.
        if (gameSettings == null)
        {
            gameSettings = new GameSettings(1);
        }
        GameManager.instance.uiManager.lookSensitivitySlider.value = gameSettings.lookSensitivity;
    }

    public void UpdateGameSettings()
    {
        // Expects gameSettings to already exist. UpdateGameSettingsUI is the path that creates a
        // default one.
        gameSettings.lookSensitivity = GameManager.instance.uiManager.lookSensitivitySlider.value;
    }
}
