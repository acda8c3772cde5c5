// The host surface for the Fusion stand-in (not Fusion's API): what a runner was started with, its shutdown, and players leaving.
using Fusion;

namespace Stubs
{
    public static partial class Host
    {
        /// <summary>The args of the runner's last StartGame, or null if it was never started.</summary>
        public static StartGameArgs LastStartArgs(NetworkRunner runner) => runner.startArgs;

        /// <summary>The reason given to the runner's last Shutdown since it was started, or null.</summary>
        public static ShutdownReason? LastShutdown(NetworkRunner runner) => runner.lastShutdown;

        /// <summary>Tells the runner's live IPlayerLeft behaviours that a player left the session.</summary>
        public static void PlayerLeft(NetworkRunner runner, PlayerRef player) => runner.RaisePlayerLeft(player);
    }
}
