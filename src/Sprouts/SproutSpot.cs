using UnityEngine;

namespace Sprouts
{
    /// <summary>
    /// A room spot where a sprout card can be planted. The spot owns one hand-authored
    /// selector - a flat glowing quad floating in the middle of the room - shown only
    /// while its card is in hand.
    /// </summary>
    public class SproutSpot : MonoBehaviour
    {
        [SerializeField] private GameObject _selector;
        [SerializeField, ColorUsage(true, true)] private Color _blockedGlowColor = new Color(1f, 0.15f, 0.08f, 1f);
        [SerializeField] private Transform _ghostAnchor;

        public bool Selectable { get; private set; }

        public GameObject Selector => _selector;

        /// <summary>
        /// The transform a sprout card's ghost hangs off: the authored anchor when the
        /// room has one, otherwise the spot itself.
        /// </summary>
        public Transform GhostAnchor => _ghostAnchor != null ? _ghostAnchor : transform;

        /// <summary>
        /// Call after the ghost is built or dismissed: the selector's highlight
        /// controllers drop their renderer caches and the anchor's outlines refresh.
        /// </summary>
        public void OnGhostChanged()
        {
            if (_selector != null)
                foreach (var glow in _selector.GetComponentsInChildren<Visual.ActionVisualControllers.GenericHighlightVisualController>(true))
                    glow.ResetRendererCache();
            if (_ghostAnchor != null)
                foreach (var outline in _ghostAnchor.GetComponentsInChildren<HighlightPlus.HighlightEffect>(true))
                    outline.Refresh();
        }

        private DungeonTiles.DungeonTileRoom _room;
        private bool _hasAuthoredGlow;
        private Color _authoredGlowColor;

        public DungeonTiles.DungeonTileRoom Room
        {
            get
            {
                // The lookup is cached; a room that is destroyed compares equal to null and is
                // looked up again.
                if (_room == null) _room = FindRoom(transform);
                return _room;
            }
        }

        public static DungeonTiles.DungeonTileRoom FindRoom(Transform spot)
        {
            var room = spot.GetComponentInParent<DungeonTiles.DungeonTileRoom>(true);
            if (room != null) return room;

            // A spot not nested in a room component is matched back to the room whose render object holds it.
            var controller = spot.GetComponentInParent<DungeonTiles.DungeonTileController>(true);
            if (controller == null) return null;
            var rooms = controller.GetRoomArray();
            // Falls back to the room components under the controller when its array is empty.
            if (rooms == null || rooms.Length == 0) rooms = controller.GetComponentsInChildren<DungeonTiles.DungeonTileRoom>(true);
            foreach (var r in rooms)
                if (r != null && r.RenderObject != null && spot.IsChildOf(r.RenderObject.transform)) return r;
            return null;
        }

        /// <summary>
        /// Whether the room already carries a sprout—the filter sprout cards use so a
        /// room takes at most one.
        /// </summary>
        public bool HasSprout
        {
            get
            {
                var room = Room;
                // A spot with no room counts as taken, so no card can be planted there.
                if (room == null) return true;
                foreach (var controller in room.EncounterControllerList)
                    if (controller is Encounters.EncounterControllerSprout) return true;
                return false;
            }
        }

        /// <summary>
        /// Whether the room is taken by a planted sprout or by any encounter that has not
        /// terminated. A terminated encounter frees the spot.
        /// </summary>
        public bool IsOccupied
        {
            get
            {
                var room = Room;
                if (room == null) return true;
                foreach (var controller in room.EncounterControllerList)
                    if (controller != null && (controller is Encounters.EncounterControllerSprout || !controller.Terminated)) return true;
                return false;
            }
        }

        private void Awake()
        {
            // Hides the selector at startup; selectable is true, so Selectable comes out false
            // here.
            ShowSelector(false, true);
        }

        /// <param name="selectable">When false the outline turns to the blocked color and
        /// the spot cannot be clicked.</param>
        public void ShowSelector(bool show, bool selectable = true)
        {
            Selectable = show && selectable;
            // The glow color is only updated while shown; hiding leaves the last color in place.
            if (show) SetGlowBlocked(!selectable);
            if (_selector != null) _selector.SetActive(show);
        }

        /// <summary>
        /// Swaps the outline glow to the blocked color, or back to the authored one. The
        /// authored color is snapshotted the first time this runs; only outlines whose
        /// color actually changes get their material properties updated.
        /// </summary>
        private void SetGlowBlocked(bool blocked)
        {
            if (_ghostAnchor == null) return;
            foreach (var outline in _ghostAnchor.GetComponentsInChildren<HighlightPlus.HighlightEffect>(true))
            {
                // The first outline's color is taken as the authored color for all outlines.
                if (!_hasAuthoredGlow)
                {
                    _authoredGlowColor = outline.glowHQColor;
                    _hasAuthoredGlow = true;
                }
                var color = blocked ? _blockedGlowColor : _authoredGlowColor;
                if (outline.glowHQColor == color) continue;
                outline.glowHQColor = color;
                // Outlines already at the wanted color are not updated.
                outline.UpdateMaterialProperties(false);
            }
        }

        /// <summary>
        /// Resolves a clicked selector object to its spot; only the spot's own selector
        /// counts, so a nested spot is not mistaken for its parent.
        /// </summary>
        public static bool TryGetFromSelector(GameObject selectorObject, out SproutSpot spot)
        {
            spot = selectorObject == null ? null : selectorObject.GetComponentInParent<SproutSpot>(true);
            // A selector object nested under another spot resolves to the nearest spot and fails
            // this check.
            return spot != null && spot._selector == selectorObject;
        }
    }
}
