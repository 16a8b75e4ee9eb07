// Stand-in for Unity's UnityEngine assembly: only what the plug-in, the game's stand-in and the
// example host call. A destroyed object compares equal to null, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        private bool _destroyed;

        public Object()
        {
            Live.Add(this);
        }

        public virtual string name { get; set; }

        public static bool operator ==(Object left, Object right)
        {
            return IsNull(left) ? IsNull(right) : ReferenceEquals(left, right);
        }

        public static bool operator !=(Object left, Object right)
        {
            return !(left == right);
        }

        public static implicit operator bool(Object value)
        {
            return !IsNull(value);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Copies the GameObject with its children and components under the parent, keeping local
        /// layout. References inside the copied tree point at the copies; events start with no
        /// runtime listeners, as Unity's do.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = original.CopyTree(copies);
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            foreach (Object clone in copies.Values) clone.RemapFields(copies);
            return copy;
        }

        /// <summary>
        /// Destroys at once: the object and, for a GameObject, its components and children
        /// compare equal to null from here on.
        /// </summary>
        public static void Destroy(Object value)
        {
            if (!IsNull(value)) value.OnDestroyed();
        }

        public static void DestroyImmediate(Object value)
        {
            Destroy(value);
        }

        internal virtual void OnDestroyed()
        {
            _destroyed = true;
            Live.Remove(this);
        }

        internal Object CopyObject()
        {
            Object copy = (Object)MemberwiseClone();
            Live.Add(copy);
            return copy;
        }

        private void RemapFields(Dictionary<Object, Object> copies)
        {
            for (Type type = GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(this);
                    Object copy;
                    if (value is Object && copies.TryGetValue((Object)value, out copy)) field.SetValue(this, copy);
                    else if (value is Events.UnityEventBase) field.SetValue(this, Activator.CreateInstance(value.GetType()));
                }
            }
        }

        internal static bool IsNull(Object value)
        {
            return ReferenceEquals(value, null) || value._destroyed;
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.Live.OfType<T>().ToArray();
        }
    }

    public class Sprite : Object
    {
    }

    public class MissingComponentException : Exception
    {
        public MissingComponentException(string message) : base(message)
        {
        }
    }
}
