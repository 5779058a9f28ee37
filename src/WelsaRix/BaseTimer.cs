/*
 * Measures elapsed seconds on a clock that subclasses supply, leaving out time spent paused.
 * StartTimer must run first, and PauseTimer(true) must come before PauseTimer(false).
 */
using System;
using UnityEngine;

namespace WelsaRix
{
	public abstract class BaseTimer
	{
		private float _timePaused;

		private float _finalTimePaused;

		protected float _time;

		protected BaseTimer()
		{
		}

		protected abstract float _GetTime();

		public void StartTimer()
		{
			_finalTimePaused = 0f;
			_time = _GetTime();
		}

		public void ResetTimer()
		{
			_time = _GetTime();
		}

		public int GetRoundTimer()
		{
			// Elapsed = now − (start + total paused). Started at 10 and paused for 5 s, a reading
			// at 40 gives 25.
			float value = _GetTime() - (_time + _finalTimePaused);
			return (int)Math.Round(value, MidpointRounding.AwayFromZero);
		}

		public float GetDecimalTimer()
		{
			return _GetTime() - (_time + _finalTimePaused);
		}

		public float GetInvertedTimer(float maxValue, bool roundValue)
		{
			// Distance between the rounded elapsed time and maxValue, so 45 elapsed of 60 gives
			// 15.
			float remaining = Mathf.Abs((float)GetRoundTimer() - maxValue);
			if (roundValue)
			{
				remaining = (int)Math.Round(remaining, MidpointRounding.AwayFromZero);
			}
			return remaining;
		}

		protected void PauseTimer(bool pause)
		{
			if (pause)
			{
				_timePaused = _GetTime();
			}
			else
			{
				_finalTimePaused += _GetTime() - _timePaused;
			}
		}
	}
}
