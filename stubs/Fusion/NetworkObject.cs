// Stand-in for Photon Fusion's NetworkObject: identity and authorities on the one local peer (not available from a registry).
using System;
using UnityEngine;

namespace Fusion
{
    public class NetworkObject : MonoBehaviour
    {
        [NonSerialized] NetworkRunner runner;
        [NonSerialized] bool valid;
        [NonSerialized] NetworkId id;
        [NonSerialized] PlayerRef inputAuthority, stateAuthority;

        public NetworkRunner Runner => runner;
        public NetworkId Id => id;
        public bool IsValid => valid;
        public PlayerRef InputAuthority => inputAuthority;
        public PlayerRef StateAuthority => stateAuthority;
        public bool HasStateAuthority => Attached && stateAuthority == runner.LocalPlayer;
        public bool HasInputAuthority => Attached && inputAuthority == runner.LocalPlayer;
        /// <summary>
        /// Here every peer without state authority is a proxy, even the input authority. Fusion
        /// counts as a proxy only a peer with neither authority.
        /// </summary>
        public bool IsProxy => !HasStateAuthority;
        public bool IsInSimulation => valid && HasStateAuthority;

        bool Attached => valid && !(runner is null);

        public void RequestStateAuthority()
        {
            if (!Attached) { Debug.LogWarning($"RequestStateAuthority on {name}, which is not spawned"); return; }
            stateAuthority = runner.LocalPlayer;
        }

        public void ReleaseStateAuthority()
        {
            if (!Attached) { Debug.LogWarning($"ReleaseStateAuthority on {name}, which is not spawned"); return; }
            if (runner.GameMode != GameMode.Shared) { Debug.LogWarning($"ReleaseStateAuthority on {name} is only allowed in Shared mode"); return; }
            stateAuthority = PlayerRef.None;
        }

        public void AssignInputAuthority(PlayerRef player)
        {
            if (!Attached) { Debug.LogWarning($"AssignInputAuthority on {name}, which is not spawned"); return; }
            inputAuthority = player;
        }

        internal void Attach(NetworkRunner by, NetworkId newId, PlayerRef inputAuthority)
        {
            runner = by;
            id = newId;
            stateAuthority = by.LocalPlayer;
            this.inputAuthority = inputAuthority;
            valid = true;
        }

        internal void Detach() => valid = false;
    }
}
