// Stand-in for the Unity engine's physics and camera (Collider, BoxCollider, MeshCollider, Physics,
// Camera): raycasts against enabled boxes of active objects; the renderer is not rebuilt, so the
// camera looks straight down and screen point (x, y) is world (x, z).
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal bool Intersect(Vector3 origin, Vector3 direction, out float distance)
        {
            distance = 0;
            Quaternion inverse = Quaternion.Inverse(transform.rotation);
            Vector3 s = transform.lossyScale;
            Vector3 o = inverse * (origin - transform.position);
            Vector3 d = inverse * direction;
            float[] lo = { o.x / s.x, o.y / s.y, o.z / s.z };
            float[] ld = { d.x / s.x, d.y / s.y, d.z / s.z };
            float[] min = { center.x - size.x / 2, center.y - size.y / 2, center.z - size.z / 2 };
            float[] max = { center.x + size.x / 2, center.y + size.y / 2, center.z + size.z / 2 };
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ld[i]) < 1e-7f)
                {
                    if (lo[i] < min[i] || lo[i] > max[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min[i] - lo[i]) / ld[i], t2 = (max[i] - lo[i]) / ld[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            // A ray that starts inside a box does not hit it, as in Unity.
            distance = near;
            return near <= far && near >= 0;
        }
    }

    /// <summary>
    /// Raycasts here test only boxes, so a mesh collider is never hit, unlike Unity, where rays hit
    /// mesh colliders too.
    /// </summary>
    public class MeshCollider : Collider { }

    public class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            bool found = false;
            Vector3 dir = direction.normalized;
            foreach (var box in Engine.boxes)
            {
                if (!box.enabled || (layerMask & (1 << box.gameObject.layer)) == 0 || !box.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (box.Intersect(origin, dir, out float t) && t <= maxDistance && (!found || t < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { collider = box, distance = t };
                    found = true;
                }
            }
            return found;
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                // Returns the first active, enabled camera without the MainCamera tag check that
                // Unity makes.
                foreach (var cam in Engine.cameras)
                {
                    if (cam.isActiveAndEnabled)
                    {
                        return cam;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Unlike Unity, the camera's position and projection are ignored; the ray starts at height
        /// 100, so anything above that is never hit.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position) => new Ray(new Vector3(position.x, 100, position.y), Vector3.down);
    }
}
