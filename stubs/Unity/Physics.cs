// Plain stand-in for Unity's physics, navigation and animation: colliders as axis-aligned boxes at their transform,
// raycasts, sphere overlaps, trigger messages, rigidbody gravity and forces (no collisions), CharacterController
// landing, NavMeshAgent straight-line steering and Animator states with events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.AI;

namespace UnityEngine
{
    public class Collider : Behaviour
    {
        public bool isTrigger;
        /// <summary>
        /// Unity colliders take their shape from their own settings and the transform's scale and
        /// rotation. Here a plain collider is a fixed unit cube at the transform's position, with
        /// rotation ignored.
        /// </summary>
        internal virtual (Vector3 center, Vector3 half) Box => (transform.position, Vector3.one * 0.5f);

        internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy;

        internal bool Contains(Vector3 p)
        {
            var (c, h) = Box;
            return Math.Abs(p.x - c.x) <= h.x && Math.Abs(p.y - c.y) <= h.y && Math.Abs(p.z - c.z) <= h.z;
        }

        internal float Distance(Vector3 p)
        {
            var (c, h) = Box;
            var d = new Vector3(Math.Max(Math.Abs(p.x - c.x) - h.x, 0), Math.Max(Math.Abs(p.y - c.y) - h.y, 0), Math.Max(Math.Abs(p.z - c.z) - h.z, 0));
            return d.magnitude;
        }

        internal bool Overlaps(Collider other)
        {
            var (a, ha) = Box;
            var (b, hb) = other.Box;
            return Math.Abs(a.x - b.x) <= ha.x + hb.x && Math.Abs(a.y - b.y) <= ha.y + hb.y && Math.Abs(a.z - b.z) <= ha.z + hb.z;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        /// <summary>
        /// Unity's BoxCollider turns and scales with its transform. This box stays axis-aligned and
        /// unscaled.
        /// </summary>
        internal override (Vector3, Vector3) Box => (transform.position + center, size * 0.5f);
    }

    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        internal override (Vector3, Vector3) Box => (transform.position + center, new Vector3(radius, height / 2f, radius));

        /// <summary>
        /// Unity's Move returns CollisionFlags and stops at walls and ceilings. This Move returns
        /// nothing, and it only lands on a non-trigger box that it crossed from above while moving
        /// down or level.
        /// </summary>
        public void Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            float oldBottom = Box.Item1.y - height / 2f;
            transform.position = start + motion;
            isGrounded = false;
            var (c, h) = Box;
            float bottom = c.y - h.y;
            foreach (Collider floor in Physics.Colliders().Where(x => !x.isTrigger && x.transform.root != transform.root))
            {
                var (fc, fh) = floor.Box;
                float top = fc.y + fh.y;
                bool under = Math.Abs(c.x - fc.x) < h.x + fh.x && Math.Abs(c.z - fc.z) < h.z + fh.z;
                if (under && motion.y <= 0f && oldBottom >= top - 1e-3f && bottom <= top)
                {
                    transform.position += new Vector3(0, top - bottom, 0);
                    bottom = top;
                    isGrounded = true;
                }
            }
            velocity = (transform.position - start) / Time.deltaTime;
        }
    }

    public enum ForceMode { Force, Impulse, VelocityChange }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool isKinematic;
        public bool useGravity = true;
        public Vector3 velocity;

        /// <summary>
        /// Unity gathers forces and applies them in the next physics step, and also has an
        /// Acceleration mode. Here velocity changes at once, and ForceMode.Force always scales by
        /// fixedDeltaTime.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Force) velocity += force / mass * Time.fixedDeltaTime;
            else if (mode == ForceMode.Impulse) velocity += force / mass;
            else if (mode == ForceMode.VelocityChange) velocity += force;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider collider;
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static IEnumerable<Collider> Colliders() => Engine.Find<Collider>().Where(c => c.enabled).ToList();

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            float best = maxDistance;
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || c.Contains(origin)) continue;
                var (center, half) = c.Box;
                float[] o = { origin.x, origin.y, origin.z }, dir = { d.x, d.y, d.z };
                float[] lo = { center.x - half.x, center.y - half.y, center.z - half.z };
                float[] hi = { center.x + half.x, center.y + half.y, center.z + half.z };
                float tMin = 0f, tMax = best;
                int axis = -1;
                bool missed = false;
                for (int i = 0; i < 3 && !missed; i++)
                {
                    if (Math.Abs(dir[i]) < 1e-8f)
                    {
                        missed = o[i] < lo[i] || o[i] > hi[i];
                        continue;
                    }
                    float t1 = (lo[i] - o[i]) / dir[i], t2 = (hi[i] - o[i]) / dir[i];
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > tMin)
                    {
                        tMin = t1;
                        axis = i;
                    }
                    tMax = Math.Min(tMax, t2);
                    missed = tMin > tMax;
                }
                if (missed || axis < 0 || tMin > best) continue;
                best = tMin;
                float sign = dir[axis] > 0 ? -1f : 1f;
                hitInfo = new RaycastHit
                {
                    point = origin + d * tMin,
                    collider = c,
                    normal = axis == 0 ? new Vector3(sign, 0, 0) : axis == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign)
                };
            }
            return hitInfo.collider != null;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) =>
            Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && c.Distance(position) <= radius).ToArray();

        /// <summary>The engine's physics, navigation and animation step.</summary>
        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in Engine.Find<Rigidbody>().Where(r => !r.isKinematic).ToList())
            {
                if (rb.useGravity) rb.velocity += new Vector3(0, -9.81f * dt, 0);
                rb.transform.position += rb.velocity * dt;
            }

            var now = new HashSet<(Collider, Collider)>();
            List<Collider> all = Colliders().ToList();
            foreach (Collider trigger in all.Where(c => c.isTrigger))
            {
                foreach (Collider other in all.Where(o => o != trigger && o.transform.root != trigger.transform.root && trigger.Overlaps(o)))
                {
                    var pair = other.isTrigger && other.GetHashCode() < trigger.GetHashCode() ? (other, trigger) : (trigger, other);
                    if (!now.Add(pair) || touching.Contains(pair)) continue;
                    // Unity sends OnTriggerEnter only when one side has a Rigidbody, and it also
                    // sends OnTriggerStay and OnTriggerExit. Here any overlapping trigger pair
                    // from different roots gets only OnTriggerEnter, once per new contact.
                    if (pair.Item1.Live && pair.Item2.Live) Engine.SendMessage(pair.Item1.gameObject, "OnTriggerEnter", pair.Item2);
                    if (pair.Item1.Live && pair.Item2.Live) Engine.SendMessage(pair.Item2.gameObject, "OnTriggerEnter", pair.Item1);
                }
            }
            touching = now;

            foreach (NavMeshAgent agent in Engine.Find<NavMeshAgent>().Where(a => a.enabled).ToList()) agent.Step(dt);
            foreach (Animator animator in Engine.Find<Animator>().Where(a => a.enabled).ToList()) animator.Step(dt);
        }
    }

    public struct AnimatorStateInfo
    {
        readonly string tag;
        internal AnimatorStateInfo(string tag) { this.tag = tag; }
        public bool IsTag(string tag) => this.tag == tag;
    }

    public class Animator : Behaviour
    {
        /// <summary>A state of the animation controller asset: entered by its trigger, left after its length.</summary>
        [Serializable]
        public class State
        {
            public string trigger;
            public int layer;
            public string tag = "";
            public float length = 1f;
            public List<AnimationEvent> events = new List<AnimationEvent>();
        }

        [Serializable]
        public class AnimationEvent
        {
            public float time;
            public string functionName;
        }

        public List<State> states = new List<State>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly HashSet<string> triggers = new HashSet<string>();
        readonly Dictionary<int, (State state, float time)> current = new Dictionary<int, (State, float)>();

        /// <summary>
        /// Floats and bools are stored but never read by Step. Unlike Unity's parameters, they
        /// drive no transitions.
        /// </summary>
        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetBool(string name, bool value) => bools[name] = value;

        public void SetTrigger(string name)
        {
            State state = states.Find(s => s.trigger == name);
            if (state == null) triggers.Add(name);
            else current[state.layer] = (state, 0f);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo(current.TryGetValue(layerIndex, out var s) ? s.state.tag : "");

        internal void Step(float dt)
        {
            foreach (int layer in current.Keys.ToList())
            {
                var (state, before) = current[layer];
                float after = before + dt;
                current[layer] = (state, after);
                foreach (AnimationEvent e in state.events.Where(e => e.time >= before && e.time < after)) Engine.SendMessage(gameObject, e.functionName);
                if (after >= state.length && current.TryGetValue(layer, out var now) && now.state == state && now.time == after) current.Remove(layer);
            }
        }
    }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public bool isStopped;
        public bool hasPath { get; private set; }
        public Vector3 velocity { get; private set; }
        Vector3 target;

        public Vector3 destination
        {
            get => target;
            set
            {
                target = value;
                hasPath = true;
            }
        }

        Vector3 ToTarget
        {
            get
            {
                Vector3 to = target - transform.position;
                to.y = 0;
                return to;
            }
        }

        public float remainingDistance => hasPath ? ToTarget.magnitude : 0f;
        public Vector3 desiredVelocity => hasPath && remainingDistance > stoppingDistance ? ToTarget.normalized * speed : Vector3.zero;

        /// <summary>
        /// Unity plans a path over the baked NavMesh, with acceleration and turn speed. Here the
        /// agent slides in a straight horizontal line at full speed and faces its move direction at
        /// once.
        /// </summary>
        internal void Step(float dt)
        {
            velocity = Vector3.zero;
            if (!hasPath || isStopped || remainingDistance <= stoppingDistance) return;
            Vector3 to = ToTarget;
            Vector3 move = to.normalized * Math.Min(speed * dt, to.magnitude);
            transform.position += move;
            transform.rotation = Quaternion.LookRotation(to);
            velocity = move / dt;
        }
    }
}
