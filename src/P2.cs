/*
 * Moves a player piece in half-unit grid steps over the network. On its turn, the owning client
 * sends WASD input to the server. The server checks turn state, moves left, energy and a short
 * raycast, then spends one move and 5 energy. It broadcasts the new position and energy to every
 * client, which moves the transform, turns the animator and refreshes the energy UI. Energy
 * reductions from other code take the same server-to-all-clients path. Trigger enter and exit
 * counts log a win once no collider is left overlapping.
 */
using Unity.Netcode;
using UnityEngine;

public class P2 : NetworkBehaviour
{
    private HeroUI heroUI;

    public int maxEnergy = 100;
    public int energy = 100;

    private bool canMove = false;
    private bool isPlayer = false;

    private float moveCD = 0.5f;
    public LayerMask excludeMask;

    private int winCondition = 0;

    public int defaultMoveableAmoung = 3;
    private int currentMoveAmount;

    private Animator anim;

    private bool playerTurn;

    // Start is called before the first frame update
    void Start()
    {
        // Requires a scene object named "Champion UI" carrying HeroUI.
        heroUI = GameObject.Find("Champion UI").GetComponent<HeroUI>();
        heroUI.SetEnergy(energy, maxEnergy);
        anim = gameObject.GetComponent<Animator>();
        SetPlayerTurn(false);
        // Captured once here; a later ownership change does not update it.
        isPlayer = IsOwner;
    }

    // Update is called once per frame
    void Update()
    {
        if (!isPlayer) return;
        if (!playerTurn) return;


        // Held keys send a request every frame; the server-side cooldown limits actual steps to
        // one per moveCD. W wins over A, S and D when several are held.
        if (Input.GetKey(KeyCode.W))
        {
            RequestMoveServerRpc(Vector2.up);
        }
        else if (Input.GetKey(KeyCode.A))
        {
            RequestMoveServerRpc(Vector2.left);
        }
        else if (Input.GetKey(KeyCode.S))
        {
            RequestMoveServerRpc(Vector2.down);
        }
        else if (Input.GetKey(KeyCode.D))
        {
            RequestMoveServerRpc(Vector2.right);
        }
    }

    [ServerRpc(RequireOwnership = false)]
    private void RequestMoveServerRpc(Vector2 direction)
    {
        Move(direction);
    }

    [ClientRpc]
    private void MoveClientRpc(Vector2 newPosition, short energy, short maxEnergy)
    {
        // A half-unit step normalizes to an exact unit vector; a zero delta leaves the animator
        // direction unchanged.
        Vector2 movement = newPosition - (Vector2)transform.position;
        Vector2 dir = movement.normalized;

        transform.position = newPosition;

        if (dir == Vector2.down) anim.SetInteger("direction", 0);
        else if (dir == Vector2.right) anim.SetInteger("direction", 1);
        else if (dir == Vector2.up) anim.SetInteger("direction", 2);
        else if (dir == Vector2.left) anim.SetInteger("direction", 3);
        // Server-sent values overwrite each client's copy, so all clients show the server's
        // energy.
        this.energy = energy;
        this.maxEnergy = maxEnergy;
        heroUI.SetEnergy(energy, maxEnergy);
    }

    private void Move(Vector2 direction)
    {
        // These checks read the server instance's fields, so SetPlayerTurn must run on the server
        // for any move to pass.
        if (!canMove) return;
        if (currentMoveAmount <= 0) return;
        if (energy < 5) return;

        // The ray covers one step and ignores excludeMask layers; any other hit blocks the move.
        if (Physics2D.Raycast(transform.position, direction, 0.5f, ~excludeMask).collider != null) return;

        StartCoroutine(MoveCooldown());

        Debug.DrawRay(transform.position, direction * 0.5f, Color.green, 0.5f);
        
        currentMoveAmount--;
        energy -= 5;
        // The step is half the direction: from (2, 1), moving right lands at (2.5, 1), and energy
        // drops from 100 to 95.
        MoveClientRpc(
            (Vector2)transform.position + new Vector2(direction.x / 2, direction.y / 2),
            (short)energy, (short)maxEnergy);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        winCondition++;
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        winCondition--;
        // Checked at end of frame so an enter in the same frame can raise the count again first.
        StartCoroutine(CheckWin());
    }

    private System.Collections.IEnumerator MoveCooldown()
    {
        canMove = false;
        yield return new WaitForSeconds(moveCD);
        canMove = true;
    }

    private System.Collections.IEnumerator CheckWin()
    {
        yield return new WaitForEndOfFrame();
        if (winCondition == 0)
        {
            Debug.Log("WIN");
        }
    }

    /// <summary>
    /// Any caller's reduction goes through the server and is applied on every client.
    /// </summary>
    public void ReduceEnergy(short reduceEnergyAmount, short reduceMaxEnergyAmount)
    {
        ReduceEnergyServerRpc(reduceEnergyAmount, reduceMaxEnergyAmount);
    }

    [ServerRpc(RequireOwnership = false)]
    private void ReduceEnergyServerRpc(short reduceEnergyAmount, short reduceMaxEnergyAmount)
    {
        ReduceEnergyClientRpc(reduceEnergyAmount, reduceMaxEnergyAmount);
    }

    [ClientRpc]
    private void ReduceEnergyClientRpc(short reduceEnergyAmount, short reduceMaxEnergyAmount)
    {
        energy -= reduceEnergyAmount;
        maxEnergy -= reduceMaxEnergyAmount;

        // Energy is clamped to the new maximum: 60 of 100 reduced by (10, 55) becomes 50 of 45,
        // then 45.
        if (maxEnergy < energy)
            energy = maxEnergy;

        heroUI.SetEnergy(energy, maxEnergy);

        if (energy < 1)
            Debug.Log("You Lose !!!");
    }

    public int GetEnergy()
    {
        return energy;
    }

    public bool IsPlayerTurn()
    {
        return playerTurn;
    }

    /// <summary>
    /// Turn state, canMove and the move allowance are set together: a turn grants
    /// defaultMoveableAmoung steps, and ending it grants zero.
    /// </summary>
    public void SetPlayerTurn(bool playerTurn)
    {
        this.playerTurn = playerTurn;
        canMove = playerTurn;
        if (playerTurn)
        {
            currentMoveAmount = defaultMoveableAmoung;
        }
        else
        {
            currentMoveAmount = 0;
        }
    }

    public void EndTurn(bool playerTurn)
    {
        SetPlayerTurn(playerTurn);
    }
}
