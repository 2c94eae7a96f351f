/*
 * Room tile with two modes chosen by isRpcCreated. A room held from a card follows the mouse on a
 * 0.5 grid each frame. R rotates it by quarter turns and a quick right-click discards it. It is
 * tinted red while it overlaps another room or an entrance or wall check fails. A left click on a
 * valid spot plays the card, sends the room's data to MasterGameManager and removes the script,
 * leaving the object in place. Copies built from that RPC skip Start's deck registration and
 * Update, are set up through the entrance and effect methods, and end with DeleteScript.
 */
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using UnityEngine;

public class Room : NetworkBehaviour
{
    private GameObject cardReference;

    /// <summary>
    /// Nine effect slots laid out as a 3 by 3 grid in SetEffects; -1 means empty and is skipped by
    /// MasterGameManager.
    /// </summary>
    private int[] effectsType = new[] { -1, -1, -1, -1, -1, -1, -1, -1, -1 };
    public GameObject[] Entrance;
    private int entranceCount;

    /// <summary>
    /// Twelve slots sent as the room's exits; only indices below Entrance.Length are ever set.
    /// </summary>
    private bool[] exitIndex = new bool[12];
    public GameObject[] Walls;
    public GameObject[] Doors;

    /// <summary>
    /// Number of "room"-tagged triggers currently overlapping; placement requires zero.
    /// </summary>
    private int roomOverlaps;
    private int roomNumber;
    /// <summary>
    /// Quarter turns from 0 to 3, applied by receiving clients as rotation * -90.
    /// </summary>
    private short rotation;

    private bool coroutineRunning = false;
    private bool requestDelete = false;
    private float deleteGracePeriod = 0.15f;
    public bool isRpcCreated = false;

    // Start is called before the first frame update
    void Start()
    {
        if (!isRpcCreated)
            GameObject.Find("Deck Controller").GetComponent<CardDeckController>().SetOnHandReferenct(gameObject);

        // Taken from the array length, so destroyed entrances still count.
        entranceCount = Entrance.Length;
    }

    public void SetRoomNumber(int roomNumber)
    {
        this.roomNumber = roomNumber;
    }

    public int GetEntranceCount()
    {
        return entranceCount;
    }

    public void SetEntrance(int index)
    {
        if (Entrance.Length > index)
        {
            exitIndex[index] = true;
            Entrance[index].SetActive(true);
        }
    }

    public void RemoveEntrance(int index)
    {
        if (Entrance.Length > index)
            Destroy(Entrance[index]);
    }

    public void SetDoors(int index)
    {
        if (Doors.Length > index)
            Doors[index].SetActive(true);
    }

    public void SetEffects(GameObject effect, int index)
    {
        if (!isRpcCreated)
            effectsType[index] = effect.GetComponent<EffectUI>().GetEffectType();
        var effectUI = Instantiate(effect.GetComponent<EffectUI>().effectPrefab, transform, false);
        const float height = 0.5f;
        // Index to grid cell: 0 lands at (-0.5, 0.5), 4 at (0, 0), 5 at (0.5, 0) and 8 at (0.5,
        // -0.5).
        effectUI.transform.localPosition = new Vector3(-height + index % 3 * 0.5f,
            height - index / 3 * 0.5f, 0);
        // Assigning transform.parent keeps world position, so the offset computed under the room
        // carries over.
        effectUI.transform.parent = transform.Find("Effects");
    }

    public void SetCardReference(GameObject cardReference)
    {
        this.cardReference = cardReference;
    }

    // Update is called once per frame
    void Update()
    {
        if (isRpcCreated) return;

        // Snaps to the nearest 0.5 step: x = 1.3 gives 2.6, rounds to 3 and lands at 1.5.
        transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        transform.position =
            new Vector3(
                (float)(System.Math.Round(transform.position.x / 0.5) * 0.5),
                (float)(System.Math.Round(transform.position.y / 0.5) * 0.5),
                0);

        if (Input.GetKeyDown(KeyCode.R))
        {
            gameObject.GetComponent<Rigidbody2D>().rotation += -90;
            rotation = (short)((rotation + 1) % 4);
        }

        // Only a right-button release within deleteGracePeriod of the press sets requestDelete, so
        // only a quick tap discards the room.
        if (Input.GetMouseButtonDown(1))
        {
            StartCoroutine(DeleteRoom());
        }

        if (Input.GetMouseButtonUp(1) && coroutineRunning)
        {
            requestDelete = true;
        }

        var allEntrancesValid = true;
        var entranceOverlaps = 0;
        foreach (var entrance in Entrance)
        {
            if (entrance == null) continue;

            // Entrances removed by RemoveEntrance compare equal to null and are skipped.
            allEntrancesValid = allEntrancesValid && entrance.GetComponent<EntranceMaker>().IsValid();
            if (entrance.GetComponent<EntranceMaker>().IsAttatchedToEntrance())
                entranceOverlaps++;
        }

        // At least one entrance must join an existing entrance, or placement stays invalid.
        if (entranceOverlaps == 0)
            allEntrancesValid = false;

        var allWallsValid = true;
        foreach (var wall in Walls)
        {
            if (wall == null) continue;

            allWallsValid = allWallsValid && wall.GetComponent<EntranceMaker>().IsValid();
        }

        if (roomOverlaps == 0 && allEntrancesValid && allWallsValid)
        {
            gameObject.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 1f);
        }
        else
        {
            gameObject.GetComponent<SpriteRenderer>().color = new Color(1f, .5f, .5f, 0.7f);
        }

        if (Input.GetMouseButton(0) && roomOverlaps == 0 && allEntrancesValid && allWallsValid)
        {
            GameObject.Find("Deck Controller").GetComponent<CardDeckController>().SetOnHandReferenct(null);
            // Requires SetCardReference to have been called before placement.
            cardReference.GetComponent<Card>().PlayTilesCard();

            foreach (var entrance in Entrance)
            {
                if (entrance == null) continue;

                // Removing EntranceMaker stops further validity checks on this placed copy.
                Destroy(entrance.GetComponent<EntranceMaker>());
            }

            // Sends this client's id as excludePlayer, since the room placed here stays where it
            // is.
            GameObject.Find("MasterGameManager").GetComponent<MasterGameManager>().BuildRoomServerRpc(
                roomNumber,
                exitIndex,
                effectsType,
                new Vector2(gameObject.transform.position.x, gameObject.transform.position.y),
                rotation,
                NetworkManager.Singleton.LocalClientId);
            
            GameObject.Find("Deck Controller").GetComponent<CardDeckController>().RemoveCard(cardReference);
            // Only the script is destroyed; the room object stays in the scene.
            Destroy(this);
        }
    }

    public void DeleteScript()
    {
        foreach (var entrance in Entrance)
        {
            if (entrance == null) continue;
            Destroy(entrance.GetComponent<EntranceMaker>());
        }

        Destroy(this);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.tag != "room")
            return;

        roomOverlaps++;
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.tag != "room")
            return;

        roomOverlaps--;
    }

    private System.Collections.IEnumerator DeleteRoom()
    {
        coroutineRunning = true;
        yield return new WaitForSeconds(deleteGracePeriod);

        if (requestDelete)
        {
            // The card is deselected through its "Effects" child before the room object is
            // destroyed.
            var subCard = cardReference.transform.Find("Effects");
            subCard.gameObject.GetComponent<CardEffects>().DeselectCard();
            Destroy(this.gameObject);
        }

        coroutineRunning = false;
    }
}
