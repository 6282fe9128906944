// Stand-in for the UnityEngine.Assertions namespace (Unity engine): the scripts import it and call nothing in it.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
