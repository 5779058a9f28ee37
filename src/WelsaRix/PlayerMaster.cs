/*
 * Fades a CanvasGroup in or out depending on whether the player is master and on two inspector
 * flags. It re-evaluates on start, on enable, on master changes and, in strict mode, when a room
 * is joined. Only one LeanTween fade runs at a time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    [RequireComponent(typeof(CanvasGroup))]
    public class PlayerMaster : MonoBehaviour
	{
		#region Variables
		private CanvasGroup _canvasGroup;
		[SerializeField]
		private bool        _toShowWhenMaster = true;
        [SerializeField]
        private bool _strictlyMaster = true;
        /// <summary>
        /// -1 matches neither 0 nor 1, so the first evaluation always starts a tween.
        /// </summary>
        private float       _targetAlpha = -1f;

		/// <summary>
		/// -1 before any tween; kept so a new fade can cancel the one in progress.
		/// </summary>
		private int _currentTween = -1;
		#endregion

		#region Messages
		private void Awake()
		{
			_canvasGroup = GetComponent<CanvasGroup>();
		}

		private void Start()
		{
			EventManager.Instance.RegisterEvent(this, EventSignal.MasterChanged, _OnMasterChanged);
            if (_strictlyMaster)
            {
                EventManager.Instance.RegisterEvent(this,EventSignal.RoomJoined,_OnMasterChanged);
            }
			_OnMasterChanged(null);
		}

		private void OnEnable()
		{
			_OnMasterChanged(null);
		}

		private void _OnMasterChanged(object info)
		{
			AppCoreDatas appCoreDatas = AppCoreDatas.Instance;
			bool toShow = false;
            // Paired: shown only when the player is master and _toShowWhenMaster is set. Not
            // paired: shown only when not strict and _toShowWhenMaster is set.
            if (appCoreDatas.IsPaired)
            {
                toShow = appCoreDatas.PlayerIsMaster && _toShowWhenMaster;
            }
            else
            {
                toShow = !_strictlyMaster && _toShowWhenMaster;
            }

			float target = toShow ? 1 : 0;
			if (_targetAlpha != target)
			{
				LeanTween.cancel(_currentTween);
				// Hiding is instant; showing fades over 0.2 seconds from the current alpha.
				float duration = target == 0f ? 0f : 0.2f;
				LTDescr descr = LeanTween.value(gameObject, (float val) => { _canvasGroup.alpha = val; }, _canvasGroup.alpha, target, duration)
								.setEase(LeanTweenType.easeInOutCirc)
								.setOnComplete(() =>
								{
								});
				_currentTween = descr.uniqueId;
			}
			_targetAlpha = target;
		}
        #endregion
    }
}
