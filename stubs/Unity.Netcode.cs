// Stand-in for Netcode for GameObjects: an RPC is a plain call that runs where it is made, and nothing
// crosses a network. StartClient plays here the spawn of the host that the machine joins.
using UnityEngine;

namespace Unity.Netcode;

public class ServerRpcAttribute : System.Attribute { public bool RequireOwnership = true; }
public class ClientRpcAttribute : System.Attribute { }

public class NetworkObject : Component
{
    public ulong OwnerClientId;
    public void ChangeOwnership(ulong clientId) => OwnerClientId = clientId;
}

public class NetworkBehaviour : MonoBehaviour
{
    public bool IsServer => NetworkManager.Singleton.IsServer;
    public bool IsOwner => GetComponent<NetworkObject>().OwnerClientId == NetworkManager.Singleton.LocalClientId;
    public virtual void OnNetworkSpawn() { }
}

public class NetworkManager
{
    public static NetworkManager Singleton = new();
    public ulong LocalClientId;
    public bool IsServer;

    public void StartHost()
    {
        LocalClientId = 0;
        IsServer = true;
        foreach (var behaviour in Object.FindObjectsOfType<NetworkBehaviour>())
            behaviour.OnNetworkSpawn();
    }

    public void StartClient()
    {
        StartHost();
        LocalClientId = 1;
        IsServer = false;
    }
}
