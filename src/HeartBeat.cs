/*
 * Pulses the object's X and Y scale between 1 and targetScale once every cycle seconds. The scale
 * rises for the scaleUpPercent share of each cycle and falls back for the rest, while Z stays at
 * 1.
 */
using UnityEngine;

	public class HeartBeat : MonoBehaviour {

		private float elapsed;
		public Vector3 targetScale = new Vector3(1.1f, 1.1f, 1.1f);

		public float cycle = 0.5f;
		public float ease = 1f;
		public float scaleUpPercent = 0.9f;

		void Awake() {
			elapsed = 0f;
		}

		// Use this for initialization
		void Start () {
	
		}
	
		// Update is called once per frame
		void Update () {
	
			// 時間を進める
			elapsed += Time.deltaTime;

			while(elapsed >= cycle || elapsed >= cycle)
			{
				// 経過時間待機時間を減らす
				elapsed -= cycle;
			}
			float scaleUp = elapsed;
			float percentTime;
			float zPercent = cycle * scaleUpPercent;
			if (scaleUp > zPercent) {
				scaleUp = cycle - scaleUp;
				percentTime = cycle -  zPercent;
			}
			else 
			{
				percentTime = zPercent;
			}

			// The factor runs from 0 to 1 before ease reshapes it. For example, with cycle 0.5 and
			// scaleUpPercent 0.9 the rise lasts 0.45 s, so at elapsed 0.3 the factor is about 0.67
			// and X becomes 1.067 for a targetScale of 1.1.
			scaleUp = Mathf.Pow(scaleUp / percentTime, ease);
			Vector3 val;
			val.x = (targetScale.x - 1.0f) * scaleUp + 1.0f;
			val.y = (targetScale.y - 1.0f) * scaleUp + 1.0f;
			val.z = 1.0f;
	gameObject.transform.localScale = val;
		}
	}
