// Stand-in for UnityEngine.Component.
namespace UnityEngine
{
    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;
    }
}
