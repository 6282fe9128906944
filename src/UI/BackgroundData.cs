/*
 * A background request in which a negative transparency or fade time means the manager's default.
 * default(BackgroundData) has both set to zero.
 */
using UnityEngine;

namespace UI
{
  public struct BackgroundData
  {
    public Sprite Sprite;
    public float FadeTime;
    public float Transparency;
    public bool IsValid => Sprite != null;

    public void Invalidate()
    {
      Sprite = null;
    }

    public BackgroundData(Sprite sprite, float transparency = -1f, float fadeTime = -1f)
    {
      Sprite = sprite;
      Transparency = transparency;
      FadeTime = fadeTime;
    }
  }
}
