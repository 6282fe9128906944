/*
 * Lets other code replace the sprite at index 0 of the assigned particle system's texture sheet
 * animation.
 */
using UnityEngine;

public class ParticleSystemBridge : MonoBehaviour
{
    [SerializeField] private ParticleSystem _particleSystem;

    public void SetMainSprite(Sprite sprite)
    {
        _particleSystem.textureSheetAnimation.SetSprite(0, sprite);
    }
}
