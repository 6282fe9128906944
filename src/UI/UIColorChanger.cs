/*
 * Brightens or darkens every Image and TMP_Text under a root object by a fixed shift of HSV value,
 * switching between captured original and shifted colours; with _triggerOnEnable set, enabling
 * applies the shift and disabling restores it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class UIColorChanger : MonoBehaviour
    {
        [SerializeField, Range(-100, 100)] private int _brightShift;
        [SerializeField] private GameObject _rootObject;
        [SerializeField] private bool _triggerOnEnable;
        [SerializeField] private string _filterExclude;

        private readonly List<ImageEntry> _images = new List<ImageEntry>();
        private readonly List<TextEntry> _texts = new List<TextEntry>();

        private void Awake()
        {
            Collect();
        }

        private void OnEnable()
        {
            if (_triggerOnEnable)
            {
                Activate();
            }
        }

        private void OnDisable()
        {
            if (_triggerOnEnable)
            {
                Deactivate();
            }
        }

        /// <summary>
        /// Runs once from Awake, so the originals are the colours at that moment; Deactivate
        /// restores those, not any colour set later.
        /// </summary>
        private void Collect()
        {
            _images.Clear();
            _texts.Clear();

            // Maps the percent slider to a value offset: 30 gives 0.3, so a colour with value 0.8
            // reaches 1.0 after clamping.
            float shift = _brightShift / 100f;

            // Passing true includes components on inactive children.
            foreach (var image in _rootObject.GetComponentsInChildren<Image>(true))
            {
                // Objects whose name contains the filter text are skipped; string.Contains here is
                // case-sensitive.
                if (IsExcluded(image.gameObject.name)) continue;
                _images.Add(new ImageEntry
                {
                    Image = image,
                    Original = image.color,
                    Shifted = ShiftColor(image.color, shift)
                });
            }

            foreach (var text in _rootObject.GetComponentsInChildren<TMP_Text>(true))
            {
                if (IsExcluded(text.gameObject.name)) continue;
                _texts.Add(new TextEntry
                {
                    Text = text,
                    Original = text.color,
                    Shifted = ShiftColor(text.color, shift)
                });
            }
        }

        public void Activate()
        {
            foreach (var entry in _images)
            {
                entry.Image.color = entry.Shifted;
            }

            foreach (var entry in _texts)
            {
                entry.Text.color = entry.Shifted;
            }
        }

        public void Deactivate()
        {
            foreach (var entry in _images)
            {
                entry.Image.color = entry.Original;
            }

            foreach (var entry in _texts)
            {
                entry.Text.color = entry.Original;
            }
        }

        private bool IsExcluded(string name)
        {
            // An empty or unset filter excludes nothing.
            return !string.IsNullOrEmpty(_filterExclude) && name.Contains(_filterExclude);
        }

        private static Color ShiftColor(Color color, float shift)
        {
            // Only the value channel moves and is clamped to 0..1; hue and saturation stay, and
            // alpha is copied back because HSVToRGB returns opaque colours.
            Color.RGBToHSV(color, out float h, out float s, out float v);
            v = Mathf.Clamp01(v + shift);
            Color result = Color.HSVToRGB(h, s, v);
            result.a = color.a;
            return result;
        }

        /// <summary>
        /// Pairs a component with its captured and precomputed colours, so toggling does no colour
        /// maths.
        /// </summary>
        private struct ImageEntry
        {
            public Image Image;
            public Color Original;
            public Color Shifted;
        }

        private struct TextEntry
        {
            public TMP_Text Text;
            public Color Original;
            public Color Shifted;
        }
    }
}
