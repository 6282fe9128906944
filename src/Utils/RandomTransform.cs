/*
 * On Start, shifts the local position and turns the local rotation once, by random amounts drawn
 * per axis from inspector min/max ranges.
 */
using LazySquirrelLabs.MinMaxRangeAttribute;
using UnityEngine;

namespace Utils
{
  public class RandomTransform : MonoBehaviour
  {
    [SerializeField, MinMaxRange(-5, 5)]
    private Vector2 _offsetX;
    [SerializeField, MinMaxRange(-5, 5)]
    private Vector2 _offsetY;
    [SerializeField, MinMaxRange(-5, 5)]
    private Vector2 _offsetZ;
    
    [SerializeField, MinMaxRange(-360, 360)]
    private Vector2 _rotationX;
    [SerializeField, MinMaxRange(-360, 360)]
    private Vector2 _rotationY;
    [SerializeField, MinMaxRange(-360, 360)]
    private Vector2 _rotationZ;
    
    private void Start()
    {
      // Pick a random offset
      float offsetX = Random.Range(_offsetX.x, _offsetX.y);
      // Random.Range with floats includes both ends, so a range of (-1, 2) gives any offset from
      // -1 to 2. Equal ends give that fixed value.
      float offsetY = Random.Range(_offsetY.x, _offsetY.y);
      float offsetZ = Random.Range(_offsetZ.x, _offsetZ.y);
      // Pick a random angle
      float angleX = Random.Range(_rotationX.x, _rotationX.y);
      float angleY = Random.Range(_rotationY.x, _rotationY.y);
      float angleZ = Random.Range(_rotationZ.x, _rotationZ.y);
      // Don't bother changing if it's 0
      if (offsetX != 0 || offsetY != 0 || offsetZ != 0)
      {
        transform.localPosition += new Vector3(offsetX, offsetY, offsetZ);
      }

      if (angleX != 0 || angleY != 0 || angleZ != 0)
      {
        // Multiplying on the right turns the object about its own local axes, on top of its
        // existing rotation.
        transform.localRotation *= Quaternion.Euler(angleX, angleY, angleZ);
      }
    }
  }
}
