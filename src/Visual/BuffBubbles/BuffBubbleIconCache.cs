using System.Collections.Generic;
using UnityEngine;

namespace Visual.BuffBubbles
{
    /// Bubble sprites are made from the same textures the card faces use, so the artwork is
    /// free: one Sprite per distinct texture, created once and reused by every bubble.
    public static class BuffBubbleIconCache
    {
        private const float PixelsPerUnit = 100f;

        private static readonly Dictionary<Texture2D, Sprite> _sprites = new();

        public static Sprite Get(Texture2D texture)
        {
            if (texture == null)
                return null;

            // An entry whose sprite was destroyed is rebuilt instead of being returned.
            if (_sprites.TryGetValue(texture, out Sprite sprite) && sprite != null)
                return sprite;

            // The whole texture with a centred pivot, so the bubble can scale the face about its
            // middle.
            sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height),
                new Vector2(0.5f, 0.5f), PixelsPerUnit);
            sprite.name = $"{texture.name} (Bubble)";
            _sprites[texture] = sprite;
            return sprite;
        }
    }
}
