/*
 * Fusion network input with action and state flags at fixed byte offsets, plus flag tests and a
 * step that turns actions into changes.
 */
using System.Runtime.InteropServices;
using Fusion;

[StructLayout(LayoutKind.Explicit, Size = 12)]
public struct InputData : INetworkInput
{
    [FieldOffset(0)]
    NetworkBool _isPreprocessed;
    [FieldOffset(4)]
    public InputAction Actions;
    [FieldOffset(8)]
    public InputState States;

    public bool GetAction(InputAction action)
    {
        return (Actions & action) == action;
    }

    public bool GetState(InputState state)
    {
        return (States & state) == state;
    }

    public InputAction Preprocess(InputAction previousActions)
    {
        InputAction r = Actions;
        // Previous 0b01 and current 0b11 give 0b10; the raw 0b11 is returned for use as the next
        // previous.
        Actions = previousActions ^ Actions;
        _isPreprocessed = true;
        return r;
    }
}
