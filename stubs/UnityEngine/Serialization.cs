// Stand-in for Unity's API: JsonUtility (handed to Newtonsoft.Json, public fields only) and the
// field handling of Unity's serializer that scene loading and Instantiate rely on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnlyResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj, bool prettyPrint)
        {
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, _settings);
        }

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, _settings);
        }

        private sealed class FieldsOnlyResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                // Only public instance fields are read and written; Unity's JsonUtility also takes
                // private fields marked [SerializeField].
                return objectType.GetFields(BindingFlags.Instance | BindingFlags.Public).Cast<MemberInfo>().ToList();
            }
        }
    }

    internal static class Serialized
    {
        private static IEnumerable<FieldInfo> Fields(object obj)
        {
            // Public fields marked [NonSerialized] are not excluded, so Instantiate copies them,
            // unlike Unity, whose serializer skips them.
            return obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).Where(field => !field.IsInitOnly);
        }

        // The project's own [Serializable] classes; framework types are kept by reference.
        private static bool IsSerializableClass(Type type)
        {
            return type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(type) && type.Assembly != typeof(object).Assembly;
        }

        private static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        /// <summary>
        /// Gives empty arrays, lists and [Serializable] class values to public fields left null,
        /// as Unity's scene loader leaves them.
        /// </summary>
        internal static void FillDefaults(object obj)
        {
            foreach (FieldInfo field in Fields(obj))
            {
                if (field.GetValue(obj) != null)
                {
                    continue;
                }
                Type type = field.FieldType;
                if (type.IsArray)
                {
                    field.SetValue(obj, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (IsList(type) || IsSerializableClass(type))
                {
                    object value = Activator.CreateInstance(type, true);
                    FillDefaults(value);
                    field.SetValue(obj, value);
                }
            }
        }

        internal static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            foreach (FieldInfo field in Fields(source))
            {
                field.SetValue(target, Clone(field.GetValue(source), map));
            }
        }

        // Arrays, lists and [Serializable] class values are copied deep; a reference to an object
        // inside the cloned hierarchy points at its clone.
        private static object Clone(object value, Dictionary<object, object> map)
        {
            if (value == null)
            {
                return null;
            }
            object mapped;
            if (value is Object && map.TryGetValue(value, out mapped))
            {
                return mapped;
            }
            Type type = value.GetType();
            if (type.IsArray)
            {
                Array source = (Array)value;
                Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; ++i)
                {
                    copy.SetValue(Clone(source.GetValue(i), map), i);
                }
                return copy;
            }
            if (IsList(type))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    copy.Add(Clone(item, map));
                }
                return copy;
            }
            if (IsSerializableClass(type))
            {
                object copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }
    }
}
