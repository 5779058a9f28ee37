/*
 * Shows the player's level in a Text component on enable and whenever the player changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix {
[RequireComponent(typeof(Text))]
	public class PlayerLevel : MonoBehaviour
	{
		#region Variables
		private Text _levelTxt;
		#endregion

		#region Messages
		private void Awake()
		{
			_levelTxt = GetComponent<Text>();
		}

		private void OnEnable()
		{
			_OnPlayerLevelUpdated(null);
		}

		private void Start()
		{
			EventManager.Instance.RegisterEvent(this, EventSignal.PlayerChanged, _OnPlayerLevelUpdated);
		}

		private void _OnPlayerLevelUpdated(object info)
		{
			// The text stays empty when no Text component was found.
			string levelTxt = string.Empty;
			if (_levelTxt != null)
			{
				levelTxt = AppCoreDatas.Instance.PlayerLevel.ToString();
			}
			_levelTxt.text = levelTxt;
		}

		private void OnDestroy()
		{
			EventManager.Instance.UnregisterEvent(this);
		}
		#endregion
	}
}
