/*
 * Wobbles the grid object at this tile's position in X and Z and lifts it by _yOffset while a
 * shake strength between 0 and 1 is above zero. A coroutine fades that strength in on Activate and
 * out on Deactivate over _fadeTime. Update turns strength and the time since activation into a
 * position every frame. The rest position is captured once, on the first successful tile lookup,
 * and disabling returns the object to it.
 */
using Game;
using UnityEngine;
using System.Collections;
using DungeonTiles;
using Managers;

namespace Visual.ActionVisualControllers
{
	public class ShakeEffectVisualController : ActionVisualController
	{
		[Header("Shake Settings")]
		[SerializeField] private float _intensity = 0.1f;
		[SerializeField] private float _speed = 5f;
		[SerializeField] private float _fadeTime = 0.3f;
		[SerializeField] private float _yOffset = 0.1f;
		[SerializeField] private bool _activateOnEnable;
		[SerializeField] private DungeonTileController _dungeonTileController;
	
		private Vector3 _originalPosition;
		private bool _initialized;
		private bool _shaking;
		private float _shakeStrength;
		private float _activationTime;

		private void OnEnable()
		{
			if (_activateOnEnable)
				Activate(GlobalManager.GameContext);
		}
		
		private void OnDisable()
		{
			// Resets only in two cases: the component drives itself on enable and is shaking, or a
			// fade-out was cut short with strength left.
			if ((_activateOnEnable && _shaking) || (!_shaking && _shakeStrength > 0f))
			{
				_shaking = false;
				_shakeStrength = 0f;
				SetTargetLocalPosition(_originalPosition);
			}
		}

		public override void Activate(GameContext gameState)
		{
			if (_shaking) return;

			SetupRenderObject();
			// The wave's phase starts at the activation time, so X starts at sin(0) = 0 on each
			// activation.
			_activationTime = Time.time;
			_shaking = true;
			StopAllCoroutines();
			// The fade starts from whatever strength is left, so activating during a fade-out
			// ramps up from there.
			StartCoroutine(FadeShake(1f));
		}

		public override void Deactivate(GameContext gameState)
		{
			// _shaking is cleared here, but the fade-out still runs, and Update keeps driving the
			// position while strength remains. The coroutine resets the position at the end.
			if (!_shaking) return;

			_shaking = false;
			StopAllCoroutines();
			StartCoroutine(FadeShake(0f));
		}

		private void Update()
		{
			// While not shaking, Update keeps writing the position only while the fade-out
			// strength remains above zero.
			if (!_shaking && _shakeStrength <= 0f) return;

			if (_shakeStrength > 0f)
			{
				var elapsedTime = Time.time - _activationTime;
				// For example, with elapsed 0.3 s, _speed 5, _intensity 0.1 and strength 0.5, X is
				// sin(1.5) * 0.05, about 0.05. Z runs at 1.1 times the frequency, so the two axes
				// drift out of phase. The Y lift is the full _yOffset whenever strength is
				// positive.
				var xOffset = Mathf.Sin(elapsedTime * _speed) * _intensity * _shakeStrength;
				var zOffset = Mathf.Cos(elapsedTime * _speed * 1.1f) * _intensity * _shakeStrength;
				SetTargetLocalPosition(_originalPosition + new Vector3(xOffset, _yOffset, zOffset));
			}
			else
			{
				// Reached with strength at zero while _shaking is set; the object returns to rest
				// and _shaking is cleared.
				SetTargetLocalPosition(_originalPosition);
				_shaking = false;
			}
		}
		
		protected override void SetupRenderObject()
		{
		    if (!GlobalManager.DungeonBoardController.DungeonGrid.PositionIsValid(_dungeonTileController.Position))
		    {
			    Debug.LogError($"[ShakeEffectVisualController] Invalid tile position {_dungeonTileController.Position}");
			    _renderObject = null;
			    return;
		    }
			_renderObject = GlobalManager.DungeonBoardController.DungeonGrid[_dungeonTileController.Position].gameObject;
		
		
		    // Reading the rest position once keeps a mid-shake lookup from saving an offset
		    // position as rest.
		    if (!_initialized)
		    {
		        _originalPosition = _renderObject.transform.localPosition;
		        _initialized = true;
		    }
		}

		private IEnumerator FadeShake(float target)
		{
			var start = _shakeStrength;
			var t = 0f;

			while (t < _fadeTime)
			{
				t += Time.deltaTime;
				_shakeStrength = Mathf.Lerp(start, target, t / _fadeTime);
				yield return null;
			}

			_shakeStrength = target;
			// After a fade-out Update stops writing, so this final write returns the object to
			// rest.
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
