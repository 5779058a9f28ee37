/*
 * Writes the master's name into a LocalizedText component on enable and whenever the master
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
	public class MasterName : MonoBehaviour
	{
		#region Variables
		private Localization.LocalizedText _locComp;
		#endregion

		#region Messages
		private void Awake()
		{
			_locComp = GetComponent<Localization.LocalizedText>();
		}

		private void OnEnable()
		{
			_OnMasterNameUpdated(null);
		}

		// Use this for initialization
		void Start()
		{
			EventManager.Instance.RegisterEvent(this, EventSignal.MasterChanged, _OnMasterNameUpdated);
		}

		private void _OnMasterNameUpdated(object info)
		{
			// Without a LocalizedText on this object, updates are skipped.
			if (_locComp != null)
			{
				_locComp.SetText(AppCoreDatas.Instance.MasterName);
			}
		}

		private void OnDestroy()
		{
			EventManager.Instance.UnregisterEvent(this);
		}
		#endregion
	}
}
