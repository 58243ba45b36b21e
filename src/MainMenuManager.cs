/*
 * Menu buttons load scene 1, then one second later ask GameManager to host or join, and destroy
 * the menu object afterwards.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class MainMenuManager : MonoBehaviour
{
    public TMP_InputField ipField;

    public TMP_InputField nicknameField;

    string ip;
    string nickname;
    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void GoToGame()
    {
        SceneManager.LoadScene(1);
    }

    public void JoinServer()
    {
        // The field texts are copied before the scene load, so TryJoin can read the address after
        // the delay.
        ip = ipField.text;
        nickname = nicknameField.text;
        SceneManager.LoadScene(1);
        // Invoke calls the method by name, so renaming TryJoin silently stops the join.
        Invoke("TryJoin",1);

    }

    public void HostServer()
    {
        SceneManager.LoadScene(1);
        Invoke("TryHost",1);

    }

    void TryHost()
    {
        // Needs GameManager.instance to exist in the loaded scene by the time this delayed call
        // runs.
        GameManager.instance.HostGame();
        Destroy(gameObject);
    }

    void TryJoin()
    {
        GameManager.instance.JoinGame(ip);
        Destroy(gameObject);
    }
}
