/*
 * Cross-fades backgrounds between two stacked images: the current one fades out while the other
 * fades in with the new sprite, and then they swap roles. Requests made before Start are buffered,
 * keeping only the last one, and replayed once Start has set up the pair. A new request stops any
 * running fade and starts another. A null sprite maps to the black sprite at zero transparency.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
  public class BackgroundManager : MonoBehaviour
  {
    [Header("References")]
    [SerializeField]
    private Image _imageA;
    [SerializeField]
    private Image _imageB;
    [SerializeField]
    private Sprite _blackSprite;
    [SerializeField]
    private bool _debug;

    [SerializeField, Range(0f, 1f)]
    private float _defaultTransparency = 0.3f;
    [SerializeField]
    private float _defaultFadeTime = .1f;

    private float _targetTransparency = 1f;
    private Image _current;
    private Image _next;
    private Coroutine _transitionRoutine;

    /// <summary>
    /// Holds the latest request made before Start; a sprite-less value means nothing is pending.
    /// </summary>
    private BackgroundData _bufferedRequest;

    private void Start()
    {
      _current = _imageA;
      SetAlpha(_current, _defaultTransparency);

      _next = _imageB;
      SetAlpha(_next, 0f);

      if (_bufferedRequest.IsValid)
      {
        SetBackground(_bufferedRequest);
        _bufferedRequest.Invalidate();
      }
    }

    public BackgroundData GetCurrentBackground()
    {
      // This snapshot has zero fade time, so passing it back to SetBackground restores it without
      // a fade.
      return new BackgroundData(_current.sprite, _current.color.a, 0f);
    }

    public void SetBackground(Sprite backgroundSprite)
    {
      SetBackground(new BackgroundData(backgroundSprite));
    }

    public void SetBackground(BackgroundData request)
    {
      if (_current == null || _next == null)
      {
        LogDebug("Not initialized yet, buffering request.");
        _bufferedRequest = request;
        return;
      }
    
      if (request.Sprite == null || request.Sprite == _blackSprite)
      {
        LogDebug("Received null sprite, using black sprite instead.");
        request.Sprite = _blackSprite;
        request.Transparency = 0f;
      }
    
      // The check compares against the effective alpha, where a negative request transparency
      // stands for the default. A default request for the sprite already shown at the default
      // alpha is therefore skipped.
      if (request.Sprite == _current.sprite && Mathf.Approximately(_current.color.a, request.Transparency < 0 ? _defaultTransparency : request.Transparency))
      {
        LogDebug("Requested background is already current, ignoring.");
        return;
      }

      LogDebug("Setting new background " + request.Sprite.name);
      if (_transitionRoutine != null)
      {
        // A stopped fade never swaps the images, so _current stays the old image and _next is
        // reused for the new sprite, starting again from alpha zero.
        StopCoroutine(_transitionRoutine);
      }

      if (request.Transparency < 0f)
        request.Transparency = _defaultTransparency;

      if (request.FadeTime < 0f)
        request.FadeTime = _defaultFadeTime;

      _targetTransparency = request.Transparency;
      _transitionRoutine = StartCoroutine(TransitionRoutine(request.Sprite, request.FadeTime));
    }
    
    public void SetBlackBackground(float fadeTime = -1f)
    {
      SetBackground(new BackgroundData(null, 0f, fadeTime));
    }

    private IEnumerator TransitionRoutine(Sprite sprite, float fadeTime)
    {
      LogDebug("Starting transition routine. Duration : " + fadeTime);
      _next.sprite = sprite;
      SetAlpha(_next, 0f);

      float t = 0f;
      // With a zero or negative fade time this loop is skipped and the final alphas below are set
      // at once. Example: a target of 0.3 over 0.1 s puts both images at 0.15 when t is 0.05.
      while (t < fadeTime)
      {
        t += Time.deltaTime;
        float progress = fadeTime <= 0f ? _targetTransparency : t / fadeTime * _targetTransparency;
        // The current image is driven down from the target alpha rather than from its present
        // alpha.
        SetAlpha(_current, _targetTransparency - progress);
        SetAlpha(_next, progress);
        yield return null;
      }

      SetAlpha(_current, 0f);
      SetAlpha(_next, _targetTransparency);

      LogDebug("Transition routine completed.");
      SwapImages();
    }
    
    private void SwapImages()
    {
      Image temp = _current;
      _current = _next;
      _next = temp;
    }

    private static void SetAlpha(Image img, float a)
    {
      var c = img.color;
      c.a = a;
      img.color = c;
    }
    
    private void LogDebug(string message)
    {
      if (_debug)
      {
        Debug.Log($"{nameof(BackgroundManager)} : " + message);
      }
    }
  }
}
