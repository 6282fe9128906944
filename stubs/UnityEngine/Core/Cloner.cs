// Stand-in for Unity's Instantiate (Unity engine internals): deep-clones a GameObject tree or a ScriptableObject,
// copying the fields Unity serializes and re-pointing references inside the tree to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    public static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // A ScriptableObject or another asset: a copy of its fields.
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopySerialized(original, copy, new Dictionary<Object, Object>(), 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so)
                {
                    ScriptableObject.Wake(so);
                }
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CreateTree(source, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component)
                {
                    CopySerialized(pair.Key, pair.Value, map, 0);
                }
            }
            root.name = source.name + "(Clone)";
            if (parent != null)
            {
                root.transform.SetParent(parent, worldSpace && position == null);
            }
            if (position != null)
            {
                root.transform.position = position.Value;
                root.transform.rotation = rotation.Value;
            }
            if (source.m_ActiveSelf)
            {
                root.SetActive(true);
            }
            return map[original];
        }

        static GameObject CreateTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            go.m_ActiveSelf = map.Count > 0 && source.m_ActiveSelf;
            go.tag = source.tag;
            go.layer = source.layer;
            if (source.transform is RectTransform)
            {
                go.ReplaceTransform(new RectTransform());
            }
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var component in source.ComponentList)
            {
                if (component is Transform || !Object.IsAlive(component))
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                go.AttachComponent(copy);
                map[component] = copy;
            }
            foreach (var child in source.transform.Children)
            {
                var childCopy = CreateTree(child.gameObject, map);
                childCopy.transform.SetParent(go.transform, false);
            }
            return go;
        }

        static void CopySerialized(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (var field in SerializedFields.Of(source.GetType()))
            {
                field.SetValue(target, CopyValue(field.GetValue(source), map, depth));
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    // A null field stays null in the copy; Unity's serializer fills a null field
                    // of a plain serializable class (not a SerializeReference one) with a new
                    // default instance.
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (var i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
                    }
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                    {
                        listCopy.Add(CopyValue(item, map, depth));
                    }
                    return listCopy;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || depth > 10)
            {
                return value;
            }
            if (type.IsValueType)
            {
                var boxed = RuntimeHelpers.GetObjectValue(value);
                CopySerialized(value, boxed, map, depth + 1);
                return boxed;
            }
            var copy = SerializedFields.CreateInstance(type);
            CopySerialized(value, copy, map, depth + 1);
            return copy;
        }
    }
}
