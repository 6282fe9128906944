using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.SettingsPage
{
    /// <summary>
    /// Raises Pressed when a pointer goes down on the settings slider it sits on. SettingSliderRow
    /// uses it to hold the move cue until the press is released.
    /// </summary>
    public class SettingSliderPressRelay : MonoBehaviour, IPointerDownHandler
    {
        public event Action Pressed;

        public void OnPointerDown(PointerEventData eventData)
        {
            // This fires on pointer down only; the release is detected by polling in
            // SettingSliderRow.Update.
            Pressed?.Invoke();
        }
    }
}
