using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Campaigns
{
    /// <summary>
    /// Drops destroyed Unity objects out of every static event field after a scene unloads.
    /// Static fields outlive scenes, so anything that subscribes to a static C# event with a
    /// MonoBehaviour method and doesn't unsubscribe in OnDestroy leaves the event pointing at a
    /// destroyed GameObject, which surfaces as MissingReferenceException in the next scene.
    ///
    /// A destroyed Unity object still has a C# reference but compares equal to null through
    /// Unity's overloaded operator, so the sweep removes handlers whose target is a Unity object
    /// that tests equal to null that way.
    /// </summary>
    public static class StaticEventSweeper
    {
        static List<FieldInfo> _delegateFields;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Register()
        {
            // Removing before adding keeps the handler single even if registration runs twice, for
            // example with domain reload turned off in the editor.
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
            SceneManager.sceneUnloaded += OnSceneUnloaded;
        }

        private static void OnSceneUnloaded(Scene scene)
        {
            try
            {
                int removed = Sweep(out List<string> report);
                if (removed > 0)
                {
                    LogReport(scene, removed, report);
                }
            }
            catch (Exception exception)
            {
                // A sweep that can't run must not block the scene teardown it's called from
                Debug.LogWarning($"STATIC_EVENT_SWEEPER : sweep after unloading {scene.name} failed: {exception.Message}");
            }
        }

        /// <summary>Removes destroyed Unity objects from every static event field. Returns how many handlers were removed.</summary>
        public static int Sweep(out List<string> report)
        {
            report = new List<string>();
            int removed = 0;

            foreach (FieldInfo field in DelegateFields())
            {
                if (!(field.GetValue(null) is Delegate value))
                {
                    continue;
                }

                Delegate kept = value;
                foreach (Delegate handler in value.GetInvocationList())
                {
                    // The double negation forces Unity's overloaded != operator. A plain C# null
                    // check would miss a destroyed object.
                    if (handler.Target is UnityEngine.Object guarded && !(guarded != null))
                    {
                        // Handlers whose Target is not a Unity object, such as static methods or
                        // plain C# objects, are never removed.
                        kept = Delegate.Remove(kept, handler);
                        removed += 1;
                        report.Add($"{field.DeclaringType?.Name}.{field.Name} <- {handler.Method.DeclaringType?.Name}.{handler.Method.Name}");
                    }
                }

                // The field is written back only when something was removed. This leaves untouched
                // delegates exactly as they were.
                if (!ReferenceEquals(kept, value))
                {
                    field.SetValue(null, kept);
                }
            }

            return removed;
        }

        /// <summary>
        /// Every writable static delegate field declared in the game's own assembly - the events,
        /// plus the delegate fields some systems hang off statics the same way. Cached: the
        /// reflection scan runs once.
        /// </summary>
        private static IEnumerable<FieldInfo> DelegateFields()
        {
            if (_delegateFields != null)
            {
                return _delegateFields;
            }

            _delegateFields = new List<FieldInfo>();
            Type[] types;
            try
            {
                // Only this assembly is scanned, so static events declared in other assemblies are
                // never swept.
                types = typeof(StaticEventSweeper).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                // Types that failed to load come back as null entries, and the remaining types are
                // still scanned.
                types = Array.FindAll(exception.Types, type => type != null);
            }

            foreach (Type type in types)
            {
                if (type.IsGenericTypeDefinition)
                {
                    // Static fields of an open generic type can't be read - they need a closed type
                    continue;
                }
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
                {
                    // Const and readonly delegate fields cannot be assigned through SetValue, so
                    // they are skipped.
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType) && !field.IsLiteral && !field.IsInitOnly)
                    {
                        _delegateFields.Add(field);
                    }
                }
            }

            return _delegateFields;
        }

        private static void LogReport(Scene scene, int removed, List<string> report)
        {
            Debug.LogWarning($"STATIC_EVENT_SWEEPER : unloading {scene.name} left {removed} handler(s) on destroyed objects: {string.Join(", ", report)}");
        }
    }
}
