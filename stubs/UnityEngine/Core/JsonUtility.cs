// Stand-in for Unity's JsonUtility: Unity's field rules (public or [SerializeField] fields of [Serializable] types,
// no properties, no [NonSerialized], missing fields keep their defaults) on top of Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateParseHandling = DateParseHandling.None,
            NullValueHandling = NullValueHandling.Include
        };

        public static string ToJson(object obj)
        {
            return obj == null ? string.Empty : JsonConvert.SerializeObject(obj, settings);
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
                return null;
            // Creates any type, UnityEngine.Object types included, unlike Unity, whose FromJson
            // does not accept those types.
            object result = Activator.CreateInstance(type, true);
            JsonConvert.PopulateObject(json, result, settings);
            return result;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (!string.IsNullOrEmpty(json))
                JsonConvert.PopulateObject(json, objectToOverwrite, settings);
        }

        private sealed class UnityFieldResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                bool collection = objectType.IsArray || typeof(IList).IsAssignableFrom(objectType) && !typeof(Object).IsAssignableFrom(objectType);
                if (collection || objectType.IsPrimitive || objectType.IsEnum || objectType == typeof(string))
                    return base.CreateContract(objectType);
                return CreateObjectContract(objectType);
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                // Leaves out UnityEngine.Object fields and arrays or lists of them, unlike Unity,
                // which writes such references as instance IDs.
                return Engine.SerializedFields(objectType)
                    .Where(f => !IsObjectReference(f.FieldType))
                    .Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                property.ValueProvider = new NeverNull(property.ValueProvider, ((FieldInfo)member).FieldType);
                return property;
            }

            private static bool IsObjectReference(Type t)
            {
                Type element = t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : t;
                return typeof(Object).IsAssignableFrom(element);
            }
        }

        // Unity writes a null string, array, list or serializable class as an empty one.
        private sealed class NeverNull : IValueProvider
        {
            private readonly IValueProvider inner;
            private readonly Type type;

            public NeverNull(IValueProvider inner, Type type)
            {
                this.inner = inner;
                this.type = type;
            }

            public void SetValue(object target, object value) { inner.SetValue(target, value); }

            public object GetValue(object target)
            {
                object value = inner.GetValue(target);
                if (value != null)
                    return value;
                if (type == typeof(string))
                    return string.Empty;
                if (type.IsArray)
                    return Array.CreateInstance(type.GetElementType(), 0);
                return Activator.CreateInstance(type, true);
            }
        }
    }
}
