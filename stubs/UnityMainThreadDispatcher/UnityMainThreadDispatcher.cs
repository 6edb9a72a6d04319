// Stand-in for PimDeWitte's UnityMainThreadDispatcher: actions queued from any thread run in its next Update.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PimDeWitte.UnityMainThreadDispatcher
{
    public class UnityMainThreadDispatcher : MonoBehaviour
    {
        private static UnityMainThreadDispatcher instance;
        private readonly Queue<Action> actions = new Queue<Action>();

        public static UnityMainThreadDispatcher Instance()
        {
            // Gives null until an instance has woken, whereas the public dispatcher throws when
            // none exists.
            return instance;
        }

        public void Enqueue(Action action)
        {
            lock (actions)
            {
                actions.Enqueue(action);
            }
        }

        private void Awake()
        {
            instance = this;
        }

        private void Update()
        {
            Action[] queued;
            lock (actions)
            {
                queued = actions.ToArray();
                actions.Clear();
            }
            foreach (var action in queued)
            {
                action();
            }
        }
    }
}
