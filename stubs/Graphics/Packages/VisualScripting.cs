// Stand-in for Unity.VisualScripting's UnityObjectUtility (Visual Scripting package): the destroyed-object check.
namespace Unity.VisualScripting
{
    public static class UnityObjectUtility
    {
        // A real reference that Unity reports as null has been destroyed.
        public static bool IsDestroyed(this UnityEngine.Object target) => !ReferenceEquals(target, null) && target == null;
    }
}
