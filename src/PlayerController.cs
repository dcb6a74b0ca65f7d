/*
 * Moves the player forward at a constant speed each frame, steers sideways from the Move action
 * inside boundaryX, and stops the game when Cancel is performed.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerController : MonoBehaviour
{
    [SerializeField]
    private Vector2 boundaryX = new Vector2(-5f, 5f);
    
    private PlayerInput playerInput;
    private InputAction moveAction, cancelAction;
    
    private float forwardSpeed = 5f;
    private float sideSpeed = 7f;

    private void Awake()
    {
        playerInput = GetComponent<PlayerInput>();
    }

    private void Start()
    {
        moveAction = playerInput.actions["Move"];
        cancelAction = playerInput.actions["Cancel"];
        
        cancelAction.performed += ctx => GameManager.Instance.StopGame();
    }

    private void Update()
    {
        var moveValue = moveAction.ReadValue<Vector2>();
        
        var movement = new Vector3(moveValue.x * sideSpeed, 0, forwardSpeed) * Time.deltaTime;
        // Turns the step into one that lands inside the bounds, e.g. at x 4.9 a step of 0.3 clamps
        // 5.2 to 5, leaving 0.1.
        movement.x = Mathf.Clamp(transform.position.x + movement.x, boundaryX.x, boundaryX.y) - transform.position.x;
        transform.Translate(movement, Space.World);
    }
    
    public void SetSpeeds(float forward, float side)
    {
        forwardSpeed = forward;
        sideSpeed = side;
    }
}
