// Stand-in for Photon Fusion's SimpleKCC add-on: a kinematic character mover without collision (not available from a registry).
using UnityEngine;

namespace Fusion.Addons.SimpleKCC
{
    public enum EKCCShape { None, Capsule }

    public class SimpleKCC : NetworkBehaviour
    {
        float pitch, yaw;

        public EKCCShape Shape { get; private set; } = EKCCShape.Capsule;
        public float Radius { get; private set; }
        public float Height { get; private set; }

        public void Move(Vector3 kinematicVelocity = default, float jumpImpulse = 0f)
        {
            float dt = Runner != null ? Runner.DeltaTime : Time.fixedDeltaTime;
            transform.position += kinematicVelocity * dt;
        }

        public void SetPosition(Vector3 position) => transform.position = position;

        public void SetLookRotation(Quaternion rotation)
        {
            var euler = rotation.eulerAngles;
            SetLookRotation(euler.x, euler.y);
        }

        public void SetLookRotation(Vector2 pitchYaw) => SetLookRotation(pitchYaw.x, pitchYaw.y);

        public void SetLookRotation(float pitch, float yaw)
        {
            this.pitch = Mathf.Clamp(Mathf.DeltaAngle(0f, pitch), -90f, 90f);
            this.yaw = yaw;
            transform.rotation = Quaternion.Euler(0f, this.yaw, 0f);
        }

        public Vector2 GetLookRotation(bool pitch = true, bool yaw = true) => new Vector2(pitch ? this.pitch : 0f, yaw ? this.yaw : 0f);

        public void SetShape(EKCCShape shape, float radius = 0f, float height = 0f)
        {
            Shape = shape;
            Radius = radius;
            Height = height;
        }
    }
}
