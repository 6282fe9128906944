// DungeonScene's test snapshot panel on the in-game menu's pause page: Save asks a name and saves the run under it,
// Load opens the list dialog (Dungeon/DungeonCanvas.cs) of the dungeon's saved snapshots. The panel hides its buttons
// and disables itself on waking, and leaves the rest to whatever enables it: nothing in the game's scripts does, so
// the scene's DebugBuildOnly beside it shows the buttons and enables it in a debug build (Debug.isDebugBuild).
using UI;
using UnityEngine;
using UnityEngine.UI;
using static Example.SceneBuilder;

namespace Example
{
    static class TestSnapshots
    {
        public static void Build(GameObject canvas)
        {
            var node = Node("TestSnapshots", canvas.transform.Find("InGameMenu/Pause"), typeof(TestSnapshotPanelController));
            var panel = Get<TestSnapshotPanelController>(node);
            var save = Button("Save", node.transform, "ui_test_snapshot_save");
            var load = Button("Load", node.transform, "ui_test_snapshot_load");
            Set(panel, "_saveButton", save);
            Set(panel, "_loadButton", load);
            save.onClick.AddListener(panel.RequestSave);
            load.onClick.AddListener(panel.RequestLoad);
            // Added after the panel, so it wakes after the panel has hidden its buttons.
            var debugOnly = node.AddComponent<DebugBuildOnly>();
            debugOnly.Panel = panel;
            debugOnly.Buttons = new[] { save, load };
        }
    }

    // Enables the test snapshot panel beside it and shows its buttons, in a debug build only.
    sealed class DebugBuildOnly : MonoBehaviour
    {
        public TestSnapshotPanelController Panel;
        public Button[] Buttons;

        void Awake()
        {
            if (!Debug.isDebugBuild)
            {
                return;
            }
            foreach (var button in Buttons)
            {
                button.gameObject.SetActive(true);
            }
            Panel.enabled = true;
        }
    }
}
