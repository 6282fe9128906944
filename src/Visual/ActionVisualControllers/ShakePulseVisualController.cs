/*
 * Plays one shake pulse: Activate fades shake strength in over _fadeInTime, and when that fade
 * finishes, Update calls Deactivate to fade it out over _fadeOutTime. Update moves the object only
 * after SetupRenderObject has captured the rest position, which needs _renderObject assigned
 * first. Calls to Activate are ignored while a pulse is running, so a new pulse can start only
 * after the fade-out has completed. For example, with both fades at 0.3 s, one pulse lasts about
 * 0.6 s plus a frame.
 */
using System.Collections;
using UnityEngine;
using Game;

namespace Visual.ActionVisualControllers
{
	public class ShakePulseVisualController : ActionVisualController
	{
		[Header("Shake Settings")]
		[SerializeField] private float _intensity = 0.1f; // maximum shake offset
		[SerializeField] private float _speed = 5f;       // shake frequency
		[SerializeField] private float _fadeInTime = 0.3f;
		[SerializeField] private float _fadeOutTime = 0.3f;
		[SerializeField] private float _yOffset = 0.1f;
	
		private Vector3 _originalPosition;
		private bool _fadingIn;
		private bool _fadingOut;
		private bool _initialized;
		private bool _fadeComplete;
		private float _shakeStrength;
		private float _activationTime;

		private void OnDisable()
		{
			// Disabling stops a running fade, so return to rest and allow later pulses.
			if (!_fadingIn && !_fadingOut) return;

			_fadingIn = false;
			_fadingOut = false;
			_shakeStrength = 0f;
			SetTargetLocalPosition(_originalPosition);
		}

		public override void Activate(GameContext gameState)
		{
			if (_fadingIn || _fadingOut) return;

			// The wave phase restarts at each pulse, so X starts from zero.
			_activationTime = Time.time;
			_fadingIn = true;
			StopAllCoroutines();
			StartCoroutine(FadeShake(1f, _fadeInTime));
		}

		public override void Deactivate(GameContext gameState)
		{
			// Acts only during fade-in, which is also how Update turns a finished fade-in into a
			// fade-out.
			if (!_fadingIn || _fadingOut) return;

			_fadingIn = false;
			_fadingOut = true;
			StopAllCoroutines();
		    StartCoroutine(FadeShake(0f, _fadeOutTime));
		}

		private void Update()
		{
			// Nothing moves until SetupRenderObject has captured the rest position.
			if (!_initialized || (!_fadingIn && !_fadingOut)) return;

			// fadeIn is finish, change to fading out
			if (_fadingIn && _fadeComplete)
			{
				Deactivate(Managers.GlobalManager.GameContext);
				return;
			}

			// fadeOut is finish -> do nothing
			if (_fadingOut && _fadeComplete)
			{
				// Clearing the flag ends the pulse and lets Activate accept the next one.
				_fadingOut = false;
				return;
			}
			
			if (_shakeStrength > 0f)
			{
				// The same wave as the other shake controllers: X uses sine and Z uses cosine at
				// 1.1 times the speed, both scaled by _intensity and strength.
				var elapsedTime = Time.time - _activationTime;
				var xOffset = Mathf.Sin(elapsedTime * _speed) * _intensity * _shakeStrength;
				var zOffset = Mathf.Cos(elapsedTime * _speed * 1.1f) * _intensity * _shakeStrength;
				SetTargetLocalPosition(_originalPosition + new Vector3(xOffset, _yOffset, zOffset));
			}
			else
			{
				SetTargetLocalPosition(_originalPosition);
			}
		}

		protected override void SetupRenderObject()
		{
			_originalPosition = _renderObject.transform.localPosition;
			_initialized = true;
		}

		private IEnumerator FadeShake(float target, float fadeTime)
		{
			var start = _shakeStrength;
			var t = 0f;
			// The coroutine runs up to its first yield inside Activate or Deactivate, so clearing
			// the flag here keeps the previous fade's true value from ending the new fade at once.
			_fadeComplete = false;

			while (t < fadeTime)
			{
				t += Time.deltaTime;
				_shakeStrength = Mathf.Lerp(start, target, t / fadeTime);
				yield return null;
			}

			_shakeStrength = target;
			_fadeComplete = true;

			if (target == 0f)
				SetTargetLocalPosition(_originalPosition);
		}

		private void SetTargetLocalPosition(Vector3 targetLocalPosition)
		{
			if (_renderObject != null)
				_renderObject.transform.localPosition = targetLocalPosition;
		}
	}
}
