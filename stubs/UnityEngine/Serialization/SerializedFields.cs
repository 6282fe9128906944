// Stand-in for Unity's managed-object serializer (Unity engine): which fields Unity serializes, and their JSON form for JsonUtility and the asset loader.
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine.Serialization;

#pragma warning disable SYSLIB0050 // NotSerialized and Serializable are the flags Unity's rules read

namespace UnityStandIn
{
    public static class SerializedFields
    {
        private enum Kind { Unsupported, Simple, EngineObject, List, Array, Composite }

        private sealed class Entry
        {
            public FieldInfo Field;
            public bool IsRef;
            public string[] FormerNames;
        }

        private const int MaxDepth = 10;
        private const string TypeKey = "$type";
        private static readonly ConcurrentDictionary<Type, Kind> Kinds = new ConcurrentDictionary<Type, Kind>();
        private static readonly ConcurrentDictionary<Type, Entry[]> Entries = new ConcurrentDictionary<Type, Entry[]>();
        private static readonly ConcurrentDictionary<string, Type> TypesByName = new ConcurrentDictionary<string, Type>();

        public static IEnumerable<FieldInfo> Of(Type t)
        {
            return EntriesOf(t).Select(e => e.Field);
        }

        public static void Populate(object target, string json, Func<string, Type, object> resolveObjectRef)
        {
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip, MaxDepth = 256 });
            }
            catch (JsonException ex)
            {
                throw new ArgumentException("JSON parse error: " + ex.Message, ex);
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                ReadInto(target, doc.RootElement, resolveObjectRef);
            }
        }

        internal static bool IsEngineObject(Type t)
        {
            for (Type b = t; b != null; b = b.BaseType)
                if (b.FullName == "UnityEngine.Object") return true;
            return false;
        }

        internal static object CreateInstance(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                return RuntimeHelpers.GetUninitializedObject(t);
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        // ---- which fields ----

        private static Entry[] EntriesOf(Type t)
        {
            return Entries.GetOrAdd(t, type =>
            {
                var chain = new List<Type>();
                for (Type b = type; b != null && b != typeof(object) && b != typeof(ValueType); b = b.BaseType) chain.Insert(0, b);
                var list = new List<Entry>();
                foreach (Type declaring in chain)
                {
                    foreach (FieldInfo f in declaring.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                        bool isRef = HasAttribute(f, "SerializeReference");
                        if (!f.IsPublic && !isRef && !HasAttribute(f, "SerializeField")) continue;
                        if (isRef ? !RefCapable(f.FieldType) : Classify(f.FieldType) == Kind.Unsupported) continue;
                        list.Add(new Entry
                        {
                            Field = f,
                            IsRef = isRef,
                            FormerNames = f.GetCustomAttributes<FormerlySerializedAsAttribute>(false).Select(a => a.OldName).ToArray()
                        });
                    }
                }
                return list.ToArray();
            });
        }

        private static bool HasAttribute(FieldInfo f, string name)
        {
            foreach (CustomAttributeData a in f.CustomAttributes)
            {
                string n = a.AttributeType.FullName;
                if (n == "UnityEngine." + name || n == "UnityEngine." + name + "Attribute") return true;
            }
            return false;
        }

        private static bool RefCapable(Type t)
        {
            Type element = ElementType(t);
            if (element != null) t = element;
            return !t.IsValueType && t != typeof(string) && !IsEngineObject(t) && ElementType(t) == null && !typeof(Delegate).IsAssignableFrom(t);
        }

        private static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        private static Kind Classify(Type t)
        {
            return Kinds.GetOrAdd(t, type =>
            {
                if (type.IsEnum || type == typeof(string) || (type.IsPrimitive && type != typeof(IntPtr) && type != typeof(UIntPtr))) return Kind.Simple;
                if (IsEngineObject(type)) return Kind.EngineObject;
                Type element = ElementType(type);
                if (element != null)
                {
                    Kind ek = Classify(element);
                    if (ek != Kind.Simple && ek != Kind.EngineObject && ek != Kind.Composite) return Kind.Unsupported;
                    return type.IsArray ? Kind.Array : Kind.List;
                }
                if (type.IsArray || type.IsInterface || type.IsAbstract || type.ContainsGenericParameters || type.IsPointer || type.IsByRef
                    || typeof(Delegate).IsAssignableFrom(type) || type.Assembly == typeof(object).Assembly
                    || (type.Namespace != null && type.Namespace.StartsWith("System", StringComparison.Ordinal))) return Kind.Unsupported;
                if ((type.Attributes & TypeAttributes.Serializable) != 0) return Kind.Composite;
                if (type.IsValueType && type.Namespace != null && type.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal)) return Kind.Composite;
                return Kind.Unsupported;
            });
        }

        // ---- writing ----

        internal static string Write(object obj, bool pretty)
        {
            var buffer = new ArrayBufferWriter<byte>();
            var options = new JsonWriterOptions { Indented = pretty, IndentSize = 4, NewLine = "\n", Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var w = new Utf8JsonWriter(buffer, options))
            {
                Type t = obj.GetType();
                if (Classify(t) == Kind.Simple || ElementType(t) != null)
                {
                    w.WriteStartObject();
                    w.WriteEndObject();
                }
                else WriteObject(w, obj, false, 0);
            }
            return Encoding.UTF8.GetString(buffer.WrittenSpan);
        }

        private static void WriteObject(Utf8JsonWriter w, object obj, bool withType, int depth)
        {
            Type t = obj.GetType();
            w.WriteStartObject();
            if (withType) w.WriteString(TypeKey, t.FullName + ", " + t.Assembly.GetName().Name);
            foreach (Entry e in EntriesOf(t))
            {
                Type ft = e.Field.FieldType;
                Type inner = ElementType(ft) ?? ft;
                Kind k = Classify(inner);
                // Fields that hold engine objects are left out of the JSON here unless they are
                // marked SerializeReference. Unity's JsonUtility writes such a field as an object
                // with an instanceID entry.
                if (!e.IsRef && k == Kind.EngineObject) continue;
                if (depth >= MaxDepth && (e.IsRef || (k == Kind.Composite && !inner.IsValueType))) continue;
                w.WritePropertyName(e.Field.Name);
                WriteValue(w, e.Field.GetValue(obj), ft, e.IsRef, depth + 1);
            }
            w.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter w, object value, Type t, bool isRef, int depth)
        {
            Type element = ElementType(t);
            if (element != null)
            {
                w.WriteStartArray();
                if (value != null)
                    foreach (object item in (IEnumerable)value) WriteValue(w, item, element, isRef, depth);
                w.WriteEndArray();
            }
            else if (isRef)
            {
                if (value == null) w.WriteNullValue();
                else WriteObject(w, value, true, depth);
            }
            else if (Classify(t) == Kind.Composite) WriteObject(w, value ?? CreateInstance(t), false, depth);
            else WriteSimple(w, value, t);
        }

        private static void WriteSimple(Utf8JsonWriter w, object value, Type t)
        {
            if (t == typeof(string)) w.WriteStringValue((string)value ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)value);
            else if (t == typeof(float)) WriteReal(w, (float)value, ((float)value).ToString("R", CultureInfo.InvariantCulture));
            else if (t == typeof(double)) WriteReal(w, (double)value, ((double)value).ToString("R", CultureInfo.InvariantCulture));
            else if (t == typeof(char)) w.WriteNumberValue((char)value);
            else if (Type.GetTypeCode(t) == TypeCode.UInt64) w.WriteNumberValue(Convert.ToUInt64(value, CultureInfo.InvariantCulture));
            else w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
        }

        private static void WriteReal(Utf8JsonWriter w, double value, string text)
        {
            if (double.IsNaN(value) || double.IsInfinity(value)) w.WriteStringValue(text);
            else w.WriteRawValue(text);
        }

        // ---- reading ----

        private static void ReadInto(object target, JsonElement obj, Func<string, Type, object> resolve)
        {
            var props = new Dictionary<string, JsonElement>();
            foreach (JsonProperty p in obj.EnumerateObject()) props[p.Name] = p.Value;
            foreach (Entry e in EntriesOf(target.GetType()))
            {
                if (!props.TryGetValue(e.Field.Name, out JsonElement value))
                {
                    string former = e.FormerNames.FirstOrDefault(props.ContainsKey);
                    if (former == null) continue;
                    value = props[former];
                }
                if (TryRead(value, e.Field.FieldType, e.IsRef, e.Field.GetValue(target), resolve, out object result))
                    e.Field.SetValue(target, result);
            }
        }

        private static bool TryRead(JsonElement e, Type t, bool isRef, object existing, Func<string, Type, object> resolve, out object result)
        {
            result = null;
            Type element = ElementType(t);
            if (element != null)
            {
                if (e.ValueKind != JsonValueKind.Array || (Classify(element) == Kind.EngineObject && resolve == null)) return false;
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (JsonElement item in e.EnumerateArray())
                    list.Add(TryRead(item, element, isRef, null, resolve, out object v) ? v : DefaultElement(element, isRef));
                if (t.IsArray)
                {
                    Array array = Array.CreateInstance(element, list.Count);
                    list.CopyTo(array, 0);
                    result = array;
                }
                else result = list;
                return true;
            }
            Kind kind = Classify(t);
            if (isRef || (kind == Kind.Unsupported && (t.IsAbstract || t.IsInterface))) return TryReadObject(e, t, true, existing, resolve, out result);
            switch (kind)
            {
                case Kind.Simple:
                    return TryReadSimple(e, t, out result);
                case Kind.EngineObject:
                    if (e.ValueKind == JsonValueKind.Null) return true;
                    // An engine-object reference is read here only from a JSON string, which is
                    // handed to the resolver together with the field type. Unity's JSON holds an
                    // object with an instanceID instead.
                    if (e.ValueKind != JsonValueKind.String || resolve == null) return false;
                    object o = resolve(e.GetString(), t);
                    result = t.IsInstanceOfType(o) ? o : null;
                    return true;
                case Kind.Composite:
                    return TryReadObject(e, t, false, existing, resolve, out result);
                default:
                    return false;
            }
        }

        private static object DefaultElement(Type t, bool isRef)
        {
            if (isRef) return null;
            if (t == typeof(string)) return "";
            if (t.IsValueType || Classify(t) == Kind.Composite) return CreateInstance(t);
            return null;
        }

        private static bool TryReadObject(JsonElement e, Type t, bool isRef, object existing, Func<string, Type, object> resolve, out object result)
        {
            result = null;
            if (e.ValueKind == JsonValueKind.Null) return isRef;
            if (e.ValueKind != JsonValueKind.Object) return false;
            Type actual = t;
            if (e.TryGetProperty(TypeKey, out JsonElement typeName) && typeName.ValueKind == JsonValueKind.String)
            {
                Type named = ResolveType(typeName.GetString());
                if (named != null && t.IsAssignableFrom(named)) actual = named;
            }
            if (actual.IsAbstract || actual.IsInterface) return false;
            object target = existing != null && existing.GetType() == actual ? existing : CreateInstance(actual);
            ReadInto(target, e, resolve);
            result = target;
            return true;
        }

        // A full type name, assembly-qualified or not, looked up in the loaded assemblies; null when none has it.
        internal static Type ResolveType(string name)
        {
            return TypesByName.GetOrAdd(name, n =>
            {
                Type found = Type.GetType(n, false);
                if (found != null) return found;
                int depth = 0, cut = n.Length;
                for (int i = 0; i < n.Length; i++)
                {
                    if (n[i] == '[') depth++;
                    else if (n[i] == ']') depth--;
                    else if (n[i] == ',' && depth == 0) { cut = i; break; }
                }
                string fullName = n.Substring(0, cut).Trim();
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                    if ((found = a.GetType(fullName, false)) != null) return found;
                return null;
            });
        }

        private static bool TryReadSimple(JsonElement e, Type t, out object result)
        {
            result = null;
            if (t == typeof(string))
            {
                if (e.ValueKind == JsonValueKind.String) result = e.GetString();
                else if (e.ValueKind == JsonValueKind.Number || e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False) result = e.GetRawText();
                return result != null;
            }
            if (t == typeof(bool))
            {
                if (e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False) result = e.GetBoolean();
                else if (e.ValueKind == JsonValueKind.Number) result = e.GetDouble() != 0;
                return result != null;
            }
            if (t.IsEnum && e.ValueKind == JsonValueKind.String)
            {
                if (!Enum.TryParse(t, e.GetString(), false, out object named)) return false;
                result = named;
                return true;
            }
            if (t == typeof(char) && e.ValueKind == JsonValueKind.String)
            {
                string s = e.GetString();
                if (s.Length != 1) return false;
                result = s[0];
                return true;
            }
            string text;
            if (e.ValueKind == JsonValueKind.Number) text = e.GetRawText();
            else if (e.ValueKind == JsonValueKind.String) text = e.GetString();
            else return false;
            var inv = CultureInfo.InvariantCulture;
            if (t == typeof(float))
            {
                if (!float.TryParse(text, NumberStyles.Float, inv, out float f)) return false;
                result = f;
                return true;
            }
            if (t == typeof(double))
            {
                if (!double.TryParse(text, NumberStyles.Float, inv, out double d)) return false;
                result = d;
                return true;
            }
            Type integral = t.IsEnum ? Enum.GetUnderlyingType(t) : t;
            object number;
            try
            {
                if (Type.GetTypeCode(integral) == TypeCode.UInt64)
                    number = ulong.TryParse(text, NumberStyles.Integer, inv, out ulong u) ? u : (ulong)double.Parse(text, NumberStyles.Float, inv);
                else
                    number = long.TryParse(text, NumberStyles.Integer, inv, out long l) ? l : (long)double.Parse(text, NumberStyles.Float, inv);
                number = Convert.ChangeType(number, integral, inv);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                return false;
            }
            result = t.IsEnum ? Enum.ToObject(t, number) : number;
            return true;
        }
    }
}
