/*
 * Writes the master's level as text into a LocalizedText component on enable and on master
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
	public class MasterLevel : MonoBehaviour
	{
		#region Variables
		private Localization.LocalizedText _locComp;
		#endregion

		#region Messages
		private void Awake()
		{
			// May be null; updates then do nothing.
			_locComp = GetComponent<Localization.LocalizedText>();
		}

		private void OnEnable()
		{
			_OnMasterLevelUpdated(null);
		}

		// Use this for initialization
		void Start()
		{
			EventManager.Instance.RegisterEvent(this, EventSignal.MasterChanged, _OnMasterLevelUpdated);
		}

		private void _OnMasterLevelUpdated(object info)
		{
			if (_locComp != null)
			{
				_locComp.SetText(AppCoreDatas.Instance.MasterLevel.ToString());
			}
		}

		private void OnDestroy()
		{
			EventManager.Instance.UnregisterEvent(this);
		}
		#endregion
	}
}
