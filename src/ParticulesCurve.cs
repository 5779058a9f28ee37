/*
 * Moves the particles of a Unity ParticleSystem along Bezier curves drawn between two transforms,
 * with optional teleport gaps, per-particle Perlin noise and size over life. Emits picks one
 * settings entry, and _InitializeCurve builds one path, or five randomly bent ones. Emits then
 * sets each particle's lifetime from the time or speed setting. LateUpdate runs a small Stop,
 * WaitFirstParticules, Play state machine and overwrites every live particle's position each
 * frame. When the first particles have appeared and later all are gone, it stops the system and
 * fires the completion callback once.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Emits particules in a straight line or on a curved line, between 2 transforms.
/// </summary>
public class ParticulesCurve : MonoBehaviour {

	#region enum & struct
	/// <summary>
	/// Stop is idle; WaitFirstParticules covers the frames between Play and the first emitted
	/// particle, so an empty system is not taken as finished.
	/// </summary>
	public enum State {
		Stop,
		WaitFirstParticules,
		Play
	}

	[System.Serializable]
	public class ParticulesCurveValues {
	
		[Header("Speed OR Time")]
		public bool useSpeed;

		[Header("Size")]
		public AnimationCurve sizeOverLifeTime;

		[Header("Curve Tangents")]
		[Range(-180f,180f)]
		public float startAngle;
		[Range(-180f,180f)]
		public float endAngle;
		[Range(0f,1f)]
		public float noiseStartSmooth;
		[Range(0f,1f)]
		public float noiseEndSmooth;

		[Header("Teleportation")]
		public bool useTeleport;
		[Range(0f,1f)]
		public float teleportStart;
		[Range(0f,1f)]
		public float teleportEnd;

		[Header("Flow")]
		public float duration = 1f;
		public float rate = 3f;
		[Range(1f,25f)]
		public float speed = 1f;
		[Range(0.01f,5f)]
		public float time = 1f;

		[Header("Noise")]
		public float noiseVariFactor = 0.1f;
		public float noiseFactor = 1f;
		[Range(0f,360f)]
		public float bezierCurveNoise = 1f;
		[Range(0f,1f)]
		public float teleportAlphaFxPos = 0.2f;

	}
	#endregion enum & struct

	#region public attribute
	public float zDistance;
	/// <summary>
	/// Settings presets chosen by index in Emits; an empty array makes Emits do nothing.
	/// </summary>
	public ParticulesCurveValues[] values;
	#endregion public attribute

	#region private attribute
	private ParticulesCurveValues _values;

	/// <summary>
	/// Fixed pool of five path slots, filled lazily; _bezierPathsLength says how many are in use,
	/// five with curve noise or one without.
	/// </summary>
	private LTBezierPath[] _bezierPaths = new LTBezierPath[5];
	private int _bezierPathsLength;
	/// <summary>
	/// Particle lifetime in seconds, also the divisor that turns remaining lifetime into a 0..1
	/// progress ratio.
	/// </summary>
	private float _time;

	private State _state = State.Stop;

	private ParticleSystem _partSystem;
	private ParticleSystem.Particle[] _particles;
	private int _maxParticules;

	private UnityAction _callbackFinishedParticle;
	#endregion private attribute

	#region public function	
	/// <summary>
	/// Ignored while a previous emission is still running. Example with useSpeed: an average curve
	/// length of 10 at speed 2 gives a lifetime of 5 seconds.
	/// </summary>
	public void Emits(int settingIndex, Transform t1, Transform t2, UnityAction onComplete = null){		

		if(_state != State.Stop || values.Length == 0)
			return;

		_callbackFinishedParticle = onComplete;
		_values = values[settingIndex];
		_Emits(t1, t2);

		// Must run after _Emits, which builds the paths that the length is averaged over.
		float curveLength = 	_ComputeCurveLength ();
		var main = _partSystem.main;
		var ltdMain = main.startLifetime;
		if (_values.useSpeed) {			
			_time = curveLength / _values.speed;	
		} else {			
			_time = _values.time;
		}
		// Changes to ParticleSystem module structs only take effect once assigned back, hence the
		// copy, edit and reassign.
		ltdMain.constant = _time;
		main.startLifetime = ltdMain;

	}	

	#endregion public function

	private void _Emits(Transform t1, Transform t2){

		_InitializeCurve (t1, t2);

		var emission = _partSystem.emission;
		emission.enabled = true;
			
		var main = _partSystem.main;

		main.duration = _values.duration;

		// Min, max and constant all get the same value, so the rate stays fixed whatever mode the
		// curve was in before.
		var rate = emission.rateOverTime;
		rate.mode = ParticleSystemCurveMode.Constant;
		rate.constant = _values.rate;
		rate.constantMin = _values.rate;
		rate.constantMax = _values.rate;

		emission.rateOverTime = rate;

		_partSystem.Play ();
		_state = State.WaitFirstParticules;
	}
		
	public void LateUpdate(){
		if(_state == State.Stop)
			return;
		
		int nbParticles = _partSystem.GetParticles (_particles);
		if (_state == State.WaitFirstParticules) {
			if (nbParticles > 0) {
				_state = State.Play;
			}
		} else if (_state == State.Play && nbParticles == 0) {
			_partSystem.Stop ();
			_state = State.Stop;
			if (_callbackFinishedParticle != null) {
				_callbackFinishedParticle ();
			}
		}

		for(int  i = 0 ; i < nbParticles ; ++i){
			ParticleSystem.Particle part = _particles[i];
			// Reduces the seed to 0..max-1. That value picks the path and scales the noise
			// variation, so each particle keeps the same path and wobble all its life.
			uint randomSeed = part.randomSeed % (uint)_maxParticules;
			// Progress from 0 to 1 over the lifetime, e.g. a 2 s lifetime with 0.5 s left gives
			// 0.75.
			float ratio = 1f - part.remainingLifetime/_time;
			float ratioTeleport = _values.useTeleport ?  _ManageRatioTeleportation(ratio, ref part) : ratio;

			Vector3 pos  = _bezierPaths[randomSeed % _bezierPathsLength].point(ratioTeleport);

			part.startSize = _values.sizeOverLifeTime.Evaluate(ratio);

			// Noise fades in over the first noiseStartSmooth of life and out over the last
			// noiseEndSmooth. With a start smoothing of 0.2, a ratio of 0.1 gives half strength. A
			// smoothing of 0 skips that fade.
			float noiseAlphaFx = ratio < _values.noiseStartSmooth ? ratio / _values.noiseStartSmooth : 1f;
			noiseAlphaFx *= ratio > (1f - _values.noiseEndSmooth) ? (1f - ratio) / _values.noiseEndSmooth: 1f;
			float noiseFactor = _values.noiseFactor * noiseAlphaFx;
			float noiseVariFactor = _values.noiseVariFactor * ((float)randomSeed / _maxParticules);
			float xRatioNoise = pos.x * noiseVariFactor;
			float yRatioNoise = pos.y * noiseVariFactor;
			pos.x += (Mathf.PerlinNoise(xRatioNoise, yRatioNoise) - 0.5f) * noiseFactor;
			pos.y += (Mathf.PerlinNoise(yRatioNoise, xRatioNoise) - 0.5f) * noiseFactor;
			// Depth is forced to zDistance; the curves and noise only act in X and Y.
			pos.z = zDistance;
			part.position = pos;
			_particles[i] = part;

		}
			
		// Writes the edited copies back, as GetParticles only fills a buffer.
		_partSystem.SetParticles (_particles, nbParticles);
	}


	/// <summary>
	/// Squeezes progress into [0, teleportStart] and [teleportEnd, 1], skipping the middle, and
	/// fades alpha near the gap. Example with start 0.3, end 0.5 and fx 0.2: original 0.45 becomes
	/// 0.36, then 0.56, giving alpha 0.6. Original 0.35 becomes 0.28, giving alpha about 0.33.
	/// </summary>
	private float _ManageRatioTeleportation(float originalRatio, ref ParticleSystem.Particle particule){
		float alpha = 1f;
		// The fraction of the path actually travelled, so an original ratio of 1 lands exactly on
		// 1 after the jump.
		float delta = 1f - (_values.teleportEnd - _values.teleportStart);
		float ratio = originalRatio * delta;
		float alphaFxPos = _values.teleportAlphaFxPos;

		if (ratio > _values.teleportStart) {

			ratio = _values.teleportEnd + ratio - _values.teleportStart;

			float fxDelta = (1f - _values.teleportEnd) * alphaFxPos;
			float ratioFxPos = _values.teleportEnd + fxDelta;
			if (ratio < ratioFxPos) {
				alpha =  (ratio - _values.teleportEnd) / fxDelta;
			}

		} else {

			float fxDelta = _values.teleportStart * alphaFxPos;
			float ratioFxPos = _values.teleportStart - fxDelta;
			if (ratio > ratioFxPos) {
				alpha = 1f - (ratio - ratioFxPos) / fxDelta;
			}
		}

		// Alpha is written to the start colour, so it is set anew every frame from the current
		// ratio.
		Color32 col = particule.startColor;
		col.a = (byte)((float)byte.MaxValue * alpha);
		particule.startColor = col;

		return ratio;
	}


	private void _InitializeCurve(Transform t1, Transform t2){
		if (_partSystem == null) {
			_partSystem = GetComponent<ParticleSystem>();
		}

		// The buffer is reused across emissions and only reallocated when it is smaller than the
		// system's capacity.
		_maxParticules = _partSystem.main.maxParticles;
		if (_particles == null || _particles.Length < _maxParticules) {
			_particles = new ParticleSystem.Particle[_maxParticules];
		}

		// A missing transform falls back to this object, so a null end gives a curve ending here.
		t1 = t1 == null ? transform : t1;
		t2 = t2 == null ? transform : t2;

		// Zero values are replaced in the shared settings entry itself, so the change persists for
		// later emissions.
		if (_values.noiseVariFactor == 0f) {
			_values.noiseVariFactor = 0.1f;
		}
		if (_values.noiseFactor == 0f) {
			_values.noiseFactor = 1f;
		}
		if (_values.bezierCurveNoise < 0f) {
			_values.bezierCurveNoise = 0f;
		}

		Vector3 posBegin = t1.position;
		Vector3 posEnd = t2.position;
		Vector3 vectorTangeants = posEnd - posBegin;
		float distance = vectorTangeants.magnitude;
		vectorTangeants.Normalize ();

		// Control points sit a third of the distance in from each end on the straight line, then
		// are swung by the start and end angles.
		Vector3 posTangente1 = vectorTangeants * distance * 0.33f;
		Vector3 posTangente2 = posBegin + posTangente1;
		Vector3 posTangente3 = posEnd - posTangente1;

		posTangente2 = _RotatePointAroundVector (posTangente2, posBegin, _values.startAngle);
		posTangente3 = _RotatePointAroundVector (posTangente3, posEnd, _values.endAngle);


		if (_values.bezierCurveNoise > 0f) {
			_bezierPathsLength = _bezierPaths.Length;
			float bezierHalf = _values.bezierCurveNoise / 2f;

			// Each pass rotates the tangents already rotated by the previous pass, so random
			// offsets add up from one path to the next.
			for (int i = 0; i < _bezierPathsLength; ++i) {
				float valueRandomFront = Random.Range (-bezierHalf, bezierHalf);
				float valueRandomEnd = Random.Range (-bezierHalf, bezierHalf);
				posTangente2 = _RotatePointAroundVector (posTangente2, posBegin, valueRandomFront);
				posTangente3 = _RotatePointAroundVector (posTangente3, posEnd, valueRandomEnd);

				// Points go in as start, end-side control, start-side control, end.
				Vector3[] points = {
					posBegin,
					posTangente3,
					posTangente2,
					posEnd
				};


				_SetBezierPath (ref _bezierPaths[i], points);
			}

		} else {

			_bezierPathsLength = 1;
			Vector3[] points = {
				posBegin,
				posTangente3,
				posTangente2,
				posEnd
			};
			_SetBezierPath (ref _bezierPaths[0], points );
		}
	
	}


	/// <summary>
	/// Takes the slot by ref so a new path created for an empty slot is stored back in the array.
	/// </summary>
	private void _SetBezierPath(ref LTBezierPath bezierPaths, Vector3[] points ){
		
		if (bezierPaths == null) {
			bezierPaths = new LTBezierPath ();
		}

		bezierPaths.SetPointOptim (points);
	}


	/// <summary>
	/// Rotates in the XY plane around the pivot axe and leaves z as it was; e.g. (1,0) about the
	/// origin by 90 degrees gives (0,1).
	/// </summary>
	private Vector3 _RotatePointAroundVector (Vector3 point, Vector3 axe, float angle)
	{
		angle *= Mathf.Deg2Rad;

		float sinAngle = Mathf.Sin(angle);
		float cosAngle = Mathf.Cos(angle);

		point.x -= axe.x;
		point.y -= axe.y;

		float tempX = point.x * cosAngle - point.y * sinAngle;
		float tempY = point.x * sinAngle + point.y * cosAngle;

		point.x = tempX + axe.x;
		point.y = tempY + axe.y;

		return point;
	}


	/// <summary>
	/// Average length of the paths in use, used to turn speed into lifetime.
	/// </summary>
	private float _ComputeCurveLength(){
		float sum = 0f;
		for (int i = 0; i < _bezierPathsLength; ++i) {
			sum += _bezierPaths[i].length;
		}
		return sum / _bezierPathsLength;
	}
}
