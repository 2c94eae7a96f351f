/*
 * Counts the entrance and wall pieces of other rooms that overlap this side piece, through trigger
 * enter and exit messages; pieces that share its parent are skipped. An entrance is valid only
 * while it touches no wall, and a wall only while it touches no entrance.
 */
using UnityEngine;

public class EntranceMaker : MonoBehaviour
{
    private int entrances;
    private int walls;

    public bool IsAttatchedToEntrance()
    {
        return entrances > 0;
    }

    public bool IsValid()
    {
        if (gameObject.tag == "entrance")
            return walls == 0;

        return entrances == 0;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        Count(other, 1);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        Count(other, -1);
    }

    private void Count(Collider2D other, int amount)
    {
        if (other.transform.parent == transform.parent)
            return;

        if (other.gameObject.tag == "entrance")
            entrances += amount;
        else if (other.gameObject.tag == "wall")
            walls += amount;
    }
}
