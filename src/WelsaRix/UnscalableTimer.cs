/*
 * Timer clock on Time.realtimeSinceStartup, which ignores Time.timeScale.
 */
using UnityEngine;

namespace WelsaRix
{
	public class UnscalableTimer : BaseTimer
	{
		public UnscalableTimer() : base()
		{
		}

		protected override float _GetTime()
		{
			return Time.realtimeSinceStartup;
		}
	}
}
