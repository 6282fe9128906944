// Stand-in for LazySquirrelLabs' MinMaxRangeAttribute package: an inspector-only range marker.
using System;

namespace LazySquirrelLabs.MinMaxRangeAttribute
{
    [AttributeUsage(AttributeTargets.Field)]
    public class MinMaxRangeAttribute : Attribute
    {
        public MinMaxRangeAttribute(int min, int max) { }
    }
}
