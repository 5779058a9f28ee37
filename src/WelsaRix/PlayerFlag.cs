/*
 * Shows the player's flag texture in a RawImage on enable and whenever the player changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix {
[RequireComponent(typeof(RawImage))]
	public class PlayerFlag : MonoBehaviour
	{
		#region Variables
		private RawImage _flag;
		#endregion

		#region Messages
		private void Awake()
		{
			_flag = GetComponent<RawImage>();
		}

		private void OnEnable()
		{
			_OnPlayerFlagUpdated(this);
		}

		// Use this for initialization
		void Start()
		{
			// Player-change events are listened to only when a RawImage exists.
			if (_flag != null)
			{
				EventManager.Instance.RegisterEvent(this, EventSignal.PlayerChanged, _OnPlayerFlagUpdated);
			}
		}

		private void _OnPlayerFlagUpdated(object info)
		{
			if(_flag != null)
			{
				// The flag is looked up by the player's FlagID.
				_flag.texture = UIManager.Instance.GetFlagTexture(AppCoreDatas.Instance.FlagID);
			}
		}

		private void OnDestroy()
		{
			EventManager.Instance.UnregisterEvent(this);
		}
		#endregion
	}
}
