/*
 * Paints one Graphic, or every Graphic under this object including inactive ones, with the
 * racetrack colour. It applies the current colour on enable and each colour-update event.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
	public class MasterColor : MonoBehaviour
	{
		#region Variables
		[SerializeField]
		private bool  _retrieveAllColors = true;

		/// <summary>
		/// One slot, filled by Awake when only this object's Graphic is used.
		/// </summary>
		private Graphic[] graphics = new Graphic[1];
		#endregion

		#region Messages
		private void Awake()
		{
			if (_retrieveAllColors)
			{
				graphics = gameObject.GetComponentsInChildren<Graphic>(true);
			}
			else
			{
				graphics[0] = gameObject.GetComponent<Graphic>();
			}

			// Registered in Awake, so colour events are received even before Start.
			EventManager.Instance.RegisterEvent(this, EventSignal.RacetrackColorUpdated, _SetColor);
		}

		private void OnEnable()
		{
			Color32 col = UIManager.Instance.ConvertArrayToColor();
			_SetColor(col);
		}


		/// <summary>
		/// Expects the event argument to be a boxed Color32.
		/// </summary>
		private void _SetColor(object obj)
		{

			Color32 col = (Color32)obj;
			if (obj != null)
			{
				Color32 c = col;
				for (int i = 0; i < graphics.Length; ++i)
				{
					graphics[i].color = new Color32(c.r, c.g, c.b, c.a);
				}
			}
		}

		private void OnDestroy()
		{
			EventManager.Instance.UnregisterEvent(this);
		}
		#endregion
	}
}
