/*
 * Timer clock on Time.time, which follows Time.timeScale.
 */
using UnityEngine;

namespace WelsaRix
{
	public class ScalableTimer : BaseTimer
	{
		public ScalableTimer() : base()
		{
		}

		protected override float _GetTime()
		{
			return Time.time;
		}
	}
}
