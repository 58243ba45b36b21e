using UnityEngine;

/// <summary>
/// Opens the shop through the global UI manager when the player interacts.
/// </summary>
public class ShopKeeper : MonoBehaviour, IInteractable
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnInteract()
    {
        GameManager.instance.uiManager.OpenShop();
    }
}
