// DungeonScene's controls of the menus and of the run's HUD: the root menu's version label (shown once the texts are
// loaded) and its entry into the telemetry choice (shown while the telemetry manager offers it), the debug overlay's
// buttons that draw a chosen card into the hand, and the pause page's hold on the board's pan; on the run's HUD, the
// discard zone beside the play area
// (a spell card dropped there is discarded for its action points, once a turn; while it would be taken, the zone glows,
// while it would be refused, the zone's mark lights up, and a refused card goes back to the hand), and the backpack's
// slide on hover, refused while the tutorial holds the backpack back; the line hovered hand cards are raised to.
using Enums;
using Interaction;
using Interaction.Actions;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Visual.ActionVisualControllers;
using Action = Interaction.Actions.Action;
using static Example.SceneBuilder;

namespace Example
{
    static class UiControls
    {
        public static void Build(GameObject canvas, GameObject board)
        {
            var entries = canvas.transform.Find("RootMenu/Entries/Buttons");
            var telemetry = Get<TelemetryMenuEntryController>(Node("Telemetry", entries, typeof(TelemetryMenuEntryController)));
            var entry = Button("Entry", telemetry.transform, "ui_telemetry_entry");
            entry.onClick.AddListener(telemetry.OpenChoice);
            Set(telemetry, "_entry", entry.gameObject);
            var version = Get<VersionWidget>(Node("Version", entries, typeof(VersionWidget)));
            Set(version, "_versionLocalizationLabel", "ui_version");
            Set(version, "_versionText", Text("Text", version.transform));
            // Shown once the string tables are loaded, so the label never shows its key.
            version.gameObject.AddComponent<Utils.EnableOnLocalizedLoaded>();
            version.gameObject.SetActive(false);

            var draw = Node("DrawCard", canvas.transform.Find("DebugOverlay"));
            Localized(Text("Label", draw.transform), "ui_debug_draw_card");
            foreach (var (card, key) in new[] { (CardId.SHADOW_SLASH, "ui_card_shadow_slash"), (CardId.DEATH_PROMISE, "ui_card_death_promise") })
            {
                var button = Button(card.ToString(), draw.transform, key);
                var drawCard = button.gameObject.AddComponent<Utils.DebugDrawCard>();
                drawCard.SelectedCardId = card;
                button.onClick.AddListener(drawCard.DrawSelectedCard);
            }

            canvas.transform.Find("InGameMenu/Pause").gameObject.AddComponent<Utils.DisableDungeonMovementOnEnable>();
            BuildDiscard(board.transform.Find("Dungeon/HUD"));
            // The line a hovered hand card is raised to, above and beyond the hand.
            var raise = new GameObject("RaiseLine", typeof(Visual.ActionVisualControllers.CardRaiseLine));
            raise.transform.SetParent(board.transform.Find("Dungeon/Hand"), false);
            raise.transform.localPosition = new Vector3(0, 3, 6);

            var backpack = board.transform.Find("Dungeon/HUD/Backpack").gameObject;
            var slider = backpack.AddComponent<UIOffsetSlider>();
            Set(slider, "_targetTransform", backpack.transform);
            var gate = backpack.AddComponent<UIInteractionGate>();
            gate.SetCategory(InteractionCategoryEnum.BACKPACK);
            gate.SetSlider(slider);
            Hover(backpack, gate.Activate, gate.Deactivate);
        }

        static void BuildDiscard(Transform hud)
        {
            var zone = Node("Discard", hud, typeof(Image), typeof(InteractionController), typeof(UiActionController), typeof(GenericHighlightVisualController));
            Localized(Text("Label", zone.transform), "ui_hud_discard");
            var mark = Node("Mark", zone.transform, typeof(MeshRenderer));
            var refused = Get<GenericHighlightVisualController>(zone);
            Set(refused, "_renderObject", mark);
            Set(refused, "_effectObject", mark);
            Set(refused, "_renderLayerEnum", RenderLayerEnum.HIGHLIGHT_YELLOW);
            var discard = zone.AddComponent<ActionDiscard>();
            Set(discard, "_allowedDraggingState", DraggingStateEnum.YES);
            Set(discard, "_allowedGamePhase", GamePhaseEnum.DUNGEON_CARD_TURN | GamePhaseEnum.COMBAT_TURN);
            Set(discard, "_actionVisualControllerOnNotAllowed", refused);
            Set(discard, "_discardCue", DungeonAudio.Cue("CardDiscard", "Tile"));
            var abort = zone.AddComponent<ActionAbortDragging>();
            Set(abort, "_allowedDraggingState", DraggingStateEnum.YES);
            Set(abort, "_allowedGamePhase", GamePhaseEnum.DUNGEON_CARD_TURN | GamePhaseEnum.COMBAT_TURN);
            // While a card held over the zone would be taken, the zone brightens and shows its glow.
            var glow = Get<Image>(Node("Glow", zone.transform, typeof(Image)));
            glow.sprite = UnityStandIn.Assets.Load<Sprite>("Assets/UI/Glow.png");
            glow.enabled = false;
            var highlight = zone.AddComponent<CardHighlighVisualController>();
            Set(highlight, "_backgroundImage", Get<Image>(zone));
            Set(highlight, "_backgroundHighlightImage", glow);
            Set(discard, "_actionVisualController", highlight);
            Get<InteractionController>(zone).SetAction(new Action[] { discard, abort });
            var ui = Get<UiActionController>(zone);
            Set(ui, "_interactionController", Get<InteractionController>(zone));
            Hover(zone, ui.OnPointerEnter, ui.OnPointerExit);
        }

        // The inspector's EventTrigger entries on an object: enter and exit call these.
        static void Hover(GameObject target, UnityAction enter, UnityAction exit)
        {
            var trigger = target.AddComponent<EventTrigger>();
            foreach (var (type, call) in new[] { (EventTriggerType.PointerEnter, enter), (EventTriggerType.PointerExit, exit) })
            {
                var entry = new EventTrigger.Entry { eventID = type };
                entry.callback.AddListener(_ => call());
                trigger.triggers.Add(entry);
            }
        }
    }
}
