/*
 * Writes the player's name into a LocalizedText and restarts a parent TextScroller once that
 * scroller is active. It turns a gradient and a shadow effect on or off to match the player's VIP
 * status, at Awake and on VIP updates.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
	public class PlayerName : MonoBehaviour
	{
		#region Variables
		private Localization.LocalizedText _locComp;
		private GradientText _gradComp;
		private Shadow            _shadowComp;
		private TextScroller _scroller;
		#endregion

		#region Messages
		private void Awake()
		{
			_locComp = GetComponent<Localization.LocalizedText>();
			// Looks up the vertical variant and stores it in the more general gradient field.
			_gradComp = GetComponent<VerticalGradientText>();
			_shadowComp = GetComponent<Shadow>();
			if (_gradComp != null)
			{
				_gradComp.enabled = AppCoreDatas.Instance.IsPlayerVIP;
			}
			if (_shadowComp != null)
			{
				_shadowComp.enabled = AppCoreDatas.Instance.IsPlayerVIP;
			}
			// The scroller may sit on a parent; without one, the name is just set.
			_scroller = gameObject.GetComponentInParent<TextScroller>();
		}

		private void OnEnable()
		{
			// The name passed in is ignored; the handler reads it again itself.
			_OnPlayerNameUpdated(AppCoreDatas.Instance.PlayerName);
		}

		private void Start()
		{
			EventManager.Instance.RegisterEvent(this, EventSignal.PlayerVIPUpdated, _OnPlayerVIPUpdated);
			// Player changes are followed only when there is text to update.
			if (_locComp != null)
			{
				EventManager.Instance.RegisterEvent(this, EventSignal.PlayerChanged, _OnPlayerNameUpdated);
			}
		}

		private void _OnPlayerNameUpdated(object info)
		{
			if (_locComp != null)
			{
				_locComp.SetText(AppCoreDatas.Instance.PlayerName);
				if(_scroller == null)
				{
					return;
				}
				// Waits until the scroller is active, then restarts it so scrolling fits the new
				// name's length.
				UIManager.Instance.WaitUntil(() => _scroller.isActiveAndEnabled,
					()=>{ 
						_scroller.StopScrolling();
						_scroller.StartScrolling();
					});
			}
		}

		private void OnDestroy()
		{
			EventManager.Instance.UnregisterEvent(this);
		}

		#region EventManager Events
		/// <summary>
		/// Turns the VIP effects on or off together.
		/// </summary>
		private void _OnPlayerVIPUpdated(object info)
		{
			if (_gradComp != null)
			{
				_gradComp.enabled = AppCoreDatas.Instance.IsPlayerVIP;
			}
			if (_shadowComp != null)
			{
				_shadowComp.enabled = AppCoreDatas.Instance.IsPlayerVIP;
			}
		}
		#endregion
		#endregion
	}
}
