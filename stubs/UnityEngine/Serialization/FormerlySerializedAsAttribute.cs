// Stand-in for UnityEngine.Serialization.FormerlySerializedAsAttribute (Unity engine): an old field name still read from saved data.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        internal readonly string OldName;

        public FormerlySerializedAsAttribute(string oldName)
        {
            OldName = oldName;
        }
    }
}
