/*
 * Sets a particle system's start lifetime from the screen aspect ratio, once, on Awake, so
 * particles last longer on wider screens.
 */
using UnityEngine;

public class ParticlesLifeTimeFromScreen : MonoBehaviour
{
    public float             screenWidthFactor = 1.0f;

    private ParticleSystem   _particles;
    private float            _ratio;

    //----------------------------------------------------------------
    void Awake ()
    {
        _particles = GetComponent<ParticleSystem>();
        // Without a ParticleSystem on this object the component does nothing.
        if ( null == (_particles) )
        {
            return;
        }
        _ComputeLifeTime();
    }

    void _ComputeLifeTime()
    {
		// Clearing and stopping first removes particles that were emitted with the old lifetime
		// before the system restarts.
		_particles.Clear();
		_particles.Stop();
		// Width over height, e.g. 1920x1080 gives about 1.78, so a factor of 1 yields a lifetime
		// of about 1.78 seconds.
		_ratio = (float)Screen.width / Screen.height;
		Debug.LogError ( "RATIO " + _ratio );
		_particles.startLifetime = screenWidthFactor * _ratio;
        _particles.Play();
    }
}
