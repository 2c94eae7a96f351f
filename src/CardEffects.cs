/*
 * Holds nine effect slots, with -1 for empty; deselecting hides the room builder.
 */
using UnityEngine;

public class CardEffects : MonoBehaviour
{
    public int[] effects = new[] { -1, -1, -1, -1, -1, -1, -1, -1, -1 };

    public void DeselectCard()
    {
        GameObject.Find("Room Builder").GetComponent<RoomBuilderController>().HideUI();
    }
}
