/*
 * Paints one Graphic, or all Graphics under this object including inactive ones, with the
 * racetrack colour. It applies the colour on enable and again on each colour-update event, which
 * is registered in Start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
	public class PlayerColor : MonoBehaviour
	{
		#region Variables
		[SerializeField]
		private bool _applyToChildren = true;

		/// <summary>
		/// One slot, filled by Awake when children are not included.
		/// </summary>
		private Graphic [] graphics = new Graphic[1];
		#endregion

		#region Messages

		private void Awake()
		{
			if(_applyToChildren)
				graphics = gameObject.GetComponentsInChildren<Graphic>(true);
			else
				graphics[0] = gameObject.GetComponent<Graphic>();
		}

		private void Start()
		{
			EventManager.Instance.RegisterEvent(this, EventSignal.RacetrackColorUpdated, _SetColor);
		}

		private void OnEnable()
		{
			Color32 col = UIManager.Instance.ConvertArrayToColor();
			_SetColor(col);
		}



		/// <summary>
		/// The argument must be a boxed Color32; each graphic gets a fresh copy with the same
		/// channels.
		/// </summary>
		private void _SetColor(object obj)
		{


			Color32 col = (Color32)obj;
			Color32 c = col;
			for (int i = 0; i < graphics.Length; ++i)
			{
				graphics[i].color = new Color32(c.r, c.g, c.b, c.a);
			}
		}

		private void OnDestroy()
		{
			EventManager.Instance.UnregisterEvent(this);
		}
		#endregion
	}
}
