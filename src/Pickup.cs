/*
 * A world item that gives its BaseItemSO to the local player on interaction or, if
 * pickupOnContact, when the local player's object enters its trigger. On success, a server RPC
 * despawns it for everyone. Init can be called with another item before Start runs; otherwise
 * Start uses the inspector item. Weapons get a child copy of their gun model and a box collider.
 */
using Steamworks;
using Unity.Netcode;
using UnityEngine;

public class Pickup : NetworkBehaviour, IInteractable
{
    public BaseItemSO item;
    public bool pickupOnContact;

    /// <summary>
    /// Stops Start from re-initialising an item already set up through Init.
    /// </summary>
    bool hasInitialised = false;

    // Start is called before the first frame update
    void Start()
    {
        if (!hasInitialised)
        {
            Init(item);
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void Init(BaseItemSO _item)
    {
        hasInitialised = true;
        item = _item;

        if (item.itemType == BaseItemSO.ItemType.Weapon)
        {
            // instantiate a version of the weapon
            GameObject gunCopy = Instantiate(((WeaponScriptableObject)item).gunPrefab, transform);

            // A box collider goes on the first descendant tagged "BoundingBoxMesh", or on the
            // pickup itself if none is found.
            Transform t = FindChildWithTag(gunCopy.transform, "BoundingBoxMesh");

            if(t != null)
            {
                t.gameObject.AddComponent<BoxCollider>();
            }
            else
            {
                gameObject.AddComponent<BoxCollider>();
            }
        }
    }

    /// <summary>
    /// Depth-first search: each child is tested before its descendants, and earlier siblings are
    /// fully searched before later ones.
    /// </summary>
    Transform FindChildWithTag(Transform parent, string tag)
    {
        foreach (Transform child in parent)
        {
            if (child.CompareTag(tag))
            {
                return child;
            }

            // Recursively search children
            Transform found = FindChildWithTag(child, tag);
            if (found != null)
            {
                return found;
            }
        }

        // Tag not found
        return null;
    }

    public void OnInteract()
    {
        Interact();
    }

    void Interact()
    {
        // The pickup is removed only when GiveItemLocal accepts the item.
        if (GameManager.instance.GiveItemLocal(item))
        {
            DestroyItemServerRPC();
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        if (pickupOnContact)
        {
            NetworkObject no = other.transform.root.GetComponent<NetworkObject>();

            // Only the peer whose local player touched the pickup runs Interact.
            if (no != null && no.IsLocalPlayer)
            {
                Interact();
            }
        }
    }

    [Unity.Netcode.ServerRpc(RequireOwnership = false)]
    protected void DestroyItemServerRPC()
    {
        if (!NetworkManager.IsListening) { return; }

        if (IsServer || IsHost)
        {
            // Despawned on the network, then the server's object is destroyed.
            gameObject.GetComponent<NetworkObject>().Despawn();
            Destroy(gameObject);
        }
    }
}
