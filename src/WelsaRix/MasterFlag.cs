/*
 * Shows the master's country flag in a RawImage on enable and whenever the master changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
	[RequireComponent(typeof(RawImage))]
	public class MasterFlag : MonoBehaviour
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
			_OnFlagUpdated(null);
		}

		// Use this for initialization
		void Start()
		{
			EventManager.Instance.RegisterEvent(this, EventSignal.MasterChanged, _OnFlagUpdated);
		}

		private void _OnFlagUpdated(object info)
		{
			// Guards the case where no RawImage was found at Awake.
			if (_flag != null)
			{
				_flag.texture = UIManager.Instance.GetFlagTexture(AppCoreDatas.Instance.MasterCountry);
			}
		}

		private void OnDestroy()
		{
			EventManager.Instance.UnregisterEvent(this);
		}
		#endregion
	}
}
