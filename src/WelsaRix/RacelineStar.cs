/*
 * Plays a raceline star's Animator triggers and remembers whether the star is lit or next
 * reachable, so repeated updates with the same state do not retrigger; OnEnable clears that
 * memory.
 */
using UnityEngine;

namespace WelsaRix
{
	public class RacelineStar : MonoBehaviour
	{
		private Animator _starAnimator;

		private const string _getStarTrigger = "Earning";
		private const string _nextReachableStarTrigger = "IsNextReachable";

		private bool _isLit;
		private bool _isNextReachable;

		void Awake()
		{
			_starAnimator = GetComponent<Animator>();
		}

		void OnEnable()
		{
			_isLit = false;
			_isNextReachable = false;
		}

		/// <summary>
		/// When both flags are true, lit takes priority. Unless the early return is taken, the
		/// stored flags take the new values, even when both are false and no trigger fires.
		/// </summary>
		public void UpdateStar(bool shouldBeLit, bool isNextReachable = false)
		{
			// avoid triggering the animation if it has already been
			//done (i.e.the star is already lit)
			if((_isLit && shouldBeLit) || (_isNextReachable && isNextReachable))
				return;
			else if(shouldBeLit)
			{
				_starAnimator.SetTrigger(_getStarTrigger);
			}
			else if(isNextReachable)
			{
				_starAnimator.SetTrigger(_nextReachableStarTrigger);
				
			}

			_isNextReachable = isNextReachable;
			_isLit = shouldBeLit;
		}
	}
}
