// DungeonScene's tutorial steps, under "Tutorial" on the canvas, each a TutorialStep that registers itself with the
// scene's TutorialManager, with its presentation: a panel, authored hidden, with its text, which plays one of two
// chimes at random as it shows. "welcome" starts with a run and ends with its Got it button; "place_tile" depends on
// it and ends when the player lays a tile; "backpack" starts when the HUD's backpack first slides out (which "welcome"
// holds back) and ends with its Got it; a presentation bumps as it shows. The common dialog's Skip all shows a hint
// below it while the pointer is over it or its label.
using System.Collections.Generic;
using Enums;
using Sound;
using Tutorial;
using Tutorial.Conditions;
using UI;
using UnityEngine;
using static Example.SceneBuilder;

namespace Example
{
    static class TutorialSteps
    {
        public static void Build(Transform canvas)
        {
            var tutorial = Node("Tutorial", canvas);
            var welcome = Step("Welcome", tutorial.transform, "welcome", "ui_tutorial_welcome", out var panel);
            var ok = new TutorialConditionButton();
            Set(ok, "_button", Button("Ok", panel, "ui_tutorial_ok"));
            Set(welcome, "_completionConditions", new List<TutorialCondition> { ok });
            Set(welcome, "_allowedInteractions", InteractionCategoryEnum.ALL & ~InteractionCategoryEnum.BACKPACK);

            var placeTile = Step("PlaceTile", tutorial.transform, "place_tile", "ui_tutorial_place_tile", out _);
            Set(placeTile, "_dependencies", new List<TutorialStep> { welcome });
            Set(placeTile, "_completionConditions", new List<TutorialCondition> { new TutorialConditionDungeonTilePlaced() });

            var backpack = Step("Backpack", tutorial.transform, "backpack", "ui_tutorial_backpack", out panel);
            Set(backpack, "_triggerConditions", new List<TutorialCondition> { new TutorialConditionUiPanelOpened() });
            var seen = new TutorialConditionButton();
            Set(seen, "_button", Button("Ok", panel, "ui_tutorial_ok"));
            Set(backpack, "_completionConditions", new List<TutorialCondition> { seen });

            var skipAll = canvas.Find("TutorialDialog/SkipAll");
            var hint = Localized(Text("Hint", skipAll), "ui_tutorial_skip_all_hint").gameObject;
            hint.SetActive(false);
            Set(skipAll.gameObject.AddComponent<UIHoverHandler>(), "_objectToEnable", hint);
            // The hint hangs under the button, and the pointer on the button's label counts as on the button.
            Set(hint.AddComponent<UIFollowRectBottom>(), "_target", (RectTransform)skipAll);
            Set(hint.GetComponent<UIFollowRectBottom>(), "_offset", -20f);
            skipAll.Find("Label").gameObject.AddComponent<RaycastPassthrough>();
        }

        static TutorialStep Step(string name, Transform parent, string id, string textKey, out Transform panel)
        {
            var step = Node(name, parent, typeof(TutorialStep));
            var presentation = Node("Presentation", step.transform, typeof(CanvasGroup), typeof(RandomAudioPlayer), typeof(Visual.BumpOnEnable));
            Localized(Text("Text", presentation.transform), textKey);
            Set(Get<RandomAudioPlayer>(presentation), "_cues", new[] { DungeonAudio.Cue("HintChime", "Ui"), DungeonAudio.Cue("HintBell", "Ui") });
            Set(Get<RandomAudioPlayer>(presentation), "_playOnEnable", true);
            presentation.SetActive(false);
            Set(Get<TutorialStep>(step), "_id", id);
            Set(Get<TutorialStep>(step), "_presentationObject", presentation);
            panel = presentation.transform;
            return Get<TutorialStep>(step);
        }
    }
}
