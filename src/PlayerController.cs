/*
 * Moves the local player from keyboard input through its rigidbody and animator, and on each
 * client sorts its sprite by height in the current biome. On clients that are not the server,
 * copies of other players lose their rigidbody and local-only scripts, and each non-local copy has
 * its camera turned off.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class PlayerController : NetworkBehaviour
{
    [SerializeField] private Rigidbody2D rb;
    [SerializeField] private float moveSpeed = 1f;
    [SerializeField] private float sprintSpeed = 2.5f;

    [SerializeField] private Animator animator;
    [SerializeField] private Camera playerCamera;
    [SerializeField] private ContactFilter2D moveFilter;
    [SerializeField] private float collisionOffset = 0.05f;
    [SerializeField] private List<MonoBehaviour> localScripts = new();
    [SerializeField] private PlayerVitals vitals;
    public bool isEnabled = true;
    [SerializeField] SpriteRenderer rend;

    IBiome currentBiome => PipelineRequester.getInstance?.currentBiome;

    private void Start()
    {
        Debug.Log("Spawned (" + name + ") local player: " + isLocalPlayer);

        // A host keeps these components because it also serves the object; only clients that are
        // not the server strip them.
        if (!isLocalPlayer && isClient && !isServer)
        {
            Destroy(rb);
            for (int i = 0; i < localScripts.Count; i++)
            {
                Destroy(localScripts[i]);
            }
        }

        ChatManager chat = FindObjectOfType<ChatManager>();
        if (isLocalPlayer && chat) chat.playerController = this;

        if (!isLocalPlayer)
        {
            playerCamera.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (isClient)
        {
            if (!isLocalPlayer || !vitals.isAlive || !isEnabled)
                return;
            if (Input.GetKeyDown(KeyCode.K))
            {
                vitals.TestTakeDmg();
            }
            Vector2 inputVector = new();

            float hInput = Input.GetAxisRaw("Horizontal");
            float vInput = Input.GetAxisRaw("Vertical");
            bool isSprinting = Input.GetKey(KeyCode.LeftShift);

            inputVector.x = hInput;
            inputVector.y = vInput;

            bool moving = inputVector != Vector2.zero;

            animator.SetBool("Moving", moving);
            if (moving)
            {
                animator.SetFloat("Speed", inputVector.sqrMagnitude);

                // The dominant axis value goes to the parameter of the other name and that other
                // parameter is zeroed; equal magnitudes, as on a diagonal like (1, 1), change
                // neither, keeping the last direction.
                if (Mathf.Abs(inputVector.y) > Mathf.Abs(inputVector.x))
                {
                    animator.SetFloat("Horizontal", inputVector.y);
                    animator.SetFloat("Vertical", 0f);
                }
                else if (Mathf.Abs(inputVector.x) > Mathf.Abs(inputVector.y))
                {
                    animator.SetFloat("Horizontal", 0);
                    animator.SetFloat("Vertical", inputVector.x);
                }
            }

            // Input is not normalized, so a diagonal moves about 1.41 times as far; with moveSpeed
            // 1 and a 0.02 s frame, a straight step is 0.02 units.
            rb.MovePosition(rb.position + inputVector * (isSprinting ? sprintSpeed : moveSpeed) * Time.deltaTime);
        }
    }

    private void LateUpdate()
    {
        if (isClient)
        {
            // Order is biome maxY minus floor(y / 0.16) plus one, raised to at least 3, so lower
            // positions draw in front; with maxY 50, y 1.0 gives 50 - 6 + 1 = 45, and y 8.0 gives
            // 1, raised to 3.
            if (currentBiome != null) rend.sortingOrder = ((currentBiome.getMaxY() - Mathf.FloorToInt(transform.position.y / 0.16f)) + 1) < 3 ? 3 : (currentBiome.getMaxY() - Mathf.FloorToInt(transform.position.y / 0.16f)) + 1;
        }
    }


    [Server]
    public void DoDie()
    {
    }
}
