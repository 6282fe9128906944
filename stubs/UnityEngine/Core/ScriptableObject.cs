// Stand-in for UnityEngine.ScriptableObject (Unity engine): CreateInstance calls Awake and OnEnable.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    /// <summary>
    /// Instances stay in Loaded until DestroyNow removes them.
    /// </summary>
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> Loaded = new List<ScriptableObject>();

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var instance = (T)Activator.CreateInstance(typeof(T), true);
            Wake(instance);
            return instance;
        }

        internal static void Wake(ScriptableObject instance)
        {
            Loaded.Add(instance);
            Messages.Call(instance, "Awake");
            Messages.Call(instance, "OnEnable");
        }
    }
}
