// Stand-in for the Unity engine's frame loop, which the start and the tests step.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();

        // One frame: Start for what has not started, then the coroutines, then Update.
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            var live = objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.isActiveAndEnabled).ToList();
            foreach (var behaviour in live.Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (var behaviour in live.Where(b => b.isActiveAndEnabled))
            {
                behaviour.StepCoroutines();
            }
            foreach (var behaviour in live.Where(b => b.isActiveAndEnabled))
            {
                Call(behaviour, "Update");
            }
            Time.frameCount++;
        }

        // Quitting: OnDisable, then OnDestroy, for every object; the next scene starts empty.
        public static void Shutdown()
        {
            foreach (var behaviours in objects.Select(o => o.components.OfType<MonoBehaviour>().ToList()).ToList())
            {
                behaviours.ForEach(b => b.SetLive(false));
                behaviours.Where(b => b.awake).ToList().ForEach(b => Call(b, "OnDestroy"));
            }
            objects.Clear();
            Application.isQuitting = false;
        }

        // As in the engine, an exception out of a message is logged and the frame goes on.
        internal static void Call(MonoBehaviour behaviour, string message)
        {
            try
            {
                behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException.GetType().Name + ": " + e.InnerException.Message);
            }
        }
    }
}
