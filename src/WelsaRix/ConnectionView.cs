/*
 * Empty view class with no behavior beyond ControllerView.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelsaRix
{
	public class ConnectionView : ControllerView
	{


        public ConnectionView () {}
		
	}
}
