using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace WelsaRix {
	/// <summary>
	/// Forwards pointer-down to a callback set from code; nothing happens when none is set.
	/// </summary>
	public class IPointDownHandlerEvent : MonoBehaviour, IPointerDownHandler
	{
		#region Variables
		[HideInInspector]
		public UnityAction callbackPointerDown = null;

		#endregion
		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (callbackPointerDown != null)
			{
				callbackPointerDown();
			}
		}
	}
}
