/*
 * Builds a room for this card: it instantiates the master's room prefab at roomNumber, gives the
 * room its number and this card, then opens or closes each entrance by its index in exits. It
 * places an effect for every slot whose value is not -1, using that value to pick from the
 * master's effectsUIPrefabs and the slot index as the place. Cancelling hides the room builder
 * through CardEffects.
 */
using UnityEngine;

public class Card : MonoBehaviour
{
    public int roomNumber;
    public bool[] exits;

    public void CreateRoom()
    {
        var master = GameObject.Find("MasterGameManager").GetComponent<MasterGameManager>();
        var room = Instantiate(master.roomPrefabs[roomNumber]).GetComponent<Room>();
        room.SetRoomNumber(roomNumber);
        room.SetCardReference(gameObject);

        for (var count = 0; count < exits.Length; count++)
        {
            if (exits[count])
                room.SetEntrance(count);
            else
                room.RemoveEntrance(count);
        }

        var effects = transform.Find("Effects").GetComponent<CardEffects>().effects;
        for (var count = 0; count < effects.Length; count++)
            if (effects[count] != -1)
                room.SetEffects(master.effectsUIPrefabs[effects[count]], count);
    }

    public void CancleSelect()
    {
        transform.Find("Effects").GetComponent<CardEffects>().DeselectCard();
    }

    public void PlayTilesCard()
    {
        CancleSelect();
    }
}
