// Stand-in for Photon Fusion's SimpleKCC add-on: a kinematic character mover with jumps and gravity onto the collider below, and no other collision (not available from a registry).
using UnityEngine;

namespace Fusion.Addons.SimpleKCC
{
    public enum EKCCShape { None, Capsule }

    public class SimpleKCC : NetworkBehaviour
    {
        const float Gravity = -9.81f, StepHeight = 0.5f;

        // The collider's shape and layer (Default unless set) as set on the prefab; SetShape changes the shape.
        [SerializeField] EKCCShape shape;
        [SerializeField] float radius, height;
        [SerializeField] int colliderLayer;
        float pitch, yaw, verticalSpeed;
        CapsuleCollider kccCollider;

        public bool IsGrounded { get; private set; }

        public override void Spawned()
        {
            if (shape != EKCCShape.None) SetShape(shape, radius, height);
        }

        // Moves at once; the feet rest on the first collider the ray meets from StepHeight above them down. The ray
        // starts inside the KCC's own colliders, which casts skip.
        public void Move(Vector3 kinematicVelocity = default, float jumpImpulse = 0f)
        {
            float dt = Runner != null ? Runner.DeltaTime : Time.fixedDeltaTime;
            verticalSpeed += jumpImpulse + Gravity * dt;
            var position = transform.position + (kinematicVelocity + Vector3.up * verticalSpeed) * dt;
            RaycastHit ground = default;
            IsGrounded = verticalSpeed <= 0f && Physics.Raycast(position + Vector3.up * StepHeight, Vector3.down, out ground, StepHeight);
            if (IsGrounded)
            {
                position.y = ground.point.y;
                verticalSpeed = 0f;
            }
            transform.position = position;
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

        // The collider lives on a child named "KCCCollider", standing on the feet.
        public void SetShape(EKCCShape shape, float radius = 0f, float height = 0f)
        {
            this.shape = shape;
            this.radius = radius;
            this.height = height;
            if (!kccCollider)
            {
                var child = new GameObject("KCCCollider") { layer = colliderLayer };
                child.transform.SetParent(transform, false);
                kccCollider = child.AddComponent<CapsuleCollider>();
            }
            kccCollider.enabled = shape != EKCCShape.None;
            kccCollider.radius = radius;
            kccCollider.height = height;
            kccCollider.center = new Vector3(0f, height * 0.5f, 0f);
        }
    }
}
