// Stand-in for Unity's NavMeshAgent: walks a straight line to its destination, no navigation mesh (Unity engine, not available from a registry).
using System;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        [NonSerialized] Vector3? target;
        [NonSerialized] Vector3? simulated;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float stoppingDistance { get; set; }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get; set; }

        /// <summary>
        /// Any active, enabled agent counts as on a mesh here; in Unity the agent must also be
        /// placed on a baked NavMesh.
        /// </summary>
        public bool isOnNavMesh => isActiveAndEnabled;
        /// <summary>
        /// A path is never computed here, so this is always false; in Unity it stays true until a
        /// new path is ready.
        /// </summary>
        public bool pathPending => false;
        public Vector3 destination { get => target ?? nextPosition; set => SetDestination(value); }
        public Vector3 steeringTarget => target ?? nextPosition;
        public float remainingDistance => target.HasValue ? Vector3.Distance(nextPosition, target.Value) : Mathf.Infinity;

        public Vector3 nextPosition
        {
            get => updatePosition || !simulated.HasValue ? transform.position : simulated.Value;
            set
            {
                simulated = value;
                if (updatePosition) transform.position = value;
            }
        }

        public Vector3 desiredVelocity
        {
            get
            {
                if (!isOnNavMesh || isStopped || !target.HasValue) return Vector3.zero;
                var to = target.Value - nextPosition;
                float d = to.magnitude;
                return d <= Math.Max(stoppingDistance, 1e-4f) ? Vector3.zero : to / d * speed;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            this.target = target;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            simulated = newPosition;
            transform.position = newPosition;
            return true;
        }

        // One frame of straight-line travel, stopping at the stopping distance.
        internal void Tick(float deltaTime)
        {
            var velocity = desiredVelocity;
            if (velocity == Vector3.zero) return;
            var pos = nextPosition;
            var to = target.Value - pos;
            var step = velocity * deltaTime;
            float room = to.magnitude - stoppingDistance;
            if (step.magnitude > room) step = to.normalized * Math.Max(room, 0f);
            pos += step;
            simulated = pos;
            if (updatePosition) transform.position = pos;
            var flat = new Vector3(step.x, 0f, step.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * deltaTime);
        }
    }
}
