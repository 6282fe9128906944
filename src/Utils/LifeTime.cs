/*
 * Destroys its object after a set number of seconds, and optionally as soon as it is disabled.
 */
using System.Collections;
using UnityEngine;

namespace Utils
{
    public class LifeTime : MonoBehaviour
    {
        [SerializeField]
        private float _lifespan;
        [SerializeField]
        private bool _destroyOnDisable;

        void Start()
        {
          if (_lifespan > 0)
          {
            StartCoroutine(WaitAndDestroyMe());
          }
        }

        public void SetLifespan(float lifespan)
        {
          _lifespan = lifespan;
          // This starts a new timer without stopping one begun in Start, so the object is
          // destroyed when the first timer ends. Example: a 10 s lifespan followed by
          // SetLifespan(20) one second later still destroys the object at 10 s.
          StartCoroutine(WaitAndDestroyMe());
        }
        
        private IEnumerator WaitAndDestroyMe()
        {
          yield return new WaitForSeconds(_lifespan);
          Destroy(gameObject);
        }
        
        private void OnDisable()
        {
          if (_destroyOnDisable)
          {
            Destroy(gameObject);
          }
        }
    }
}
