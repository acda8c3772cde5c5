// Stand-in for Photon Fusion's small value types, enums, attributes and callback interfaces (not available from a registry).
using System;

namespace Fusion
{
    /// <summary>
    /// Only OnInput is declared here, and it is the only callback this runner can call; Fusion's
    /// INetworkRunnerCallbacks also declares player join and leave, shutdown, connection and scene
    /// callbacks.
    /// </summary>
    public struct PlayerRef : IEquatable<PlayerRef>
    {
        readonly int id;
        PlayerRef(int id) { this.id = id; }
        public static PlayerRef None => default;
        public static PlayerRef FromIndex(int index) => new PlayerRef(index);
        public bool IsNone => id == 0;
        public bool Equals(PlayerRef other) => id == other.id;
        public override bool Equals(object obj) => obj is PlayerRef p && p.id == id;
        public override int GetHashCode() => id;
        public static bool operator ==(PlayerRef a, PlayerRef b) => a.id == b.id;
        public static bool operator !=(PlayerRef a, PlayerRef b) => a.id != b.id;
        public override string ToString() => IsNone ? "[Player:None]" : $"[Player:{id}]";
    }

    public struct NetworkBool : IEquatable<NetworkBool>
    {
        readonly int value;
        public NetworkBool(bool value) { this.value = value ? 1 : 0; }
        public static implicit operator bool(NetworkBool b) => b.value != 0;
        public static implicit operator NetworkBool(bool b) => new NetworkBool(b);
        public bool Equals(NetworkBool other) => (value != 0) == (other.value != 0);
        public override bool Equals(object obj) => obj is NetworkBool b && Equals(b);
        public override int GetHashCode() => value != 0 ? 1 : 0;
        public override string ToString() => (value != 0).ToString();
    }

    public struct NetworkId : IEquatable<NetworkId>
    {
        public uint Raw;
        public bool IsValid => Raw != 0;
        public bool Equals(NetworkId other) => Raw == other.Raw;
        public override bool Equals(object obj) => obj is NetworkId n && n.Raw == Raw;
        public override int GetHashCode() => (int)Raw;
        public static bool operator ==(NetworkId a, NetworkId b) => a.Raw == b.Raw;
        public static bool operator !=(NetworkId a, NetworkId b) => a.Raw != b.Raw;
        public override string ToString() => $"[Id:{Raw}]";
    }

    public struct SceneRef : IEquatable<SceneRef>
    {
        readonly int raw; // build index + 1, so the default value is None
        SceneRef(int raw) { this.raw = raw; }
        public static SceneRef None => default;
        public static SceneRef FromIndex(int index) => new SceneRef(index + 1);
        public int AsIndex => raw - 1;
        public bool IsValid => raw > 0;
        public bool Equals(SceneRef other) => raw == other.raw;
        public override bool Equals(object obj) => obj is SceneRef s && s.raw == raw;
        public override int GetHashCode() => raw;
        public static bool operator ==(SceneRef a, SceneRef b) => a.raw == b.raw;
        public static bool operator !=(SceneRef a, SceneRef b) => a.raw != b.raw;
        public override string ToString() => IsValid ? $"[Scene:{AsIndex}]" : "[Scene:None]";
    }

    public enum GameMode { Single = 1, Shared, Server, Host, Client, AutoHostOrClient }
    /// <summary>
    /// Only Ok and Error exist here; Fusion's ShutdownReason has many more values, for example for
    /// failed authentication or a full or missing game.
    /// </summary>
    public enum ShutdownReason { Ok, Error }

    public interface INetworkInput { }

    // The tick's input the local peer gives in OnInput; GetInput hands it to the objects whose input authority is that player.
    public sealed class NetworkInput
    {
        internal INetworkInput data;
        public void Set<T>(T input) where T : unmanaged, INetworkInput { data = input; }
    }

    public interface INetworkRunnerCallbacks { void OnInput(NetworkRunner runner, NetworkInput input); }
    public interface INetworkSceneManager { }
    public interface IPlayerLeft { void PlayerLeft(PlayerRef player); }
    public interface IDespawned { void Despawned(NetworkRunner runner, bool hasState); }

    public class StartGameArgs
    {
        public GameMode GameMode { get; set; }
        public string SessionName { get; set; }
        public INetworkSceneManager SceneManager { get; set; }
        public SceneRef? Scene { get; set; }
        public int? PlayerCount { get; set; }
        public string CustomLobbyName { get; set; }
        public Photon.Realtime.FusionAppSettings CustomPhotonAppSettings { get; set; }
        public Photon.Realtime.AuthenticationValues AuthValues { get; set; }
    }

    public class StartGameResult
    {
        public bool Ok { get; internal set; }
        public ShutdownReason ShutdownReason { get; internal set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NetworkedAttribute : Attribute { }

    [Flags] public enum RpcSources { StateAuthority = 1, InputAuthority = 2, Proxies = 4, All = 7 }
    [Flags] public enum RpcTargets { StateAuthority = 1, InputAuthority = 2, Proxies = 4, All = 7 }

    // RPCs are plain method calls on the one local peer: sources, targets and InvokeLocal are not acted on.
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RpcAttribute : Attribute
    {
        public RpcAttribute() : this(RpcSources.All, RpcTargets.All) { }
        public RpcAttribute(RpcSources sources, RpcTargets targets) { Sources = sources; Targets = targets; }
        public RpcSources Sources { get; }
        public RpcTargets Targets { get; }
        public bool InvokeLocal { get; set; } = true;
    }

    public struct RpcInfo
    {
        PlayerRef source;
        bool sourceSet;
        // Every RPC starts on this one peer, so the source is the local player unless a caller says otherwise.
        public PlayerRef Source
        {
            get => sourceSet ? source : NetworkRunner.LocalPeer;
            set { source = value; sourceSet = true; }
        }
    }
}
