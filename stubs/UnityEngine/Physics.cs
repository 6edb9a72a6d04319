// Stand-in for UnityEngine.Physics: rays against the sphere colliders of active objects.
using System;

namespace UnityEngine
{
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            hitInfo = default;
            float nearest = float.MaxValue;
            direction /= (float)Math.Sqrt(Vector3.Dot(direction, direction));
            foreach (var gameObject in Engine.objects)
            {
                var sphere = gameObject.GetComponent<SphereCollider>();
                if (sphere == null || !gameObject.activeInHierarchy)
                {
                    continue;
                }
                var toCentre = gameObject.transform.position - origin;
                float along = Vector3.Dot(toCentre, direction);
                // The radius is used as set, while Unity scales a sphere collider's radius by its
                // object's scale.
                float inside = sphere.radius * sphere.radius - (Vector3.Dot(toCentre, toCentre) - along * along);
                float distance = along - (float)Math.Sqrt(inside);
                if (inside >= 0 && distance >= 0 && distance < nearest)
                {
                    nearest = distance;
                    hitInfo = new RaycastHit { point = origin + direction * distance, transform = gameObject.transform };
                }
            }
            return hitInfo.transform != null;
        }
    }
}
