// The opening scene as the game's build would hold it: the splash canvas with the hat, the progress bar and its
// percentage, driven by Boot/OpeningSceneLoader and Boot/OpeningHatLoadingEffect.
using Boot;
using Coffee.UIEffects;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Example.SceneBuilder;

namespace Example
{
    static class OpeningScene
    {
        public static void Build()
        {
            var camera = Root("Main Camera", typeof(Camera));
            camera.tag = "MainCamera";
            var events = Root("EventSystem", typeof(EventSystem));

            var canvas = Root("OpeningCanvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            var background = Node("Background", canvas.transform, typeof(Image));
            var hat = Node("Hat", canvas.transform, typeof(Image), typeof(UIEffect), typeof(OpeningHatLoadingEffect));
            var bar = Node("Bar", canvas.transform, typeof(Image));
            var fill = Node("Fill", bar.transform, typeof(Image));
            var percent = Node("Percent", canvas.transform, typeof(TextMeshProUGUI));
            var loader = Node("Loader", canvas.transform, typeof(OpeningSceneLoader));

            var fillRect = (RectTransform)fill.transform;
            // The fill's anchors start stretched over the whole bar.
            fillRect.anchorMin = Vector2.zero;
            fillRect.anchorMax = Vector2.one;

            var sceneLoader = loader.GetComponent<OpeningSceneLoader>();
            Set(sceneLoader, "_fill", fillRect);
            Set(sceneLoader, "_percentText", percent.GetComponent<TMP_Text>());
            // Every graphic the splash draws is listed, including the percentage text.
            Set(sceneLoader, "_fadeOutGraphics", new Graphic[]
            {
                background.GetComponent<Image>(), hat.GetComponent<Image>(), bar.GetComponent<Image>(),
                fill.GetComponent<Image>(), percent.GetComponent<TMP_Text>()
            });
            var hatEffect = hat.GetComponent<OpeningHatLoadingEffect>();
            Set(hatEffect, "_loader", sceneLoader);
            Set(hatEffect, "_effect", hat.GetComponent<UIEffect>());

            // Activated only after every field is set, so the Awake of the loader and of the hat
            // effect sees them wired.
            camera.SetActive(true);
            events.SetActive(true);
            canvas.SetActive(true);
        }
    }
}
