/*
 * Relays a room placed on one client to the others. The placing client calls BuildRoomServerRpc;
 * the server checks the room and effect indices against its prefab arrays and broadcasts. Every
 * client except the one named by excludePlayer then rebuilds the room. The rebuild instantiates
 * the prefab and flags it as RPC-created, so its Room script skips deck and input handling. At end
 * of frame it positions, rotates, trims entrances, adds effect icons and strips the Room script.
 * On spawn the server assigns ownership of two scene objects.
 */
using TMPro;
using Unity.Netcode;
using UnityEngine;

public class MasterGameManager : NetworkBehaviour
{
    public GameObject DM;
    public GameObject P2;
    public GameObject[] roomPrefabs;
    public GameObject[] effectsUIPrefabs;

    public override void OnNetworkSpawn()
    {
        if (!IsServer)
            return;

        // Runs on the server only: the DM object goes to client id 0 and the P2 object to client
        // id 1.
        DM.GetComponent<NetworkObject>().ChangeOwnership(0);
        P2.GetComponent<NetworkObject>().ChangeOwnership(1);
    }

    [ServerRpc]
    public void BuildRoomServerRpc(int roomNumber, bool[] exits, int[] effects,
        Vector2 roomPosition, short rotation, ulong excludePlayer)
    {
        if (!IsValidRoomData(roomNumber, exits, effects)) return;

        BuildRoomClientRpc(roomNumber, exits, effects, roomPosition, rotation, excludePlayer);
    }

    private bool IsValidRoomData(int roomNumber, bool[] exits, int[] effects)
    {
        // Effect entries of -1 mark empty slots and are skipped, so with three effect prefabs {-1,
        // 2} passes but {3} fails.
        if (roomPrefabs == null || roomNumber < 0 || roomNumber >= roomPrefabs.Length) return false;
        if (exits == null || effects == null) return false;

        foreach (var effect in effects)
        {
            if (effect == -1) continue;
            if (effectsUIPrefabs == null || effect < 0 || effect >= effectsUIPrefabs.Length) return false;
        }

        return true;
    }

    [ClientRpc]
    private void BuildRoomClientRpc(int roomNumber, bool[] exits, int[] effects,
        Vector2 roomPosition, short rotation, ulong excludePlayer)
    {
        BuildRoom(roomNumber, exits, effects, roomPosition, rotation, excludePlayer);
    }

    private void BuildRoom(int roomNumber, bool[] exits, int[] effects,
        Vector2 roomPosition, short rotation, ulong excludePlayer)
    {
        // The placing client already keeps its own room object, so building it again there would
        // duplicate it.
        if (NetworkManager.Singleton.LocalClientId == excludePlayer) return;
        // Checked again on each client because the prefab arrays indexed below are that client's
        // own.
        if (!IsValidRoomData(roomNumber, exits, effects)) return;

        var spawnedRoom = Instantiate(roomPrefabs[roomNumber]);
        // Set straight after Instantiate so the Room script's Start and Update see it and skip
        // deck registration and mouse input.
        spawnedRoom.GetComponent<Room>().isRpcCreated = true;

        StartCoroutine(
            DelayCreation(spawnedRoom, exits, effects, roomPosition, rotation)
        );
    }

    private System.Collections.IEnumerator DelayCreation(GameObject newRoom, bool[] exits, int[] effects,
        Vector2 roomPosition, short rotation)
    {
        yield return new WaitForEndOfFrame();
        newRoom.transform.position = roomPosition;
        // Rotation counts quarter turns, matching Room's -90 degrees per R press; 3 gives -270
        // degrees.
        newRoom.GetComponent<Rigidbody2D>().rotation = rotation * -90;

        // The count comes from Room.Start; if Start has not run yet it is 0 and no entrance is
        // touched.
        var entranceCount = Mathf.Min(newRoom.GetComponent<Room>().GetEntranceCount(), exits.Length);
        for (var count = 0; count < entranceCount; count++)
        {
            if (!exits[count])
                newRoom.GetComponent<Room>().RemoveEntrance(count);
            newRoom.GetComponent<Room>().SetEntrance(count);
        }

        for (var count = 0; count < effects.Length; count++)
            if (effects[count] != -1)
                newRoom.GetComponent<Room>().SetEffects(effectsUIPrefabs[effects[count]], count);

        newRoom.GetComponent<Room>().DeleteScript();
    }
}
