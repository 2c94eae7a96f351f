/*
 * Keeps a reference to the room in hand and destroys cards it is given.
 */
using UnityEngine;

public class CardDeckController : MonoBehaviour
{
    private GameObject onHandReference;

    public void SetOnHandReferenct(GameObject room)
    {
        onHandReference = room;
    }

    public void RemoveCard(GameObject card)
    {
        Destroy(card);
    }
}
