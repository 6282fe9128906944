// Stand-in for UnityEngine.JsonUtility (Unity engine): JSON of an object's serialized fields, by Unity's rules.
using System;
using UnityStandIn;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            return obj == null ? "" : SerializedFields.Write(obj, prettyPrint);
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            Type t = typeof(T);
            if (SerializedFields.IsEngineObject(t))
                throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{t.Name}.'");
            object target = SerializedFields.CreateInstance(t);
            SerializedFields.Populate(target, json, null);
            return (T)target;
        }
    }
}
