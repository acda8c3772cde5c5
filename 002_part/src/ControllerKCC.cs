/*
 * Moves the player's character from networked input. Spawned caches the SimpleKCC and MouseLook
 * and registers as a runner callback only on the input authority, so OnInput packs InputManager's
 * keys into InputData only there. Each tick, FixedUpdateNetwork reads that input through GetInput
 * and moves the SimpleKCC relative to the object's rotation. Update turns the look every frame
 * from the mouse, outside the tick. FadeIn passes through to the scene's UIStuff.
 */
using Fusion;
using Fusion.Addons.SimpleKCC;
using UnityEngine;

/// <summary>
/// The player's movement controller; the intro camera hands over to it with a fade. On the input
/// authority's peer it gives InputManager's controls as the tick's InputData, moves through
/// SimpleKCC relative to the facing, and turns the look with the mouse while MouseLook is on.
/// </summary>
public class ControllerKCC : NetworkBehaviour, INetworkRunnerCallbacks
{
    [SerializeField] float walkSpeed = 3f;
    [SerializeField] float runSpeed = 6f;
    [SerializeField] float jumpImpulse = 5f;

    private SimpleKCC _simpleKCC;
    private MouseLook _mouseLook;

    public override void Spawned()
    {
        _simpleKCC = GetComponent<SimpleKCC>();
        _mouseLook = GetComponent<MouseLook>();
        if (Object.HasInputAuthority)
        {
            Runner.AddCallbacks(this);
        }
    }

    public override void Despawned(NetworkRunner runner, bool hasState)
    {
        // Called on every peer, including those where Spawned never added the callback.
        runner.RemoveCallbacks(this);
    }

    public void OnInput(NetworkRunner runner, NetworkInput input)
    {
        // CommonVars.inputManager is set in UIStuff.Awake; before that it is null and this line
        // throws.
        InputManager im = CommonVars.inputManager;
        InputData data = new InputData();
        // Each held key sets one flag; for example, holding forward and run gives Forward | Run.
        data.States = (im.forward ? InputState.Forward : InputState.None)
            | (im.backward ? InputState.Backward : InputState.None)
            | (im.left ? InputState.Left : InputState.None)
            | (im.right ? InputState.Right : InputState.None)
            | (im.run ? InputState.Run : InputState.None)
            | (im.jump ? InputState.Jump : InputState.None);
        // Actions are packed into the input too, but FixedUpdateNetwork here reads only States.
        data.Actions = (im.horn ? InputAction.Horn : InputAction.None)
            | (im.pause ? InputAction.Pause : InputAction.None)
            | (im.use ? InputAction.Use : InputAction.None)
            | (im.switchWeapons ? InputAction.SwitchWeapons : InputAction.None)
            | (im.chat ? InputAction.Chat : InputAction.None)
            | (im.inventory ? InputAction.Inventory : InputAction.None);
        input.Set(data);
    }

    public override void FixedUpdateNetwork()
    {
        if (GetInput(out InputData input))
        {
            // Each axis is -1, 0 or 1; holding both opposite keys cancels to 0. Right and left
            // drive x, forward and backward drive z.
            Vector3 direction = new Vector3(Axis(input, InputState.Right, InputState.Left), 0f, Axis(input, InputState.Forward, InputState.Backward));
            float speed = input.GetState(InputState.Run) ? runSpeed : walkSpeed;
            // Jump is applied only while grounded, so holding the key in the air adds nothing.
            float jump = input.GetState(InputState.Jump) && _simpleKCC.IsGrounded ? jumpImpulse : 0f;
            // Normalizing keeps diagonals from being faster: (1,0,1) becomes about (0.707,0,0.707)
            // before the speed is applied. The rotation turns this local direction into world
            // space.
            _simpleKCC.Move(transform.rotation * direction.normalized * speed, jump);
        }
    }

    private void Update()
    {
        if (Object.HasInputAuthority && _mouseLook.enabled)
        {
            // Pitch is x and yaw is y. Mouse Y is negated so that moving the mouse up lowers the
            // pitch.
            _simpleKCC.SetLookRotation(_simpleKCC.GetLookRotation() + new Vector2(-Input.GetAxis("Mouse Y"), Input.GetAxis("Mouse X")));
        }
    }

    private float Axis(InputData input, InputState positive, InputState negative)
    {
        return (input.GetState(positive) ? 1f : 0f) - (input.GetState(negative) ? 1f : 0f);
    }

    public void FadeIn()
    {
        // Needs a UIStuff to have awoken, since UIStuff.code is null until then.
        UIStuff.code.FadeIn();
    }
}
