/*
 * Relays hi-score effect callbacks: forwards completion to the linked ScoreStep and plays a
 * requested sound at full volume.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace WelsaRix
{
	/// <summary>
	/// Hi score FX script
	/// </summary>
	public class HiScoreFXScript : MonoBehaviour
	{
		public ScoreStep	_scoreStep;
	
		private void _OnComplete()
		{
			_scoreStep.OnComplete();
		}

		public void PlaySound( SoundIDEnum soundId  )
		{
			AudioManagerScript.Instance.Play( soundId, 1f);
		}
	}
}
