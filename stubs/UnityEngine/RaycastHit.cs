// Stand-in for UnityEngine.RaycastHit.
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's, this carries only point and transform, both plain settable fields.
    /// </summary>
    public struct RaycastHit
    {
        public Vector3 point;
        public Transform transform;
    }
}
