/*
 * Plays one sound cue when its button is clicked or submitted and another on pointer hover. Both
 * play only while a button is assigned and interactable; pointer exit plays nothing.
 */
using Sound;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
  public class ButtonAudioSourcePlayer : MonoBehaviour,
    IPointerEnterHandler,
    IPointerExitHandler,
    IPointerClickHandler,
    ISubmitHandler
  {
    [SerializeField] private Button _button;
    [SerializeField] private SoundCue _onClickCue;
    [SerializeField] private SoundCue _onEnterCue;

    public void OnPointerClick(PointerEventData eventData) => PlayOnClickSound();

    /// <summary>
    /// Keyboard or gamepad submit plays the same cue as a mouse click.
    /// </summary>
    public void OnSubmit(BaseEventData eventData) => PlayOnClickSound();

    public void OnPointerEnter(PointerEventData eventData) => PlayOnHoverSound();

    public void OnPointerExit(PointerEventData eventData)
    {
    }

    private void PlayOnClickSound()
    {
      if (_button == null || !_button.interactable)
      {
        return;
      }

      SoundPlayer.Play(_onClickCue, this);
    }

    private void PlayOnHoverSound()
    {
      if (_button == null || !_button.interactable)
      {
        return;
      }

      SoundPlayer.Play(_onEnterCue, this);
    }
  }
}
