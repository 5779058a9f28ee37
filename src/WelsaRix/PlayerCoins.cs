/*
 * Shows the player's coin count, formatted as a price, in a Text component on enable and on every
 * wallet change event.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix {
[RequireComponent(typeof(Text))]
	public class PlayerCoins : MonoBehaviour
	{
		#region Variables
		private Text _coinValue;
		#endregion

		#region Messages
		private void Awake()
		{
			_coinValue = GetComponent<Text>();
		}

		private void OnEnable()
		{
			// The argument is ignored; this just forces an immediate refresh.
			_OnWalletChange(this);
		}

		// Use this for initialization
		void Start()
		{
			EventManager.Instance.RegisterEvent(this, EventSignal.WalletChange, _OnWalletChange);
		}

		private void _OnWalletChange(object info)
		{
			if (_coinValue != null)
			{
				_coinValue.text = Utils.StringProcessor.FormatCoinPrice(AppCoreDatas.Instance.Coins);
			}
		}

		private void OnDestroy()
		{
			EventManager.Instance.UnregisterEvent(this);
		}
		#endregion
	}
}
