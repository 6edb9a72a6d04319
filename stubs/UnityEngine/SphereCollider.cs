// Stand-in for UnityEngine.SphereCollider, centred on its object.
namespace UnityEngine
{
    public class SphereCollider : Component
    {
        public float radius = 0.5f;
    }
}
