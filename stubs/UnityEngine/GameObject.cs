// Stand-in for Unity's GameObject: a named node with components, active or not, whose transform
// holds its children.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private List<Component> _components = new List<Component>();
        private bool _active = true;

        /// <summary>
        /// A RectTransform among the types takes the place of the plain Transform.
        /// </summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Attach(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            foreach (Type type in components) if (type != typeof(RectTransform)) AddComponent(type);
        }

        public Transform transform { get; private set; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only the flag changes; Unity also runs OnEnable or OnDisable on the components.
            _active = value;
        }

        /// <summary>
        /// Runs the component's Awake, as Unity does when a component is added.
        /// </summary>
        public Component AddComponent(Type type)
        {
            // Unity also runs OnEnable when a component is added to an active object; this stub
            // does not.
            Component component = Attach((Component)Activator.CreateInstance(type, true));
            (component as MonoBehaviour)?.Call("Awake");
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return _components.FirstOrDefault(type.IsInstanceOfType);
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)GetComponent(typeof(T));
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> found = new List<Component>();
            Collect(type, includeInactive, found);
            return found.ToArray();
        }

        private void Collect(Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !_active) return;
            found.AddRange(_components.Where(type.IsInstanceOfType));
            foreach (Transform child in transform) child.gameObject.Collect(type, includeInactive, found);
        }

        private Component Attach(Component component)
        {
            component.gameObject = this;
            _components.Add(component);
            return component;
        }

        internal void Detach(Component component)
        {
            _components.Remove(component);
        }

        internal GameObject CopyTree(Dictionary<Object, Object> copies)
        {
            GameObject copy = (GameObject)CopyObject();
            copies[this] = copy;
            copy._components = new List<Component>();
            foreach (Component component in _components)
            {
                Component clone = copy.Attach(component.CopyFor());
                copies[component] = clone;
            }
            copy.transform = (Transform)copies[transform];
            foreach (Transform child in transform) child.gameObject.CopyTree(copies).transform.SetParent(copy.transform, false);
            return copy;
        }

        internal override void OnDestroyed()
        {
            transform.SetParent(null, false);
            foreach (Transform child in transform) Destroy(child.gameObject);
            foreach (Component component in _components.ToArray()) component.OnDestroyed();
            base.OnDestroyed();
        }
    }
}
