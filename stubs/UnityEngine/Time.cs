// Stand-in for UnityEngine.Time, set by Engine.Step.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime;
        public static int frameCount;
    }
}
