// Stand-in for UnityEngine.MonoBehaviour: Engine calls its messages.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Component
    {
        internal bool awake, started;
        private readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        public bool isActiveAndEnabled { get; private set; }

        // Awake once, then OnEnable or OnDisable as the object is shown or hidden.
        internal void SetLive(bool live)
        {
            if (live == isActiveAndEnabled)
            {
                return;
            }
            if (!awake)
            {
                awake = true;
                Engine.Call(this, "Awake");
            }
            isActiveAndEnabled = live;
            coroutines.Clear();
            Engine.Call(this, live ? "OnEnable" : "OnDisable");
        }

        // Runs to the first yield now; each `yield return null` goes on next frame.
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                coroutines.Add(routine);
            }
        }

        internal void StepCoroutines()
        {
            foreach (var routine in coroutines.ToArray())
            {
                if (!routine.MoveNext())
                {
                    coroutines.Remove(routine);
                }
            }
        }
    }
}
