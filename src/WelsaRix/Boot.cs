/*
 * Empty component: its Awake and Start methods do nothing.
 */
using UnityEngine;

namespace WelsaRix
{
	public class Boot : MonoBehaviour
	{

		void Awake()
		{
		}

		void Start()
		{
		}
	}
}
