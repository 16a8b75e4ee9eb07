// Stand-in for Unity's Component and MonoBehaviour. MonoBehaviour's Awake, Update, LateUpdate and
// OnDestroy are found by name and run as Unity runs them: Awake when added, the frame's two from
// HostFrame, OnDestroy when destroyed.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public Component GetComponent(Type type)
        {
            return gameObject.GetComponent(type);
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return (T)gameObject.GetComponentInChildren(typeof(T), false);
        }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            return gameObject.GetComponentsInChildren(typeof(T), false).Cast<T>().ToArray();
        }

        internal virtual Component CopyFor()
        {
            return (Component)CopyObject();
        }

        internal override void OnDestroyed()
        {
            gameObject.Detach(this);
            base.OnDestroyed();
        }
    }

    public class MonoBehaviour : Component
    {
        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            Call("OnDestroy");
        }

        /// <summary>
        /// Like Unity, an exception thrown by a message is logged and the frame goes on.
        /// </summary>
        internal void Call(string message)
        {
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                method?.Invoke(this, null);
            }
            catch (TargetInvocationException exception)
            {
                Console.Error.WriteLine(exception.InnerException);
            }
        }
    }
}
