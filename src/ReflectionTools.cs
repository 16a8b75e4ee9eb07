using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace OrdemDoArtesao
{
    /// <summary>
    /// Reaches the game's types and members by name. Fields and properties are found public or
    /// not, declared on the type or a base. A null target or type, or a missing member, gives null,
    /// false or the fallback rather than a throw; an exception thrown by an invoked method or a
    /// getter is passed on.
    /// </summary>
    internal static class ReflectionTools
    {
        private const BindingFlags InstanceFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private const BindingFlags StaticFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>();

        /// <summary>
        /// Searches every loaded assembly for the full name (nested types as "Outer+Inner"). Only
        /// found types are cached, so a type whose assembly loads later is still found.
        /// </summary>
        internal static Type FindType(string fullName)
        {
            lock (TypeCache)
            {
                if (TypeCache.TryGetValue(fullName, out Type cached)) return cached;
                Type type = AppDomain.CurrentDomain.GetAssemblies()
                    .Select(assembly => assembly.GetType(fullName, false)).FirstOrDefault(found => found != null);
                if (type != null) TypeCache[fullName] = type;
                return type;
            }
        }

        internal static object GetStatic(Type type, string name) => Read(FindMember(type, name, StaticFlags), null);

        internal static object Get(object target, string name) => target == null ? null : Read(FindMember(target.GetType(), name, InstanceFlags), target);

        /// <summary>
        /// Returns true when it set something: the member exists, is writable and takes the value.
        /// </summary>
        internal static bool Set(object target, string name, object value)
        {
            MemberInfo member = target == null ? null : FindMember(target.GetType(), name, InstanceFlags);
            FieldInfo field = member as FieldInfo;
            PropertyInfo property = member as PropertyInfo;
            Type type = field != null ? field.FieldType : property != null && property.CanWrite ? property.PropertyType : null;
            if (type == null || !Accepts(type, value)) return false;
            if (field != null) field.SetValue(target, value);
            else property.SetValue(target, value, null);
            return true;
        }

        internal static bool GetBool(object target, string name, bool fallback) => Get(target, name) is bool value ? value : fallback;
        internal static int GetInt(object target, string name, int fallback) => Get(target, name) is int value ? value : fallback;
        internal static float GetFloat(object target, string name, float fallback) => Get(target, name) is float value ? value : fallback;

        /// <summary>
        /// Sets an enum member from the name of one of its values, such as "SingleLine".
        /// </summary>
        internal static bool SetEnumProperty(object target, string name, string valueName)
        {
            MemberInfo member = target == null ? null : FindMember(target.GetType(), name, InstanceFlags);
            Type type = member is FieldInfo ? ((FieldInfo)member).FieldType : (member as PropertyInfo)?.PropertyType;
            return type != null && type.IsEnum && Enum.IsDefined(type, valueName) && Set(target, name, Enum.Parse(type, valueName));
        }

        internal static FieldInfo FindField(Type type, string name) => FindField(type, name, InstanceFlags);

        internal static MethodInfo FindStaticMethod(Type type, string name, int parameterCount)
        {
            return type?.GetMethods(StaticFlags | BindingFlags.FlattenHierarchy)
                .FirstOrDefault(method => method.Name == name && method.GetParameters().Length == parameterCount);
        }

        /// <summary>
        /// The first method of that name whose parameters take the arguments: as many, each of a
        /// fitting type, null only for a reference or nullable type.
        /// </summary>
        internal static MethodInfo FindCompatibleMethod(Type type, string name, object[] arguments)
        {
            object[] given = arguments ?? new object[0];
            return type?.GetMethods(InstanceFlags | BindingFlags.Static).FirstOrDefault(method => method.Name == name
                && method.GetParameters().Length == given.Length
                && method.GetParameters().Select((parameter, index) => Accepts(parameter.ParameterType, given[index])).All(fits => fits));
        }

        internal static object Invoke(object target, string name, params object[] arguments)
        {
            MethodInfo method = target == null ? null : FindCompatibleMethod(target.GetType(), name, arguments);
            return method == null ? null : method.Invoke(target, arguments ?? new object[0]);
        }

        internal static IList AsList(object value) => value as IList;

        /// <summary>
        /// The GameObject itself, or the one that a component sits on.
        /// </summary>
        internal static GameObject AsGameObject(object value)
        {
            Component component = value as Component;
            return component != null ? component.gameObject : value as GameObject;
        }

        internal static RectTransform AsRectTransform(object value)
        {
            GameObject gameObject = AsGameObject(value);
            return gameObject == null ? null : gameObject.transform as RectTransform;
        }

        /// <summary>
        /// Inactive children included.
        /// </summary>
        internal static Component[] GetComponentsInChildren(GameObject root, Type type)
        {
            return root == null || type == null ? new Component[0] : root.GetComponentsInChildren(type, true);
        }

        private static MemberInfo FindMember(Type type, string name, BindingFlags flags)
        {
            FieldInfo field = FindField(type, name, flags);
            if (field != null) return field;
            for (Type current = type; current != null; current = current.BaseType)
            {
                PropertyInfo property = current.GetProperty(name, flags | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0) return property;
            }
            return null;
        }

        private static FieldInfo FindField(Type type, string name, BindingFlags flags)
        {
            for (Type current = type; current != null; current = current.BaseType)
            {
                FieldInfo field = current.GetField(name, flags | BindingFlags.DeclaredOnly);
                if (field != null) return field;
            }
            return null;
        }

        private static object Read(MemberInfo member, object target)
        {
            if (member is FieldInfo) return ((FieldInfo)member).GetValue(target);
            PropertyInfo property = member as PropertyInfo;
            return property != null && property.CanRead ? property.GetValue(target, null) : null;
        }

        private static bool Accepts(Type type, object value)
        {
            return value == null ? !type.IsValueType || Nullable.GetUnderlyingType(type) != null : type.IsInstanceOfType(value);
        }
    }
}
