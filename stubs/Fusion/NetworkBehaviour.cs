// Stand-in for Photon Fusion's NetworkBehaviour, NetworkBehaviourUtils, NetworkTransform and NetworkSceneManagerDefault (not available from a registry).
using System;
using UnityEngine;

namespace Fusion
{
    public class NetworkBehaviour : MonoBehaviour
    {
        [NonSerialized] NetworkObject owner;

        public NetworkObject Object
        {
            get
            {
                if (owner == null) owner = GetComponentInParent<NetworkObject>(true);
                return owner;
            }
        }
        public NetworkRunner Runner => Object != null ? Object.Runner : null;
        public bool HasInputAuthority => Object != null && Object.HasInputAuthority;
        public bool HasStateAuthority => Object != null && Object.HasStateAuthority;
        public bool IsProxy => Object != null && Object.IsProxy;

        public virtual void Spawned() { }
        public virtual void Despawned(NetworkRunner runner, bool hasState) { }
        public virtual void FixedUpdateNetwork() { }
        public virtual void Render() { }
        public virtual void CopyBackingFieldsToState(bool firstTime) { }
        public virtual void CopyStateToBackingFields() { }

        public bool GetInput<T>(out T input) where T : unmanaged, INetworkInput
        {
            input = default;
            // Here only the input authority gets input; in Fusion, the state authority also
            // receives each player's input.
            if (!(Object != null && Object.HasInputAuthority && Runner.localInput is T data)) return false;
            input = data;
            return true;
        }

        public ChangeDetector GetChangeDetector(ChangeDetector.Source source, bool copyInitial = true)
        {
            var detector = new ChangeDetector();
            detector.Init(this, source, copyInitial);
            return detector;
        }
    }

    public static class NetworkBehaviourUtils
    {
        public static void InternalOnEnable(NetworkBehaviour behaviour) { }
    }

    [Serializable]
    public class NetworkTransformPhysicsSettings
    {
        public bool SetForecastDisabledProxyRigidbodiesToKinematic = true;
    }

    public class NetworkTransform : NetworkBehaviour
    {
        [SerializeField] NetworkTransformPhysicsSettings physicsSettings = new NetworkTransformPhysicsSettings();
        public NetworkTransformPhysicsSettings PhysicsSettings => physicsSettings;
    }

    public class NetworkSceneManagerDefault : MonoBehaviour, INetworkSceneManager { }
}
