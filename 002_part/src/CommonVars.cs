using Fusion;
using Fusion.Photon.Realtime;
using UnityEngine;

/// <summary>
/// References and flags shared by the scripts. The scene references are set by the game's own
/// objects when a scene starts: NetManager (the runner), GameManager (players parent, managers)
/// and UIStuff (the input manager).
/// </summary>
public static class CommonVars
{
    public static NetworkRunner netRunner;
    public static Transform playersParent;
    public static Player ourPlayer;
    public static NetworkObject ourCar;
    public static InputManager inputManager;
    public static GameManager gameManager;
    public static EntityManager entityManager;
    public static FusionAppSettings appSettings;

    public static bool died;
    public static bool paused;
    public static bool usingTerminal;
    public static bool chatOpen;
    public static string nextLevel;

    // Where a sleeper wakes (Level 3), and which car, seat and owner to wake in (Level 69).
    public static Transform sleepPos;
    public static byte carSeatISleptIn;
    public static string carModelISleptIn;
    public static string carOwnerISleptIn;

    public static readonly WaitForSeconds oneSec = new WaitForSeconds(1);
    public static readonly WaitForEndOfFrame oneFrame = new WaitForEndOfFrame();
}
