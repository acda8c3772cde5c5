using System;

/// <summary>
/// One-shot actions: horn, pause, use, weapon switch, chat and inventory.
/// </summary>
[Flags]
public enum InputAction
{
    None = 0,
    Horn = 1 << 0,
    Pause = 1 << 1,
    Use = 1 << 2,
    SwitchWeapons = 1 << 3,
    Chat = 1 << 4,
    Inventory = 1 << 5
}

/// <summary>
/// Held states, true for as long as they are held.
/// </summary>
[Flags]
public enum InputState
{
    None = 0,
    Forward = 1 << 0,
    Backward = 1 << 1,
    Left = 1 << 2,
    Right = 1 << 3,
    Run = 1 << 4,
    Jump = 1 << 5
}
