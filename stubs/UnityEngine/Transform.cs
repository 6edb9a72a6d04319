// Stand-in for UnityEngine.Transform, with no hierarchy or rotation: local is world.
namespace UnityEngine
{
    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = Vector3.one;

        public Vector3 localPosition
        {
            get => position;
            set => position = value;
        }

        public Vector3 TransformPoint(Vector3 point) =>
            position + new Vector3(point.x * localScale.x, point.y * localScale.y, point.z * localScale.z);

        public Vector3 TransformDirection(Vector3 direction) => direction;
    }
}
