// Stand-in for UnityEngine.GameObject, with no hierarchy.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class GameObject
    {
        public string name;
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Always equals activeSelf in this stub; in Unity an inactive parent also makes
        /// activeInHierarchy false.
        /// </summary>
        public bool activeInHierarchy => activeSelf;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            (component as MonoBehaviour)?.SetLive(activeSelf);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            activeSelf = value;
            components.OfType<MonoBehaviour>().ToList().ForEach(b => b.SetLive(value));
        }
    }
}
