/*
 * Fades a CanvasGroup in when the player is VIP and _toShowWhenVIP is set, and out otherwise.
 * Child particle systems are switched on or off when the fade ends. It evaluates once at Start and
 * again on each VIP update.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
	[RequireComponent(typeof(CanvasGroup))]
	public class PlayerVIP : MonoBehaviour
	{
		#region Variables
		private CanvasGroup _canvasGroup;
		private ParticleSystem[] _particleSystemArray;
		[SerializeField]
		private bool _toShowWhenVIP = true;
		/// <summary>
		/// -1 makes the first evaluation always tween.
		/// </summary>
		private float _targetAlpha = -1f;

		private int _currentTween = -1;
		#endregion

		#region Messages
		private void Awake()
		{
			_canvasGroup = GetComponent<CanvasGroup>();
			// Collected once at Awake, so particle systems added later are not toggled.
			_particleSystemArray = GetComponentsInChildren<ParticleSystem>();
		}

		private void Start()
		{
			EventManager.Instance.RegisterEvent(this, EventSignal.PlayerVIPUpdated, _SetVIP);

			_SetVIP(null);
		}
		
		private void _SetVIP(object obj)
		{
			AppCoreDatas appCoreDatas = AppCoreDatas.Instance;
			bool show = false;
			if(appCoreDatas.IsPlayerVIP && _toShowWhenVIP)
			{
				show = true;
			}
			float target = show ? 1 : 0;
			if (_targetAlpha != target)
			{
				LeanTween.cancel(_currentTween);
				// Hiding is instant; showing fades over 0.2 seconds.
				float duration = target == 0f ? 0f : 0.2f;
				LTDescr descr = LeanTween.value(gameObject, (float val) => { _canvasGroup.alpha = val; }, _canvasGroup.alpha, target, duration)
								.setEase(LeanTweenType.easeInOutCirc)
								.setOnComplete(() =>
								{
                                    // Particles change only after the fade completes, and a
                                    // cancelled fade skips this step.
                                    for (int i = 0; i < _particleSystemArray.Length; ++i)
                                    {
                                        _particleSystemArray[i].gameObject.SetActive(show);
                                    }
                                });
				_currentTween = descr.uniqueId;
			}
			_targetAlpha = target;
		}
		#endregion
	}
}
