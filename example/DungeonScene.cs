// "DungeonScene", the game's main scene, as the build would hold it. It holds what builds so far.
using UnityEngine;
using UnityEngine.EventSystems;
using static Example.SceneBuilder;

namespace Example
{
    static class DungeonScene
    {
        public static void Build()
        {
            var camera = Root("Main Camera", typeof(Camera));
            camera.tag = "MainCamera";
            var events = Root("EventSystem", typeof(EventSystem));
            camera.SetActive(true);
            events.SetActive(true);
        }
    }
}
