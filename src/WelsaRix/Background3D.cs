/*
 * Drives a 3D background's Animator IsHome flag from home enter and leave events registered in
 * Start, setting it to true on enter and false on leave.
 */
using UnityEngine;

namespace WelsaRix
{
	public class Background3D : MonoBehaviour
	{
	    // Privates
		Animator _animator;

        // Unity API
        //--------------------------------------------------------------
        void Start ()
		{
            // Fetched before the handlers are registered, so the Animator is already set when
            // either handler is hooked up.
            _animator = GetComponent<Animator>();
            EventManager.Instance.RegisterEvent ( this, EventSignal.HomeEnter, _OnHomeVisible );
            EventManager.Instance.RegisterEvent ( this, EventSignal.HomeLeave, _OnHomeInvisible );
        }

        // Privates
        //--------------------------------------------------------------
        void _OnHomeVisible ( object arg )
        {
            _OnHomeSignal ( true );
        }

        void _OnHomeInvisible ( object arg )
        {
            _OnHomeSignal ( false );
        }

        void _OnHomeSignal(bool entering)
        {
            // The name must match a bool parameter in the Animator controller.
            _animator.SetBool ( "IsHome", entering );
        }
    }
}
