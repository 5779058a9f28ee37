/*
 * Drives UI views through a state machine: hidden, animating in, idle, animating out. A nested
 * manager stacks screens and popups, tracks modules, counts input locks and runs onboarding (FTUE)
 * steps. A show request goes through the Manager, which orders its stack and then calls the view's
 * private _ShowView. That method starts the in-animation and a loading coroutine in parallel, and
 * the view reaches Idle only when both have reported done. Hiding plays the out-animation,
 * deactivates the GameObject and then runs the caller's callback. Animations come from Tweener
 * components and from Animator bool parameters named after AnimController values, and the manager
 * also persists FTUE counters and custom states as JSON.
 */
using Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WebSocketSharp;

namespace WelsaRix
{
	/// <summary>
	/// Base for every view. Subclasses customise it through the virtual hooks below, while show and
	/// hide are driven from the nested Manager because _ShowView and _HideView are private.
	/// </summary>
	public class ControllerView : MonoBehaviour
	{
		//ENUM
		public enum AnimController
		{
			In = 0,
			Out,
			Back,
			None,
			Custom = 999
		}		
				
		/// <summary>
		/// A show goes Hidden, AnimIn, AnimInDone, Idle. A hide goes to AnimOut and back to Hidden
		/// once the out-animation ends.
		/// </summary>
		public enum ControllerState
		{
			Hidden = 0,
			AnimIn,
			AnimInDone,	// it allow to know when we are about off loading and wainting in Idle
			Idle,
			AnimOut
		}

		/// <summary>
		/// Bit flags combined with OR in _customBehaviors. The three Skip flags are one-shot: the
		/// phase that honours one clears it. The two CantBeInterrup flags stay set and block the
		/// opposite transition from cancelling the running animation.
		/// </summary>
		public enum CustomBehavior
		{
			SkipInAnimation = 1,
			SkipLoading = 2,
			SkipOutAnimation = 4,
			AnimInCantBeInterrup = 8,
			AnimOutCantBeInterrup = 16,
		}

		/// <summary>
		/// Screens and popups share the manager's stack, with screens at the bottom. Modules live
		/// in a separate list and are shown and hidden alongside them.
		/// </summary>
		public enum ViewType
		{
			Screen = 0,
			Popup,
			Module
		}

		// PROPERTIES
		protected ControllerViewID _id;
		protected ControllerView.ViewType _type;
		private ControllerState _state;
		/// <summary>
		/// Set when the loading coroutine reports done. Together with AnimInDone it gates the move
		/// to Idle, and while it is false _StopAnimOnAnimator refuses to stop animator clips.
		/// </summary>
		private bool _loadingDone;
		/// <summary>
		/// Records a hide request that arrived while the in-animation could not be interrupted. The
		/// show path reads it on reaching Idle and hides instead of running _OnIdle.
		/// </summary>
		private bool _shouldBeHided;
		/// <summary>
		/// True while this view holds one count in the manager's input lock, so OnDisable can give
		/// that count back.
		/// </summary>
		private bool _lockedTheInputs;
		private UnityEngine.Events.UnityAction _onShouldBeHidedComplete;
		/// <summary>
		/// Animation discovery runs once, on the first show.
		/// </summary>
		protected bool _animsProcessed;
		/// <summary>
		/// Tweens from this view's own Tweener components, grouped by their AnimController. The
		/// dictionary is created lazily, so null means no tween was found.
		/// </summary>
		protected Dictionary<AnimController, List<Tweener.Tween>> _tweeners;
		/// <summary>
		/// Filled by FillAnimControllerNameArray. Each index equals the enum value for In to None,
		/// and the last slot, for Custom, stays null.
		/// </summary>
		public static string[] s_animControlName;
		/// <summary>
		/// Pending animator clip callbacks keyed by clip name. An entry is added when a clip starts
		/// and removed when its end event arrives.
		/// </summary>
		protected Dictionary<string, ClipEndInfos> _clipEndInfos;
		/// <summary>
		/// AnimController values whose name exists as a parameter on this view's Animator. Null
		/// when there is no Animator or no matching parameter.
		/// </summary>
		private List<ControllerView.AnimController> _animContrUsed;
		private const string _idleParam = "Idle";
		/// <summary>
		/// Whether the Animator has an Idle parameter, which _StopAnimOnAnimator sets to bring the
		/// state graph back to rest.
		/// </summary>
		private bool _idleAnimStateExist;
		protected int _ftueCurrStep;
		private CustomBehavior _customBehaviors;

		public ControllerViewID Id				{ get{ return _id; } }
		public ControllerView.ViewType Type		{ get{ return _type; } }
		public ControllerState State			{ get{ return _state; } }
		public bool LoadingDone					{ get{ return _loadingDone; } }
		public bool IsShowed					{ get{ return _state != ControllerState.Hidden; } }
		public bool IsHidding					{ get{ return _state == ControllerState.AnimOut; } }
		/// <summary>
		/// False while hidden or already animating out, so a second hide request is ignored.
		/// </summary>
		public bool CanBeHidden					{ get{ return _state != ControllerState.Hidden && _state != ControllerState.AnimOut; } }
		public bool IsReady						{ get { return _state == ControllerState.Idle; } }

		/// <summary>
		/// Background placed behind a popup: DarkTransparent uses PopUpsCommonView, Generic uses
		/// BackgroundGenericView, and None adds nothing.
		/// </summary>
		public enum PopupCustomBack { None = 0, Generic, DarkTransparent }

		/// <summary>
		/// Compares AnimController keys by value and hashes them by their underlying int, for the
		/// _tweeners dictionary.
		/// </summary>
		public struct AnimControllerComparer : IEqualityComparer<AnimController>
		{
			public bool Equals(AnimController ac1, AnimController ac2)
			{
				return (ac1 == ac2);
			}

			public int GetHashCode(AnimController ac)
			{
				return ((int) ac);
			}
		}

		// FUNCTIONS
		void OnDisable()
		{
			// release even if not initialized ( multi-view case )
			if( _lockedTheInputs )
			{
				// A view deactivated mid-animation would otherwise leave the manager's lock count
				// raised. Giving the lock back and stripping the clip end events also drops any
				// pending clip callbacks.
				_AddLockInput( false );
				_RemoveEndEventOnAllAnimClips();
			}
		}

		void OnDestroy()
		{
			// Removes this view's id from the manager's registry, so later lookups by id no longer
			// return a destroyed view.
			if( UIManager.Instance != null )
			{
				UIManager.Instance.UnregisterController( this );
			}
		}

		/// <summary>
		/// Stretches the view over the safe-area insets by raising its top edge by TopSpacerH and
		/// lowering its bottom edge by BottomSpacerH. For example, spacers 44 and 34 give offsetMax
		/// (0, 44) and offsetMin (0, -34). Nothing happens unless both spacers are positive.
		/// </summary>
		public void ForceFullScreen()
		{
			UIManager uim = UIManager.Instance;
			if( uim.TopSpacerH <= 0 || uim.BottomSpacerH <= 0 )
			{
				return;
			}

			RectTransform rect = GetComponent<RectTransform>();
			rect.offsetMax = new Vector2(0, uim.TopSpacerH);
			rect.offsetMin = new Vector2(0, -uim.BottomSpacerH);
		}

		/// <summary>
		/// Runs before the manager registers the view under its Id, so anything _OnInitialize sets
		/// is in place for registration.
		/// </summary>
		private void _Initialize()
		{
			_OnInitialize();
		}

		// SHOW
		private void _ShowView( ControllerView contrViewToHide = null )
		{
			// Only a fully hidden view can start showing; a view still animating out is not
			// restarted here.
			if( _state != ControllerState.Hidden ) return;

			Debug.Log("UIManager: show view " + name);

			bool lockInput;

			// Cancels a running out-animation when that is allowed; the result is ignored on this
			// path.
			_ManageTweensAndAnimaInterrup( true );

			// The GameObject must be active before any of the coroutines below can be started on
			// it.
			gameObject.SetActive(true);

			// Tweener and Animator discovery happens once, on the first show, and is cached for
			// later shows.
			if( _animsProcessed == false )
			{
				_InitAnimations();
			}

			// Resets _ftueCurrStep and, for popups, places the shared background behind the view
			// before the subclass hook runs.
			_InternalPreShow();		
			_OnPreShow( contrViewToHide );

			// Handle notifs
			UIManager.Instance.ManageShowHideNotifs( _id, true);

			// The lock decision is captured once, so the same value governs locking and every
			// later unlock in this show.
			lockInput = _IsAnimateInLockInput();
			
			// Both the in-animation completion and the loading completion call this, and it acts
			// only on the second call. For example, if loading finishes first, _loadingDone
			// becomes true while the state is still AnimIn, so nothing happens. When the animation
			// then ends, the state becomes AnimInDone and this moves the view to Idle.
			UnityAction checkToGoIdle = delegate(){
				if( _state == ControllerState.AnimInDone && _loadingDone )
				{
					_state = ControllerState.Idle;

					// A hide requested during a non-interruptible in-animation is carried out now,
					// with the callback stored at that time, instead of entering idle.
					if( _shouldBeHided )
					{
						UIManager.Instance.HideView( this, null, _onShouldBeHidedComplete );
					}
					else
					{
						// _OnIdle runs as a coroutine on this view and stops when the GameObject
						// is deactivated on hide. FTUE checks for this view start only once it is
						// idle.
						StartCoroutine( _OnIdle() );
						UIManager.Instance.CheckFTUEScreen( _id );
					}
					if( lockInput )
					{
						_AddLockInput( false );
					}
				}
			};

			// AnimIn
			_state = ControllerState.AnimIn;
			// Reset after the state change, so the new loading run must report again before the
			// view can go idle.
			_loadingDone = false;

			if( lockInput )
			{
				_AddLockInput( true );
			}

			_ManageAnimateIn( delegate()
			{
				// The state leaves AnimIn when a hide interrupts the animation. In that case only
				// the lock is released and the view does not go idle.
				if( _state != ControllerState.AnimIn )
				{
					if( lockInput )
					{
						_AddLockInput( false );
					}
					return;
				}
				_state = ControllerState.AnimInDone;
				checkToGoIdle();
			});

			// Loading
			_ManageLoading( delegate()
			{
				_loadingDone = true;
				checkToGoIdle();
			});
		}

		/// <summary>
		/// Returns false when the hide is deferred because the in-animation cannot be interrupted
		/// and the view is not yet idle; the request and callback are then stored for
		/// checkToGoIdle. Otherwise it returns true at once, and the actual teardown happens when
		/// the out-animation ends.
		/// </summary>
		private bool _HideView( ControllerView contrViewToShow = null, UnityAction onComplete = null )
		{
			if( _state == ControllerState.Hidden ) return true;

			// When hiding, _ManageTweensAndAnimaInterrup returns false only if
			// AnimInCantBeInterrup is set. An interruptible AnimIn is cancelled inside that call.
			if( _ManageTweensAndAnimaInterrup( false ) == false && _state != ControllerState.Idle )
			{
				_shouldBeHided = true;
				_onShouldBeHidedComplete = onComplete;
				return false;
			}

			// Out animation
			_state = ControllerState.AnimOut;

			// For popups this moves or hides the shared background before the out-animation
			// starts.
			_InternalPreOnAnimateOut();

			bool lockInput;
			lockInput = _IsAnimateOutLockInput();

			if( lockInput )
			{
				_AddLockInput( true );
			}

			_ManageAnimateOut(delegate()
			{
				// Unlock Input if needed
				if( lockInput )
				{
					_AddLockInput( false );
				}
				
				// Teardown order is hook, notifications, event unregistration, deactivation, then
				// state Hidden and resource release. onComplete runs last, so its code sees the
				// view fully hidden.
				_OnPreHide( contrViewToShow );
				UIManager.Instance.ManageShowHideNotifs( _id, false );
				
				// Event registrations made through _RegisterEvent do not survive a hide.
				EventManager.Instance.UnregisterEvent( this );
				// Deactivating the GameObject also stops every coroutine still running on this
				// view, including _OnIdle.
				gameObject.SetActive(false);

				_state = ControllerState.Hidden;

				_ReleaseResources();
				
				if( onComplete != null )
				{
                    onComplete();
                }

                Debug.Log("UIManager: hide view " + name);
			});
			
			return true;
		}

		/// <summary>
		/// The three _Manage methods share one shape. If the one-shot Skip flag is set, it is
		/// cleared and the callback runs synchronously; otherwise the matching virtual coroutine
		/// runs and calls the callback.
		/// </summary>
		private void _ManageLoading( UnityAction onComplete )
		{
			if( _IsCustomBehavior( CustomBehavior.SkipLoading ) )
			{
				_RemoveCustomBehavior( CustomBehavior.SkipLoading );
				onComplete();
			}
			else
			{
				StartCoroutine( _OnLoading( onComplete ));
			}
		}

		private void _ManageAnimateIn( UnityAction onComplete )
		{
			if( _IsCustomBehavior( CustomBehavior.SkipInAnimation ) )
			{
				_RemoveCustomBehavior( CustomBehavior.SkipInAnimation );
				onComplete();
			}
			else
			{
				StartCoroutine( _OnAnimateIn( onComplete ));
			}
		}

		private void _ManageAnimateOut( UnityAction onComplete )
		{
			if( _IsCustomBehavior( CustomBehavior.SkipOutAnimation ) )
			{
				_RemoveCustomBehavior( CustomBehavior.SkipOutAnimation );
				onComplete();
			}
			else
			{
				StartCoroutine( _OnAnimateOut( onComplete ));
			}
		}

		/// <summary>
		/// Defers a popup's hide until it reaches the top of the stack, polling once per frame;
		/// used when every popup above it is already leaving. The flag is set before the type
		/// check, so a non-popup stays marked.
		/// </summary>
		protected IEnumerator _HideWhenBecomePeekPopup()
		{
			_shouldBeHided = true;

			if( _type != ViewType.Popup )
			{
				Debug.LogError("ControllerView: delayed hide is only supported for view of type popup");
				yield break;
			}

			UIManager uim = UIManager.Instance;
			// CurrentPage is the Id on top of the stack, so the loop ends once every popup above
			// this one has been popped.
			while( _id != uim.CurrentPage )
			{
				yield return new WaitForEndOfFrame();
			}
			uim.HideView(this);
		}

		// VIRTUALS
		virtual protected void _OnInitialize()
		{

		}

		/// <summary>
		/// Ids of modules this view lists to show. When a listed module is hidden with this view as
		/// contrViewToShow, the module's out-animation is skipped. Null means none.
		/// </summary>
		virtual public ControllerViewID[] GetModulesToShow()
		{
			return null;
		}

		private void _InternalPreShow()
		{
			_ftueCurrStep = 0;

			if( _type == ViewType.Popup )
			{
				_ShowPopupCommonView();
			}
		}

		private void _InternalPreOnAnimateOut()
		{
			if( _type == ViewType.Popup )
			{
				_HidePopupCommunView();
			}
		}

		virtual protected void _OnPreShow( ControllerView contrViewToHide)
		{}

		/// <summary>
		/// The default deep-link entry shows the view through the manager and ignores both
		/// arguments.
		/// </summary>
		virtual public void ShowFromDeeplink( NameValueCollection2 tabToOpen
											, UnityAction onUnDisplayViews = null)
		{
			UIManager.Instance.ShowView( this );
		}

		/// <summary>
		/// The default in-phase plays every In tween and the In animator clip, then calls
		/// onComplete once all of them have ended.
		/// </summary>
		virtual protected IEnumerator _OnAnimateIn(UnityAction onComplete)
		{	
			yield return StartCoroutine( _PlayAnimation(AnimController.In, onComplete ));
		}

		/// <summary>
		/// The default loading finishes at once and synchronously, so without an override the view
		/// goes idle as soon as its in-animation ends.
		/// </summary>
		virtual protected IEnumerator _OnLoading(UnityAction onComplete)
		{ 
			onComplete();
			yield break;
		}

		virtual protected IEnumerator _OnIdle()
		{
			yield break;
		}

		/// <summary>
		/// Out counterpart of _OnAnimateIn.
		/// </summary>
		virtual protected IEnumerator _OnAnimateOut(UnityAction onComplete)
		{	
			yield return StartCoroutine( _PlayAnimation(AnimController.Out, onComplete ));
		}

		/// <summary>
		/// Ids of modules this view lists to hide. When a listed module is shown with this view as
		/// contrViewToHide, the module skips its loading and in-animation. Null means none.
		/// </summary>
		virtual public ControllerViewID[] GetModulesToHide()
		{
			return null;
		}

		virtual protected void _OnPreHide( ControllerView contrViewToShow )
		{}

		virtual protected void _OnLostFocus( ControllerView popupDisplayed )
		{}
		
		virtual protected void _OnReFocus( ControllerView popupDisplayed )
		{}

		virtual protected void _OnShowHideNotif(ControllerViewID id, bool show)
		{}

		/// <summary>
		/// The default plays the Back animations and reports the back as handled when any started.
		/// A popup without Back animations also returns true, and the manager hides a popup only
		/// when _OnBack returns false, so by default back leaves popups up.
		/// </summary>
		virtual protected bool _OnBack( bool fromKey )
		{
			bool res = _PlayAnimation(AnimController.Back) > 0;

			if(!res && (_type == ViewType.Popup) )
			{
				// pop up without animation => we cannot be backed
				return true;
			}

			return res;
		}

		/// <summary>
		/// The manager does not read this return value.
		/// </summary>
		virtual protected bool _OnMasterChanged(ControllerChange controlChange)
		{
			return true;
		}

		virtual protected void _OnPlayerKicked(bool roomClosed){}

		virtual protected void _OnAnimationEnd(AnimController animControl, bool tweener)
		{}

		#region FTUE
		virtual public void OnFTUENextStep(Manager.FTUEID ftueId, int ftueStepIndex, bool editTool) { }

		virtual public void OnHideFTUE(Manager.FTUEID ftueId, bool editTool) { }

		#endregion

		// RESOURCES MANAGEMENT

		protected void _AddLockInput( bool add )
		{
			// The manager counts locks, so each true call must be matched by one false.
			// _lockedTheInputs reflects only the last call, so OnDisable gives back at most one
			// count.
			UIManager.Instance.AddLocksInputs( add, this );
			_lockedTheInputs = add;
		}

		// hierarchy tools

		protected T _FindChildElement<T>( string name ) where T : Component
		{
			// A missing child logs an error and returns null. A missing component is logged too,
			// and its null is still returned.
			GameObject go = gameObject.FindGameObject( name );

			if( go == null )
			{
				Debug.LogError( "UIManager: can't find child " + name + " in " + gameObject.name );
				return null;
			}

			T comp = go.GetComponent<T>();
			if( comp == null )
			{
				Debug.LogError( "UIManager: can't find component " + typeof(T).Name + " in gameObject " + name );
			}

			return comp;
		}

		/// <summary>
		/// Fills names for every enum value except the last, Custom, whose slot stays null and so
		/// never matches an Animator parameter. With In, Out, Back, None and Custom the array has 5
		/// slots, and slots 0 to 3 are set. This must run before any view initialises its
		/// animations, and the manager's Awake calls it.
		/// </summary>
		public static void FillAnimControllerNameArray()
		{
			// Fill the array of anim controllers
			System.Array a = System.Enum.GetValues( typeof(AnimController) );
			s_animControlName = new string[ a.Length ];
			
			for(int i = 0; i < a.Length - 1; ++i)
			{
				s_animControlName[i] = a.GetValue(i).ToString();
			}
		}

		/// <summary>
		/// Walks up from go, itself included, and returns the nearest ControllerView, or null when
		/// the root is passed.
		/// </summary>
		protected ControllerView _GetParentControllerView( GameObject go )
		{
			while( true )
			{
				ControllerView cv = go.GetComponent<ControllerView>();
				if( cv != null )
				{
					return cv;
				}

				Transform t = go.transform.parent;
				if( t == null )
				{
					return null;
				}

				go = t.gameObject;
			}
		}

		protected void _AddCustomBehavior( CustomBehavior customBehavior )
		{
			_customBehaviors |= customBehavior;
		}

		protected void _RemoveCustomBehavior( CustomBehavior customBehavior )
		{
			// Clears only the given bits. For example, flags 3 with SkipLoading (2) removed leave
			// 1, which is SkipInAnimation.
			_customBehaviors = (CustomBehavior)((int)_customBehaviors & ~(int)customBehavior);
		}

		/// <summary>
		/// True if any bit of the argument is set, so a combined argument such as SkipLoading |
		/// SkipInAnimation matches when either bit is present.
		/// </summary>
		protected bool _IsCustomBehavior( CustomBehavior customBehavior )
		{
			return ((((int)_customBehaviors) & ((int)customBehavior)) > 0);
		}
		
		#region COMMON POPUP BACK
		/// <summary>
		/// Shows the shared background matching this popup's type and places it just below the
		/// popup in the sibling order.
		/// </summary>
		protected void _ShowPopupCommonView()
		{
			PopupCustomBack popupBack = _GetCustomBackgroundType();

			if( popupBack == PopupCustomBack.None ) return;

			UIManager uim = UIManager.Instance;
			ControllerViewID viewId = (popupBack == PopupCustomBack.DarkTransparent) ? ControllerViewID.PopUpsCommonView :
																						ControllerViewID.BackgroundGenericView;
			ControllerView comView = uim.GetController( viewId );

			_ShowPopupCommonView( comView.transform );

			uim.ShowView( comView);
		}

		/// <summary>
		/// Reparents the background next to the popup and moves it to the end, then moves the popup
		/// to the end after it, so the background draws directly beneath the popup.
		/// </summary>
		protected void _ShowPopupCommonView( Transform customBack)
		{
			customBack.SetParent( transform.parent );
			Manager.SetChildAsLastChildren( customBack);

			Manager.SetChildAsLastChildren(transform);
		}
		
		/// <summary>
		/// When a popup hides, the shared background is handed to the popup just behind if that
		/// popup uses the same background type. Otherwise the background view is hidden.
		/// </summary>
		protected void _HidePopupCommunView()
		{
			UIManager uim = UIManager.Instance;
			PopupCustomBack popupBack = _GetCustomBackgroundType();

			ControllerViewID viewId = (popupBack == PopupCustomBack.DarkTransparent) ? ControllerViewID.PopUpsCommonView :
																						ControllerViewID.BackgroundGenericView;
			ControllerView comView = uim.GetController( viewId );

			if( _HidePopupCommunView( comView.transform, popupBack) == false )
			{
				uim.HideView( comView );
				return;
			}
		}
		
		/// <summary>
		/// GetPopupJustBehind reads the second stack entry, which is the next popup down because
		/// the hiding popup is still on top. Setting the background's sibling index to that popup's
		/// index places the background directly under it.
		/// </summary>
		protected bool _HidePopupCommunView(Transform customBack, PopupCustomBack customBackType)
		{
			// compare the back with the back of the closest popup
			ControllerView cv = UIManager.Instance.GetPopupJustBehind(this);
			
			if( cv && (cv._GetCustomBackgroundType() == customBackType) )
			{
				// echange parent and sbiling index
				customBack.SetParent( cv.transform.parent );
				int i = cv.transform.GetSiblingIndex();
				customBack.SetSiblingIndex( i );

				return true;
			}

			return false;
		}


		#endregion

		/// <summary>
		/// Overrides return true when the view plays its own sound. The manager reads the hide
		/// result to skip its default sound but does not read the show result.
		/// </summary>
		virtual protected bool _CustomShowSound()
		{
			return false;
		}

		virtual protected bool _CustomHideSound()
		{
			return false;
		}

		/// <summary>
		/// Whether input stays locked during the in-phase; the value is read once per show.
		/// </summary>
		virtual protected bool _IsAnimateInLockInput()
		{
			return true;
		}

		virtual protected bool _IsAnimateOutLockInput()
		{
			return true;
		}

		virtual protected PopupCustomBack	_GetCustomBackgroundType()
		{
			return PopupCustomBack.DarkTransparent;
		}
		
		/// <summary>
		/// Only screens free resources on hide: unreferenced entries in the cover group, the avatar
		/// group and the default group are destroyed.
		/// </summary>
		virtual protected void _ReleaseResources()
		{
			if( _type == ViewType.Screen )
			{
				ResourceManager rscMgr = ResourceManager.Instance;

				rscMgr.DestroyAllResourcesNoRef( ResourceManager.coversGroupId );
				rscMgr.DestroyAllResourcesNoRef( ResourceManager.avatarGroupId );
				rscMgr.DestroyAllResourcesNoRef();
			}
		}

		/// <summary>
		/// These registrations belong to this view and are dropped by EventManager.UnregisterEvent
		/// when the view finishes hiding.
		/// </summary>
		protected void _RegisterEvent( EventSignal signal, EventManager.EventFunc func )
		{
			EventManager.Instance.RegisterEvent( this, signal, func);
		}

		public void PlaySound( SoundIDEnum id )
		{
			AudioManagerScript.Instance.Play( id, 1f );
		}

		public void StopSound( SoundIDEnum id )
		{
			AudioManagerScript.Instance.Stop( id, LeanTweenType.linear );
		}
		
		#region ANIMATIONS

		// ANIMS INITIALIZATION

		private void _InitAnimations()
		{
			_InitTweens();
			_InitAnimators();

			_animsProcessed = true;
		}

		/// <summary>
		/// Collects tweens from Tweener components under this view, inactive ones included.
		/// Tweeners owned by a nested ControllerView are left out, so a child view's animations do
		/// not play with its parent's.
		/// </summary>
		private void _InitTweens()
		{
			Tweener[] tweeners = GetComponentsInChildren<Tweener>( true );
			if( tweeners.Length == 0 )
			{
				return;
			}

			for( int i = 0; i < tweeners.Length; ++i )
			{
				Tweener tweener = tweeners[i];
				
				// don't take into account child control view tweeners
				ControllerView contrView = _GetParentControllerView( tweener.gameObject );
				if( contrView != this )
				{
					continue;
				}

				tweener.Init();

				// check tweens has been assigned
				if( tweener.tweens != null )
				{
					for( int j = 0; j < tweener.tweens.Length; ++j )
					{
						Tweener.Tween tween = tweener.tweens[j];
						// Each tween is stamped with its owning Tweener before being grouped.
						tween.parentTweenner = tweener;

						_AddTweenerToList( tween );
					}
				}
			}
		}

		/// <summary>
		/// Groups a tween under its animController, creating the dictionary and the per-controller
		/// list on first use.
		/// </summary>
		private void _AddTweenerToList( Tweener.Tween tween )
		{
			if( _tweeners == null )
			{
				_tweeners = new Dictionary<AnimController, List<Tweener.Tween>>( new AnimControllerComparer() );
			}

			List<Tweener.Tween> tweensTiedToCtrl;
			if( !_tweeners.TryGetValue( tween.animController, out tweensTiedToCtrl ) )
			{
				tweensTiedToCtrl = new List<Tweener.Tween>();
				_tweeners.Add( tween.animController, tweensTiedToCtrl );
			}

			tweensTiedToCtrl.Add( tween );
		}

		/// <summary>
		/// Records which AnimController names exist as Animator parameters; only those controllers
		/// are driven through the Animator. The index i is cast back to the enum, which works
		/// because each name is stored at its enum value.
		/// </summary>
		private void _InitAnimators()
		{
			Animator animator = GetComponent<Animator>();
			if( animator == null )
			{
				return;
			}

			AnimatorControllerParameter[] acParams = animator.parameters;
			for( int i = 0; i < s_animControlName.Length; ++i )
			{
				string animControlName = s_animControlName[i];

				// Find animation controller in param list
				AnimatorControllerParameter foundAnimParam = System.Array.Find(acParams, p => (p.name == animControlName) );

				// Inform the animator that the controller is used
				if( foundAnimParam != null )
				{
					if( _animContrUsed == null )
					{
						// The clip callback table is created together with the list, so it exists
						// whenever an animator controller is in use.
						_clipEndInfos = new Dictionary<string, ClipEndInfos>();
						_animContrUsed = new List<ControllerView.AnimController>();
					}

					_animContrUsed.Add( (AnimController)i );
				}
			}

			// Idle anim state to detect if we stop a clip
			AnimatorControllerParameter foundIdleParam = System.Array.Find(acParams, p => (p.name == _idleParam) );
			_idleAnimStateExist = (foundIdleParam != null);
		}

		// PLAY ANIMS
		protected IEnumerator _PlayAnimation( AnimController animControl, UnityAction onComplete )
		{
			int animCount = 0;
			UnityAction decrAnimsCount = delegate(){
				--animCount;
			};

			animCount += _PlayTweens( animControl, decrAnimsCount );
			animCount += _PlayAnimOnAnimator( animControl, decrAnimsCount );

			yield return new WaitWhile( delegate() { return animCount != 0; });

			if( onComplete != null )
			{
				onComplete();
			}
		}

		/// <summary>
		/// Fire-and-forget variant: starts the animations and returns how many started, counting
		/// the tweens plus 0 or 1 for the animator.
		/// </summary>
		protected int _PlayAnimation( AnimController animControl )
		{
			int nbPlayingAnims = 0;

			nbPlayingAnims += _PlayTweens( animControl );
			nbPlayingAnims += _PlayAnimOnAnimator( animControl );

			return nbPlayingAnims;
		}

		/// <summary>
		/// Starts every tween grouped under animControl. Each completion runs onComplete and then
		/// the _OnAnimationEnd hook with tweener true. Returns the number started, or 0 when none
		/// are grouped.
		/// </summary>
		private int _PlayTweens( AnimController animControl, UnityAction onComplete = null )
		{
			List<Tweener.Tween> tweenToPlay;
			if( _tweeners == null || !_tweeners.TryGetValue( animControl, out tweenToPlay ) )
			{
				return 0;
			}

			for( int i = 0; i < tweenToPlay.Count; ++i )
			{
				tweenToPlay[i].StartTween(delegate(){
					if( onComplete != null )
					{
						onComplete();
					}
					_OnAnimationEnd( animControl, true );
				});
			}

			return tweenToPlay.Count;
		}

		/// <summary>
		/// Puts each tween of animControl on its first frame without playing it.
		/// </summary>
		protected void _PlayTweenerFirstFrame( AnimController animControl )
		{
			List<Tweener.Tween> tweenToPlay;
			if( _tweeners == null || !_tweeners.TryGetValue( animControl, out tweenToPlay ) )
			{
				return ;
			}

			for( int i = 0; i < tweenToPlay.Count; ++i )
			{
				tweenToPlay[i].PlayFirstFrame();
			}
		}

		/// <summary>
		/// Returns 1 when an animator clip was started and 0 otherwise. The clip must be named
		/// after the Animator's GameObject plus the controller name, compared ignoring case. For
		/// example, an Animator on an object named Popup playing In needs a clip named PopupIn.
		/// </summary>
		private int _PlayAnimOnAnimator( AnimController animControl, UnityAction onComplete = null )
		{
			// Animator not in the state graph or animator has no anim for this state
			if( _animContrUsed == null || _animContrUsed.FindIndex( delegate( ControllerView.AnimController ac){
				return ac == animControl;
				}) == -1)
			{
				return 0;
			}

			// Animator declared in the state graph
			Animator animator = GetComponent<Animator>();
			string animControlStr = s_animControlName[(int)animControl];

			// No animation on animator, or already playing
			if( !_AddEndEventOnAnimClips( animator, animControlStr, animControl, delegate () {
				animator.SetBool(animControlStr, false); // Trigger was not called
				if( onComplete != null )
				{
					onComplete();
				}
			} ))
			{
				return 0;
			}

			// Play animation
			animator.SetBool(animControlStr, true );

			// Reset idle anim to detect if we stop anims
			if( _idleAnimStateExist )
			{
				animator.SetBool( _idleParam, false );
			}

			return 1;
		}

		/// <summary>
		/// Forces the animator out of the given controller's clip. All used controller bools are
		/// cleared, the clip's pending end callback is fired by hand so any waiting _PlayAnimation
		/// completes, and Idle is set when the graph has it. Refused while loading is still
		/// running.
		/// </summary>
		private void _StopAnimOnAnimator( AnimController animCtrlToStop )
		{
			// Animator not in the state graph or animator has no anim for this state
			if( _animContrUsed == null || _animContrUsed.FindIndex( delegate( ControllerView.AnimController ac){
				return ac == animCtrlToStop;
				}) == -1)
			{
				return;
			}

			if( !_loadingDone )
			{
				Debug.Log("ControllerView: can't stop anims on " + name + " because of loading coroutine");
				return;
			}

			// Animator declared in the state graph
			Animator animator = GetComponent<Animator>();

			// Find Anim Clip
			string animControlStr = s_animControlName[(int)animCtrlToStop];
			AnimationClip animClip = _GetAnimationClip( animator, animator.name + animControlStr );
			if( animClip != null )
			{
				// Stop all AnimBool by putting all to false
				// here it is to no hierarchical
				for( int contrIdx = 0; contrIdx < _animContrUsed.Count; ++contrIdx )
				{
					animator.SetBool( s_animControlName[(int) _animContrUsed[contrIdx]], false );
				}

				// Trigger the custom callback
				_OnAnimationClipEnd( animClip.name );

				// Go to Idle
				if( _idleAnimStateExist )
				{
					animator.SetBool( _idleParam, true );
				}
				else
				{
					Debug.Log("ControllerView: can't stop anims properly on " + name + " because no idle state");				
				}
			}
		}

		/// <summary>
		/// Called before a show (showing true) or a hide. Returns false when the transition must
		/// wait because the running phase is marked non-interruptible. Otherwise, if the opposite
		/// animation is running, all LeanTween tweens on this GameObject are cancelled and its
		/// animator clip is stopped.
		/// </summary>
		protected bool _ManageTweensAndAnimaInterrup( bool showing )
		{
			if( showing)
			{
				if( _IsCustomBehavior( CustomBehavior.AnimOutCantBeInterrup ))
				{
					return false;
				}
			}
			else
			{
				if( _IsCustomBehavior( CustomBehavior.AnimInCantBeInterrup ))
				{
					return false;
				}
			}

			if( (showing && _state == ControllerState.AnimOut)
					|| (!showing && _state == ControllerState.AnimIn) )
			{
				// AnimOut is interrupted by AnimIn
				LeanTween.cancel( gameObject, true );
				// ensure that all anim state is restored
				_StopAnimOnAnimator( showing ? AnimController.Out : AnimController.In );
			}

			return true;
		}

		/// <summary>
		/// Adds an end event to a named clip that sends callbackName with the clip name. No
		/// callback is recorded, so the receiver must handle the message itself; a missing clip is
		/// ignored.
		/// </summary>
		public static void AddEventAtClipEnd( Animator animator, string clipName, string callbackName )
		{
			AnimationClip animClip = _GetAnimationClip( animator, clipName);
			if( animClip == null )
			{
				return;
			}

			_AddEndEventOnAnimClips( animator, animClip, AnimController.Custom, callbackName );
		}

		/// <summary>
		/// Returns false when the Animator has no clip for this controller. Otherwise it registers
		/// the end event and the callback record and returns true.
		/// </summary>
		private bool _AddEndEventOnAnimClips( Animator animator, string animControlStr, AnimController animControl, UnityAction onComplete )
		{
			// Find Anim Clip
			string clipName = animator.name + animControlStr;
			AnimationClip animClip = _GetAnimationClip( animator, clipName);
			if( animClip == null )
			{
				return false;
			}

			// register callback for animation end
			_AddEndEventOnAnimClips( animator, animClip, animControl, "_OnAnimationClipEnd", onComplete, _clipEndInfos );
			return true;
		}

		/// <summary>
		/// The event is added only if the clip has none for callbackName yet, so replays reuse it.
		/// It fires 0.001 s before the clip's length and passes the clip name, which
		/// _OnAnimationClipEnd uses as its key. RequireReceiver makes Unity report an error when
		/// nothing handles the message. A clip already waiting for its end must not be registered
		/// again, since Dictionary.Add throws on a duplicate key.
		/// </summary>
		private static void _AddEndEventOnAnimClips( Animator animator, AnimationClip clip, AnimController animControl, string callbackName, UnityAction onComplete = null, Dictionary<string, ClipEndInfos> clipEndInfos = null ) 
		{
			bool eventExist = false;
			//check animation event already there or not
			for( int i = 0; i < clip.events.Length; ++i )
			{
				if( clip.events[i].functionName == callbackName )
				{
					eventExist = true;
					break;
				}
			}
			if( !(eventExist) )
			{
				AnimationEvent animBeginEvent = new AnimationEvent();
				animBeginEvent.functionName = callbackName;						// function in script called when anim end
				animBeginEvent.stringParameter = clip.name;					// arg sent to the function
				animBeginEvent.time = clip.length - 0.001f;					// end of anim
				animBeginEvent.messageOptions = SendMessageOptions.RequireReceiver;
				
				clip.AddEvent(animBeginEvent);				// Add event in the animation clip
				animator.Rebind();
			}
			
			if( clipEndInfos != null )
			{
				clipEndInfos.Add( clip.name, new ClipEndInfos(animControl, onComplete, animator) );
			}
		}

		/// <summary>
		/// For each clip with a pending callback, rewrites the clip's event array without its last
		/// event, then empties the table.
		/// </summary>
		private void _RemoveEndEventOnAllAnimClips()
		{
			if( _clipEndInfos == null )
			{
				return ;
			}

			List<AnimationEvent> animEvents = new List<AnimationEvent>();
			Dictionary<string, ClipEndInfos>.Enumerator it = _clipEndInfos.GetEnumerator();
			while( it.MoveNext() )
			{
				AnimationClip clip = _GetAnimationClip( it.Current.Value.animator, it.Current.Key);
				
				animEvents.AddRange( clip.events );
				animEvents.RemoveAt( animEvents.Count - 1); // remove last
				clip.events = animEvents.ToArray();	// replace events
				animEvents.Clear();
			}

			_clipEndInfos.Clear();
		}
		
		/// <summary>
		/// Case-insensitive lookup by name among the Animator controller's clips; returns null when
		/// none matches.
		/// </summary>
		private static AnimationClip _GetAnimationClip( Animator animator, string clipName)
		{
			string clipNameLow = clipName.ToLower(); // make case insensitive comparaison

			return System.Array.Find( animator.runtimeAnimatorController.animationClips, c => (c.name.ToLower() == clipNameLow) );
		}

		/// <summary>
		/// Receives the animation event by name through Unity messaging. Unknown clip names are
		/// ignored. A known entry is removed before its callback runs, so the callback can start
		/// the same clip again without a duplicate key.
		/// </summary>
		private void _OnAnimationClipEnd( string clipName ) // called by events in the callbackAnimation
		{
			ClipEndInfos cei;
			if( !_clipEndInfos.TryGetValue( clipName, out cei ) )
			{
				return;
			}
			_clipEndInfos.Remove( clipName );

			if( cei.onClipComplete != null )
			{
				cei.onClipComplete();
			}
			_OnAnimationEnd( cei.animControl, false );
		}

		/// <summary>
		/// Pending callback for one playing clip: the controller it belongs to, what to run at its
		/// end, and the Animator used to find the clip again on cleanup.
		/// </summary>
		protected class ClipEndInfos
		{
			public AnimController animControl;
			public UnityAction onClipComplete;
			public Animator animator;

			public ClipEndInfos( AnimController animControl, UnityAction onClipComplete, Animator animator )
			{
				this.animControl = animControl;
				this.onClipComplete = onClipComplete;
				this.animator = animator;
			}
		}

		#endregion	

		//***************************************
		#region CONTROLLER VIEW MANAGER
		public class Manager : MonoBehaviour
		{
			/// <summary>
			/// Compares ControllerViewID keys by value and hashes them by their int, for the
			/// registry and FTUE dictionaries.
			/// </summary>
			public struct ControllerViewIDComparer : IEqualityComparer<ControllerViewID>
			{
				public bool Equals(ControllerViewID cw1, ControllerViewID cw2)
				{
					return (cw1 == cw2);
				}
				
				public int GetHashCode(ControllerViewID cw)
				{
                    return ((int) cw);
				}
			}	

			//***********************
			#region PROPERTIES
			public enum LoadingPrefabUser
			{
				SongItem = 0,
				AvatarItem
			}

			public enum SpacerType
			{
				None = 0,
				Top,
				Left,
				Bottom,
				Right
			}

			/// <summary>
			/// Safe-area insets smaller than this many pixels are treated as none.
			/// </summary>
			private const float				SAFE_AREA_HEIGHT_THRESHOLD = 28f;

			private UnityEngine.Rect		_safeArea;

			private float					_topSpacerH;
			private float					_bottomSpacerH;

			private GameObject				_canvasRoot;
			private GameObject				_eventSystem;
			/// <summary>
			/// Number of outstanding input locks; the EventSystem object is on only while this is 0
			/// or less.
			/// </summary>
			private int						_inputsLocksCount;

			public List<RaceTrackColor> 	ColorObjectList = new List<RaceTrackColor>(4);
			
			/// <summary>
			/// Every registered view keyed by Id, filled in Awake from the Canvas hierarchy with
			/// inactive views included.
			/// </summary>
			private	Dictionary<ControllerViewID, ControllerView>	_controlViews	= new Dictionary<ControllerViewID, ControllerView>(new ControllerViewIDComparer());
			/// <summary>
			/// Visible screens and popups, enumerated from the top down. Showing a screen first
			/// pops every popup above the current screen.
			/// </summary>
			private	Stack<ControllerView>							_screensAndPopups = new	Stack<ControllerView>();
			/// <summary>
			/// Modules currently shown, in show order.
			/// </summary>
			private	List<ControllerView>							_modules = new	List<ControllerView>();

			public GameObject	CanvasRoot		{ get{ return _canvasRoot; } }
			public ControllerViewID CurrentPage
			{
				get
				{
					if( _screensAndPopups.Count > 0 )
					{
						return _screensAndPopups.Peek().Id;
					}
					return ControllerViewID.None;
				}
			}

			/// <summary>
			/// Enumerating a Stack goes from top to bottom, so this returns the screen nearest the
			/// top.
			/// </summary>
			public ControllerView CurrentScreen
			{
				get
				{
					IEnumerator<ControllerView> iterator = _screensAndPopups.GetEnumerator();
					while( iterator.MoveNext() )
					{
						ControllerView cv = iterator.Current;
						if( cv.Type == ViewType.Screen )
						{
							return cv;
						}
					}
					return null;
				}
			}

			public ControllerView CurrentPopup
			{
				get
				{
					IEnumerator<ControllerView> iterator = _screensAndPopups.GetEnumerator();
					iterator.MoveNext();
					ControllerView popupOrScreenTop = iterator.Current;
					if( popupOrScreenTop.Type == ViewType.Popup )
					{
						return popupOrScreenTop;
					}
					return null;
				}
			}

			[SerializeField]
			private	string			_songCoverBaseName;
			public string			SongCoverBaseName
			{
				get{ return _songCoverBaseName; }
				set{ _songCoverBaseName = value; }
			}

			private ParticulesCurve	_coinsParticules1;
			private ParticulesCurve	_coinsParticules2;

			public ParticulesCurve	CoinsParticules1		{ get{ return _coinsParticules1; } }
			public ParticulesCurve	CoinsParticules2		{ get{ return _coinsParticules2; } }

			public float	TopSpacerH					{ get{ return _topSpacerH; } }
			public float	BottomSpacerH				{ get{ return _bottomSpacerH; } }

			public float	GetTotalVerticalSpacer()
			{
				return (_topSpacerH + _bottomSpacerH);
			}

			public bool 	IsInputsActive				{ get { return _inputsLocksCount == 0; } }
			public int 		InputsLocksCount			{ get { return _inputsLocksCount; } }

			/// <summary>
			/// Id name of the last tracked page, sent as the previous page along with the next one.
			/// </summary>
			private string	_dnaPrevPage;

			#region FTUE Specific

			[SerializeField]
			private List<FTUEViewInfos>	_ftueViewsInfos = new List<FTUEViewInfos>();
			public	List<FTUEViewInfos> FTUEViewsInfos { get { return _ftueViewsInfos; } }

			/// <summary>
			/// FTUE infos grouped by the view they attach to, each list sorted by ascending
			/// priority.
			/// </summary>
			private	Dictionary<ControllerViewID, List<FTUEViewInfos>>	_ftueViewsCondition		= new Dictionary<ControllerViewID, List<FTUEViewInfos>>( new ControllerViewIDComparer());
			/// <summary>
			/// The FTUE currently on screen, or null.
			/// </summary>
			private FTUEViewInfos									_currFTUEViewInfo;
			private DatasManager.FTUESaveJSON						_ftuDatas;
			private List<FTUEStripData>								_ftueStripData = new List<FTUEStripData>();
			/// <summary>
			/// Set by every custom-state change. LateUpdate then sends the whole save once, so
			/// several changes in one frame produce a single write.
			/// </summary>
			private bool											_ftuSaveDatas = false;
			private bool											_ftueCoverflowLimitedStarted = false;
			private bool											_ftuePairingStarted = false;
			private bool											_DEBUG_noFtue;
			private Crc32											_crc32 = new Crc32();
			public bool  FtueCoverflowLimitedStarted
			{
				get{ return _ftueCoverflowLimitedStarted; }
				set{ _ftueCoverflowLimitedStarted = value; }
			}

			public bool FtuePairingStarted
			{
				get { return _ftuePairingStarted; }
				set{ _ftuePairingStarted = value; }
			}

			#endregion	

			/// <summary>
			/// One loading indicator instance per user, cloned lazily.
			/// </summary>
			private	Dictionary<LoadingPrefabUser, Transform> _loadingPrefabs = new Dictionary<LoadingPrefabUser, Transform>();

			/// <summary>
			/// Delay, in seconds, between a button click and its action in
			/// AddDelayedButtonClickAction.
			/// </summary>
			public const		float	buttonClickActionDelay = 0.16f;
			private Texture		_texSongCoverBase;

			/// <summary>
			/// Set once the rate-us rules have run, so they run at most once per manager lifetime.
			/// </summary>
			private bool		_ratePopupRulesProcessed;
			#endregion

			//***********************
			#region SINGLETON
			protected static Manager s_instance;
			#endregion

			//***********************
			#region MONOBEHAVIOURS
			
			void Awake()
			{
				// Only the first Manager becomes the instance and initialises; any later one skips
				// all setup.
				if( s_instance != null )
				{
					return ;
				}
				s_instance = this;

				// The UI root and the EventSystem are found by GameObject name, so the scene must
				// use these names.
				_canvasRoot = GameObject.Find("Canvas");
				_eventSystem = GameObject.Find("EventSystem");

				// The names must be filled before any view builds its animations on its first
				// show.
				ControllerView.FillAnimControllerNameArray();

				_ParseAndRegisterControlViews();
				_RegisterFTUEControlViews();

				// The particle curves are looked up under the manager's parent object.
				Transform managersRoot = transform.parent;
				_coinsParticules1 = managersRoot.gameObject.FindGameObject("CoinsParticulesCurve1").GetComponent<ParticulesCurve>();
				_coinsParticules2 = managersRoot.gameObject.FindGameObject("CoinsParticulesCurve2").GetComponent<ParticulesCurve>();
			}

			// Use this for initialization
			void Start () 
			{
				Input.multiTouchEnabled = false;

				_AdjustSafeAreaSpacers();

				EventManager.Instance.RegisterEvent(this, EventSignal.MasterChanged, _OnMasterChanged);
				EventManager.Instance.RegisterEvent(this, EventSignal.PlayerKicked, _OnPlayerKicked);
				EventManager.Instance.RegisterEvent( this, EventSignal.PlayerVIPUpdated, _OnPlayerVIPUpdated);

				// Show the active views
				Dictionary<ControllerViewID, ControllerView>.Enumerator iterator = _controlViews.GetEnumerator();
				// Views that start active in the scene are shown through the normal path, so they
				// get onto the stack and go through their show phases.
				while( iterator.MoveNext() )
				{
					ControllerView cView = iterator.Current.Value;
					if( cView.gameObject.activeInHierarchy == false )
					{
						continue;
					}
					ShowView(cView);
				}
			}

            // Update is called once per frame
            void Update()
            {
                // Unity reports the Android back button as Escape, so both reach ManageBack with
                // fromKey true.
                if ( Input.GetKeyDown(KeyCode.Escape))
                {
                    ManageBack(true);
                }

			}

            void LateUpdate()
			{
				// Pending FTUE changes are written at most once per frame, after every Update has
				// run.
				if( _ftuSaveDatas )
				{
					WriteFTUESavedData();
				}
			}

			void OnDestroy()
			{
				if( s_instance == this)
				{
					s_instance = null;
				}
			}

			void _ParseAndRegisterControlViews()
			{
				// register ControlViews
				ControllerView[] cvArray = _canvasRoot.GetComponentsInChildren<ControllerView>( true );
				// Passing true includes inactive views, so every view is registered and not only
				// visible ones. Dictionary.Add throws if two views share an Id.
				for( int i = cvArray.Length, j = 0; j < i; ++j )
				{
					ControllerView controlView = cvArray[j];
					// _Initialize runs before registration because _RegisterController keys the
					// view by its Id.
					controlView._Initialize();
					_RegisterController( controlView );
				}
			}

			/// <summary>
			/// Checks that every id a view lists in GetModulesToShow or GetModulesToHide refers to
			/// a view of type Module, and logs an error otherwise.
			/// </summary>
			void _DEBUG_CheckControllers() 
			{
				Dictionary<ControllerViewID, ControllerView>.Enumerator iterator = _controlViews.GetEnumerator();
				while( iterator.MoveNext() )
				{
					ControllerView cv = iterator.Current.Value;

					ControllerViewID[] modulesToShow = cv.GetModulesToShow();
					if( modulesToShow != null )
					{
						_DEBUG_CheckControllersAreModule( cv, modulesToShow );
					}

					ControllerViewID[] modulesToHide = cv.GetModulesToHide();
					if( modulesToHide != null )
					{
						_DEBUG_CheckControllersAreModule( cv, modulesToHide );
					}
				}
			}

			void _DEBUG_CheckControllersAreModule( ControllerView controlView, ControllerViewID[] modules )
			{
				int count = modules.Length;
				for( int i = 0; i < count; ++i )
				{
					ControllerView module = GetController( modules[i] );
					if( module.Type != ControllerView.ViewType.Module )
					{
						Debug.LogError("UIManager: the contr view " + controlView.Id + " refere the contr view " + module.Id + " as a module but it is not");
					}
				}
			}
			#endregion
			
			//***********************
			#region CONTROL VIEW MANAGEMENT
			void _RegisterController(ControllerView controlView)
			{
				_controlViews.Add(controlView.Id, controlView);
				Debug.Log("UIManager: controller " + controlView.name + " registered with id " + controlView.Id);
			}
			
			public void UnregisterController(ControllerView controlView)
			{
				_controlViews.Remove(controlView.Id);
			}
			
			// Check and get return the ViewController with specified id
			// log an error and return null if doesn't exist
			public ControllerView GetController( ControllerViewID id)
			{
				ControllerView controllerView;
				
				if (_controlViews.TryGetValue(id, out controllerView))
				{
					return controllerView;
				}

				Debug.LogError("UIManager: can't find controller with id: "+ id );
				return null;
			}

			/// <summary>
			/// Typed lookup: a view of another type logs an error and returns null.
			/// </summary>
			public T GetController<T>( ControllerViewID id) where T : ControllerView
			{
				ControllerView controllerView;
				
				if (_controlViews.TryGetValue(id, out controllerView))
				{
					T controllerViewT = controllerView as T;
					if( controllerViewT == null)
					{
						Debug.LogError("UIManager: can't cast controller view with id "+ id +" in " + typeof(T).GetType().Name);
					}

					return controllerViewT;
				}
				
				Debug.LogError("UIManager: can't find controller with id: " + id );
				return null;
			}

			public bool	IsControllerExist( ControllerViewID id )
			{
				return _controlViews.ContainsKey( id );
			}

			public void ShowView(ControllerViewID id, ControllerView contrViewToHide = null)
			{
				ShowView( GetController( id), contrViewToHide );
			}

			/// <summary>
			/// Views already showing are ignored. Screens replace the current screen, popups stack
			/// above it, and modules join the module list; each path ends in the view's own
			/// _ShowView, and the view is then passed to tracking.
			/// </summary>
			public void ShowView(ControllerView controlView, ControllerView contrViewToHide = null )
			{
				if( controlView.IsShowed == true )
				{
					return ;
				}

				if( controlView.Type == ViewType.Screen )
				{
					// close all popup on visible stack 
					while( _screensAndPopups.Count > 0)
					{
						// Popups above the screen are hidden and popped without waiting for their
						// out-animations.
						ControllerView popupOrScreenTop = _screensAndPopups.Peek();
						if( popupOrScreenTop.Type == ViewType.Popup )
						{
							popupOrScreenTop._HideView();
							_screensAndPopups.Pop();
						}
						else
						{
							break;
						}
					}

					// With exactly one screen left, it is swapped for the new one. The new screen
					// is pushed first, so CurrentPage reports it during the old screen's
					// out-animation, and it is shown only once the old one has finished hiding.
					// With zero or several entries, the new screen is pushed and shown at once.
					if( _screensAndPopups.Count == 1 )
					{
						// call _HideView internally and show after hidden ( exit button animation )
					
						ControllerView screenToHide = _screensAndPopups.Pop();
					
						_screensAndPopups.Push( controlView );
					
						screenToHide._HideView( controlView, delegate(){
							controlView._ShowView( screenToHide );
						});
					}
					else
					{
						_screensAndPopups.Push( controlView );
						controlView._ShowView();
					}
				}
				else if( controlView.Type == ViewType.Popup )
				{
					// The current top loses focus before the new popup is pushed above it.
					_ManageLostFocus( controlView );

					_screensAndPopups.Push( controlView );
					SetChildAsLastChildren( controlView.transform ); // for common views

					controlView._CustomShowSound();
					
					controlView._ShowView();
				}
				else // module
				{
					if( contrViewToHide != null )
					{
						_ManageCustomSkipPhase( controlView, contrViewToHide, CustomBehavior.SkipLoading | CustomBehavior.SkipInAnimation, true );
					}

					_modules.Add( controlView );

					controlView._ShowView();
				}

				_HandleDNATracking( controlView );
			}

			public void HideView(ControllerViewID id, ControllerView contrViewToShow = null, UnityAction onComplete = null)
			{
				HideView( GetController( id), contrViewToShow, onComplete );
			}

			/// <summary>
			/// Clears any deferred-hide mark first, then hides only views that are showing and not
			/// already animating out. Popups are hidden from the top of the stack; screens match
			/// neither branch and are not hidden here.
			/// </summary>
			public void HideView(ControllerView controlView, ControllerView contrViewToShow = null, UnityAction onComplete = null)
			{
				controlView._shouldBeHided = false;

				if( controlView.CanBeHidden == false )
				{
					return;
				}

				if( controlView.IsShowed == false )
				{
					if( controlView.gameObject.activeSelf )
					{
						controlView.gameObject.SetActive(false);
					}
					return ;
				}

				if( controlView.Type == ViewType.Popup )
				{
					// Make a view disapear
					if( _screensAndPopups.Peek() == controlView )
					{
						// A deferred hide (false) leaves the popup on the stack. It is popped
						// later, when the view reaches Idle and HideView runs again.
						if( controlView._HideView(null, onComplete) )
						{
                            _screensAndPopups.Pop();
							// The popup is popped as soon as its out-animation starts, so the view
							// below regains focus without waiting for it to end.
							_ManageReFocus( controlView );

							if( controlView._CustomHideSound() == false )
							{
								AudioManagerScript.Instance.Play(SoundIDEnum.SnapBack, 1f);
							}
						}
						else
						{
							return;
						}
					}
					else if(_PeekPopupsAreMarkedToBeHided(controlView)) // popup just behind popup already disapaering
					{
						// Every popup above this one is leaving, so it waits until it reaches the
						// top and is hidden from there.
						StartCoroutine(controlView._HideWhenBecomePeekPopup());
                        return;
					}
				}
				else if( controlView.Type == ViewType.Module )
				{
					// Only modules in the list are hidden; any other module is left alone.
					if( _modules.Remove(controlView) )
					{
						if( contrViewToShow != null )
						{
							_ManageCustomSkipPhase( controlView, contrViewToShow, CustomBehavior.SkipOutAnimation, false );
						}

						controlView._HideView( null, onComplete );
					}
				}
			}

			/// <summary>
			/// Adds customBeh to the module when the other view lists the module's Id. For a show
			/// (skipIn true) it checks GetModulesToHide, and for a hide it checks GetModulesToShow.
			/// </summary>
			void _ManageCustomSkipPhase( ControllerView controlView, ControllerView contrViewToShow, CustomBehavior customBeh, bool skipIn)
			{
				ControllerViewID[] modulesToSkip = skipIn ? contrViewToShow.GetModulesToHide() : contrViewToShow.GetModulesToShow();
				if( modulesToSkip != null )
				{
					// Check to skip loading phase and skip in anim phase => the view is considere as being in idle
					if( Array.IndexOf( modulesToSkip, controlView.Id ) != -1 )
					{
						controlView._AddCustomBehavior( customBeh );
					}
				}
			}

			/// <summary>
			/// Walks the stack from the top and returns true if controlView is reached while every
			/// view above it is marked _shouldBeHided; the first unmarked view gives false. For
			/// example, A (marked) above B gives true for B, while A (unmarked) above B gives
			/// false.
			/// </summary>
			bool _PeekPopupsAreMarkedToBeHided(ControllerView controlView)
			{
				Stack<ControllerView>.Enumerator it = _screensAndPopups.GetEnumerator();
				while( it.MoveNext() )
				{
					if( it.Current == controlView )
					{
						return true;
					}
					
					if( it.Current._shouldBeHided == false )
					{
						return false;
					}
				}
				
				return false;
			}

			#endregion

			#region FOCUS

			/// <summary>
			/// Returns the second stack entry from the top when it is a popup, otherwise null. The
			/// caller uses it while the hiding popup is still on top.
			/// </summary>
			public ControllerView GetPopupJustBehind( ControllerView controlView )
			{
				Stack<ControllerView>.Enumerator iterator = _screensAndPopups.GetEnumerator();
				if( iterator.MoveNext() && iterator.MoveNext() )
				{
					ControllerView popupJustBehind = iterator.Current;
					if( popupJustBehind._type == ViewType.Popup)
					{
						return popupJustBehind;
					}
				}
				return null;
			}

			/// <summary>
			/// Tells the current top view and every module that a popup is about to cover them, and
			/// rechecks FTUE for the top view.
			/// </summary>
			void _ManageLostFocus( ControllerView popupShown )
			{
				ControllerView contV = _screensAndPopups.Peek();
				contV._OnLostFocus( popupShown );

				CheckFTUEScreen( contV._id );

				for( int i = 0; i < _modules.Count; ++i )
				{
					_modules[i]._OnLostFocus( popupShown );
				}
			}

			/// <summary>
			/// Counterpart after a popup is popped: the new top and every module regain focus, and
			/// FTUE is rechecked for the top view.
			/// </summary>
			void _ManageReFocus( ControllerView popupHide )
			{
				ControllerView contV = _screensAndPopups.Peek();
				contV._OnReFocus( popupHide );
				
				CheckFTUEScreen( contV._id );

				for( int i = 0; i < _modules.Count; ++i )
				{
					_modules[i]._OnReFocus( popupHide );
				}
			}

			#endregion

			#region NOTIF

			/// <summary>
			/// Broadcasts a view's show (true) or hide (false) to every module and then to every
			/// stacked view.
			/// </summary>
			public void ManageShowHideNotifs(ControllerViewID id, bool show)
			{
				List<ControllerView> newControllerList = new List<ControllerView>( _modules ); // we need to dup the list because it can be changed during loop
				for( int i = 0; i < newControllerList.Count; ++i )
				{
					newControllerList[i]._OnShowHideNotif( id, show);
				}

				Stack<ControllerView>.Enumerator it = _screensAndPopups.GetEnumerator();
				while( it.MoveNext() )
				{
					it.Current._OnShowHideNotif( id, show );
				}
			}

			#endregion

			#region BACK

			/// <summary>
			/// Ignored while input is locked. With a visible header back button, every module is
			/// offered the back first, and any true ends it with the back sound. Otherwise the top
			/// popup handles the back or is hidden, the top screen is offered it when the header
			/// shows back, and on HomeView without a header back the app is sent to the background.
			/// </summary>
			public void ManageBack(bool fromKey = false)
			{
				if( !IsInputsActive )
				{
					return;
				}

				HeaderView hv = GetController<HeaderView>( ControllerViewID.HeaderView);
				bool handleBackInHeader = (hv.IsShowed && hv.IsBackShowed);

				if( handleBackInHeader ) // if header
				{
					bool bHandle = false;

					// BACK Modules HERE
					List<ControllerView> newControllerList = new List<ControllerView>( _modules ); // we need to dup the list because it can be changed during loop
					// Every module is asked, even after one has answered true.
					for( int i = 0; i < newControllerList.Count; ++i )
					{
						ControllerView module = newControllerList[i];
						if(module._OnBack( fromKey ))
						{
							Debug.Log("UIManager: module "+ module.name +" respond true to BACK" );
							bHandle = true;
						}
					}

					if( bHandle )
					{
						AudioManagerScript.Instance.Play(SoundIDEnum.SnapBack, 1f);
						return;
					}
				}

				// Handle back in last popup stacked or screen
				ControllerView cv = _screensAndPopups.Peek();
				if( cv.Type == ViewType.Popup)
				{
					// last popup will respond to the back or not
					if( cv._OnBack( fromKey ) == false)
					{
						HideView( cv);	// we hide it if he is not
					}
					else
					{
						Debug.Log("UIManager: popup "+ cv.name +" respond true to BACK" );
						// nothing to do because the result was given by the controller popup
                    }
					AudioManagerScript.Instance.Play(SoundIDEnum.SnapBack, 1f);
				}
				else if( handleBackInHeader ) // if header
				{	
					if( cv._OnBack( fromKey) )
					{
						Debug.Log("UIManager: screen "+ cv.name +" respond true to BACK" );
					}
					AudioManagerScript.Instance.Play(SoundIDEnum.SnapBack, 1f);
				}
				else if(cv._id == ControllerViewID.HomeView)
				{
					_MinimizeApp();
				}

			}
			#endregion



			#region INPUT LOCK

			/// <summary>
			/// Each true adds one lock and each false removes one. The EventSystem object is
			/// switched off while the count is above 0 and back on at 0 or below.
			/// </summary>
			public void AddLocksInputs(bool add, ControllerView who = null ) 
			{
				_inputsLocksCount += add ? 1 : -1;
				
				if( _inputsLocksCount > 0)
				{
					if( _eventSystem.activeSelf )
					{
						_eventSystem.SetActive( false );
					}
				}
				else
				{
					if( !_eventSystem.activeSelf )
					{
						_eventSystem.SetActive( true );
					}
				}
			}
			#endregion

			//*****************************
			#region Event subscribed
			
			void _OnMasterChanged(object info)
			{
				// The event payload must be a ControllerChange, since it is cast without a check.
				ControllerChange controlChange = (ControllerChange)info;

				AppCoreDatas.Instance.PlayerIsMaster = controlChange.isController;
				
				// A snapshot of the stack is taken, so handlers can change the stack while the
				// loop runs.
				ControllerView[] controlViewsArray = _screensAndPopups.ToArray();
				for( int i = 0; i < controlViewsArray.Length; ++i )
				{
					_ManageControllerViewOnMaster(controlViewsArray[i], controlChange);
				}
				
				for( int i = 0; i < _modules.Count; ++i )
				{
					_ManageControllerViewOnMaster(_modules[i], controlChange);
				}
			}

			void _ManageControllerViewOnMaster(ControllerView controlView, ControllerChange controlChange)
			{
				controlView._OnMasterChanged( controlChange );
			}

			void	_OnPlayerKicked(object info)
			{
				PlayerKicked playerKicked = (PlayerKicked)info;
				bool roomClosed = playerKicked.roomClosed;
				
				// The stack is snapshotted for the same reason as in _OnMasterChanged.
				ControllerView[] cachedControllerArray = _screensAndPopups.ToArray();
				for( int i = 0; i < cachedControllerArray.Length; ++i )
				{
					cachedControllerArray[i]._OnPlayerKicked( roomClosed );
				}
				
				for( int i = 0; i < _modules.Count; ++i )
				{
					_modules[i]._OnPlayerKicked( roomClosed );	
				}
				
				// After every view has reacted, the room state is reset and HomeView is shown.
				ResetPlayerLeaveRoom();
			}

			/// <summary>
			/// Matches the URI host against ControllerViewID names, ignoring case; for example,
			/// host homeview gives HomeView. Returns None when nothing matches.
			/// </summary>
			public ControllerViewID FindControllerViewFromUri(Uri uri)
			{
				string host = uri.Host;
				ControllerViewID viewId = ControllerViewID.None;
				
				Array arrayOfConViewId = Enum.GetValues( typeof(ControllerViewID) );
				foreach( ControllerViewID contViewId in arrayOfConViewId)
				{
					string conViewIdString = Enum.GetName( typeof(ControllerViewID), contViewId);
					if( host.Equals(conViewIdString, StringComparison.OrdinalIgnoreCase) == true)
					{
						viewId = contViewId;
						break;
					}
				}

				return viewId;
			}

			#endregion

			//******************
			#region FTUE

			public bool DEBUGNoFtue		{ set { _DEBUG_noFtue = value; } }

			/// <summary>
			/// Groups the serialized FTUE infos by their associated view, skipping those with None.
			/// Each group is then sorted by ascending priority, so CheckFTUEScreen tries lower
			/// values first.
			/// </summary>
			private void _RegisterFTUEControlViews()
			{
				_ftueViewsInfos.ForEach( delegate( FTUEViewInfos v ){
					if( v.assocContrViewId != ControllerViewID.None )
					{
						List<FTUEViewInfos> viewsLinkedToController;
						if( _ftueViewsCondition.TryGetValue( v.assocContrViewId, out viewsLinkedToController ) == false )
						{
							viewsLinkedToController = new List<FTUEViewInfos>();
							_ftueViewsCondition.Add( v.assocContrViewId, viewsLinkedToController );
						}
						
						viewsLinkedToController.Add( v );
					}
				});

				Dictionary<ControllerViewID, List<FTUEViewInfos>>.Enumerator it = _ftueViewsCondition.GetEnumerator();
				while( it.MoveNext() )
				{
					it.Current.Value.Sort( delegate( FTUEViewInfos e1, FTUEViewInfos e2){
						return e1.priority.CompareTo( e2.priority );
					});
				}
			}

			/// <summary>
			/// MustBeShowed counts a trigger as a side effect, so each call uses up one attempt. A
			/// positive delay shows the FTUE after that many seconds, with input locked meanwhile.
			/// </summary>
			private bool _CheckAndShowFTUEView( FTUEViewInfos ftueViewInfos )
			{
				if( ftueViewInfos.MustBeShowed() == false )
				{
					return false;
				}

				// Launch FTUE view
				if( ftueViewInfos.condShowTimeDelay > 0 )
				{
					DelayTimeCall( ftueViewInfos.condShowTimeDelay, delegate(){
						ShowFTUEView( ftueViewInfos, 0);
					}, true );
				}
				else
				{
					ShowFTUEView( ftueViewInfos, 0);
				}
				return true;
			}

			/// <summary>
			/// The same info twice in a row is ignored. Coverflow-related FTUEs first lock input,
			/// have the coverflow jump to the category, and wait one second before showing. Others
			/// show the FTUE background and the requested step at once, and the edit tool always
			/// shows at once.
			/// </summary>
			public void ShowFTUEView( FTUEViewInfos ftueViewInfo, int ftueStepIndex, bool editTool = false)
			{
				if( _currFTUEViewInfo == ftueViewInfo)
				{
					return;
				}
				_currFTUEViewInfo = ftueViewInfo;

				// Delayed call of SetFTUEViewStep
				if( !editTool )
				{
					// prepare the screen for FTUE coverflow in the case of the FTUE affect coverflow
					if( _currFTUEViewInfo.id == FTUEID.CoverflowLimited 
					   || _currFTUEViewInfo.id == FTUEID.FreeSongNoCoin 
					   || _currFTUEViewInfo.id == FTUEID.FreeSongRotation 
					   )
					{
						AddLocksInputs( true );
						CoverFlowView covFlowView =  GetController<CoverFlowView>( ControllerViewID.CoverFlowView);
						covFlowView.JumpToCurrentFTUCategory( delegate( int catIndex )
						{
							// A result of -1 means there is no category to jump to. The lock is
							// released and nothing is shown, although the FTUE stays recorded as
							// current.
							if( catIndex == -1 )
							{
								AddLocksInputs( false );
								return;
							}
							
							float time = catIndex == 0 ? 1.0f : 1.0f;
							DelayTimeCall( time, delegate() 
	                        { 
								// check _currFTUEViewInfo again because it can be null if a cancel happened
								if( _currFTUEViewInfo != null )
								{
									ShowView( ControllerViewID.FTUEBackgroundView);	// must be called before SetFTUEViewStep
									SetFTUEViewStep( _currFTUEViewInfo.id, ftueStepIndex, editTool );
								}

                                // Released in every path, balancing the lock taken before the
                                // jump.
                                AddLocksInputs( false );
                            });
						});
					}
					else
					{
						ShowView( ControllerViewID.FTUEBackgroundView);	// must be called before SetFTUEViewStep
						SetFTUEViewStep( _currFTUEViewInfo.id, ftueStepIndex, editTool );
					}
				}
				else
				{
					ShowView( ControllerViewID.FTUEBackgroundView);	// must be called before SetFTUEViewStep
					SetFTUEViewStep( _currFTUEViewInfo.id, ftueStepIndex, editTool );
				}
			}

			/// <summary>
			/// Ignores calls for an FTUE that is not the current one. An index past the last step
			/// ends the FTUE; with 3 steps, index 3 ends it. Outside the edit tool, ending also
			/// marks the save data for writing. Otherwise the background zone moves to the step and
			/// the associated view is told.
			/// </summary>
			public void SetFTUEViewStep(FTUEID ftueId, int ftueStepIndex, bool editTool = false)
			{
				if( _currFTUEViewInfo == null ) 
				{
					return;
				}

				if( _currFTUEViewInfo.id != ftueId)
				{
					return;
				}

				if( ftueStepIndex >= _currFTUEViewInfo.ftuSteps.Count )
				{
					HideFTUEView( editTool );

					if( !editTool )
					{
						_ftuSaveDatas = true;
					}
					return;
				}

				// update background zone
				FTUEBackgroundView btView = GetController<FTUEBackgroundView>( ControllerViewID.FTUEBackgroundView);
				btView.UpdateZone( _currFTUEViewInfo, ftueStepIndex);

				_CallOnFTUEAssocControlView( _currFTUEViewInfo.assocContrViewId, delegate( ControllerView assocContrView ) {
					assocContrView.OnFTUENextStep( ftueId, ftueStepIndex , editTool);
				});
			}

			/// <summary>
			/// Tells the associated view, hides the background, and locks the FTUE again so an
			/// unlock-only FTUE needs a new unlock. Then the current FTUE is cleared.
			/// </summary>
			public void HideFTUEView( bool editTool = false )
			{
				if( _currFTUEViewInfo != null && _currFTUEViewInfo.id != FTUEID.None)
				{
					_CallOnFTUEAssocControlView( _currFTUEViewInfo.assocContrViewId, delegate( ControllerView assocContrView ) {
						assocContrView.OnHideFTUE( _currFTUEViewInfo.id, editTool);
					});

					HideView( ControllerViewID.FTUEBackgroundView);
					_currFTUEViewInfo.ManageLock( false ); // lock next time this FTUE happened
					_currFTUEViewInfo = null;
				}
			}

			/// <summary>
			/// Tries the FTUEs attached to the given view in priority order and stops at the first
			/// one shown.
			/// </summary>
			public void CheckFTUEScreen(ControllerViewID controlViewJustShowed)
			{
				if( _DEBUG_noFtue ) return;

				List<FTUEViewInfos> datas;
				if( _ftueViewsCondition.TryGetValue( controlViewJustShowed, out datas) )
				{
					for( int i = 0; i < datas.Count; ++i )
					{
						if( _CheckAndShowFTUEView( datas[i] ) ) return;
					}
				}
			}

			/// <summary>
			/// Sets the lock state of the first FTUE info with this id and then stops.
			/// </summary>
			public void ManageLockFTUEScreen(FTUEID ftueId, bool unlocked)
			{
				if( _DEBUG_noFtue ) return;
			
				Dictionary<ControllerViewID, List<FTUEViewInfos>>.Enumerator it = _ftueViewsCondition.GetEnumerator();
				while( it.MoveNext() )
				{
					List<FTUEViewInfos> datas = it.Current.Value;
					for( int i = 0; i < datas.Count; ++i )
					{
						FTUEViewInfos info = datas[i];
						if( info.id == ftueId )
						{
							info.ManageLock( unlocked );
							return;
						}
					}
				}
			}

			/// <summary>
			/// Loads the saved FTUE data from JSON, or starts empty when parsing gives null. The
			/// saved list of state pairs is moved into the dictionary. Names no longer in
			/// FTUECustomState throw in Enum.Parse and are dropped, as are duplicates rejected by
			/// Add. Trigger counts are copied back onto infos whose id name matches, because
			/// trigCount itself is not serialized.
			/// </summary>
			public void SetFTUESavedData( string ftueJson )
			{
				_ftuDatas = JsonUtility.FromJson<DatasManager.FTUESaveJSON>(ftueJson);
				if( _ftuDatas == null )
				{
					_ftuDatas = new DatasManager.FTUESaveJSON();
				}

				List<DatasManager.FTUEStateValue> states = _ftuDatas.states;
				Dictionary<FTUECustomState, string> dico = _ftuDatas.ftueCustomValuesDic;
				states.ForEach( delegate( DatasManager.FTUEStateValue e ){
					try
					{
						dico.Add( (FTUECustomState)Enum.Parse( typeof( FTUECustomState ), e.state ), e.val );
					}
					catch( Exception )
					{  // exception mean the enum has been deleted in later version => nothing to do in this case
					}
				});
				states.Clear();

				List<DatasManager.FTUEViewSaveJSON> viewSaves = _ftuDatas.viewSaves;
				for( int i = 0; i < viewSaves.Count; ++i )
				{
					DatasManager.FTUEViewSaveJSON ftueViewSave = viewSaves[i];
					FTUEViewInfos ftueViewInfo = _ftueViewsInfos.Find(delegate( FTUEViewInfos e){
						return e.id.ToString() == ftueViewSave.ftueViewName;
					});

					if( ftueViewInfo != null )
					{
						ftueViewInfo.trigCount = ftueViewSave.trigCount;
					}
				}

				if( _DEBUG_noFtue )
				{
					_DEBUG_SaveAllFTUEDone();
				}
			}

			/// <summary>
			/// Marks every custom state as 1 and writes the save. The no-FTUE flag is cleared
			/// meanwhile because the setters skip their work while it is set.
			/// </summary>
			void _DEBUG_SaveAllFTUEDone()
			{
				_DEBUG_noFtue = false;
				foreach( FTUECustomState fta in Enum.GetValues( typeof(FTUECustomState )) )
				{
					SetFTUECustomState( fta, 1 );
				}
				WriteFTUESavedData();

				_DEBUG_noFtue = true;
			}

			/// <summary>
			/// JsonUtility does not serialize dictionaries, so the custom values travel through the
			/// states list. That list is built just for this write and emptied again after sending.
			/// viewSaves is rebuilt from the current trigger counts.
			/// </summary>
			public void WriteFTUESavedData()
			{
				_ftuDatas.viewSaves.Clear();
				for( int i = 0; i < _ftueViewsInfos.Count; ++i )
				{
					FTUEViewInfos ftueViewInfo = _ftueViewsInfos[i];
					_ftuDatas.viewSaves.Add( new DatasManager.FTUEViewSaveJSON()
					{
						ftueViewName = ftueViewInfo.id.ToString(),
						trigCount = ftueViewInfo.trigCount
					});
				}

				List<DatasManager.FTUEStateValue> states = _ftuDatas.states;
				Dictionary<FTUECustomState, string> dico = _ftuDatas.ftueCustomValuesDic;
				foreach( KeyValuePair<FTUECustomState, string> pair in dico)
				{
					states.Add( new DatasManager.FTUEStateValue()
					{
						state = pair.Key.ToString(),
						val = pair.Value
					});
				}

				string serialFTUE = JsonUtility.ToJson( _ftuDatas );

				ConnectionManager.Instance.SendUpdateDancercardFTUEData( serialFTUE );

				states.Clear();
				_ftuSaveDatas = false;
			}

			/// <summary>
			/// Builds pairs that map quoted JSON field names and enum names to short numbered
			/// tokens, in order. ftueViewSaves becomes _0 and ftueViewName becomes _1, and the enum
			/// names follow after the six field names.
			/// </summary>
			void _FillFTUEStripData()
			{
				int ns = 0;
				_ftueStripData.Add( new FTUEStripData(){ name= "\"ftueViewSaves\"", strippedName = "\"_" + (ns++) + "\"" } );
				_ftueStripData.Add( new FTUEStripData(){ name= "\"ftueViewName\"", strippedName = "\"_" + (ns++) + "\"" });
				_ftueStripData.Add( new FTUEStripData(){ name= "\"trigCount\"", strippedName = "\"_" + (ns++) + "\"" });
				_ftueStripData.Add( new FTUEStripData(){ name= "\"ftueCustomValues\"", strippedName = "\"_" + (ns++) + "\"" });
				_ftueStripData.Add( new FTUEStripData(){ name= "\"customState\"", strippedName = "\"_" + (ns++) + "\"" });
				_ftueStripData.Add( new FTUEStripData(){ name= "\"value\"", strippedName = "\"_" + (ns++) + "\"" });
				
				foreach( FTUEID ft in Enum.GetValues( typeof(FTUEID) ))
				{
					_ftueStripData.Add( new FTUEStripData(){ name= "\"" + ft + "\"", strippedName = "\"_" + (ns++) + "\"" } );
				}
				
				foreach( FTUECustomState ft in Enum.GetValues( typeof(FTUECustomState) ))
				{
					_ftueStripData.Add( new FTUEStripData(){ name= "\"" + ft + "\"", strippedName = "\"_" + (ns++) + "\"" } );
				}
			}

			/// <summary>
			/// Applies the table in order: strip true shortens names and false restores them. Null
			/// or empty input is returned unchanged.
			/// </summary>
			private string	_StripFTUESaveJson( string json, bool strip )
			{
				if( string.IsNullOrEmpty(json) )
				{
					return json;
				}

				for( int i = 0; i < _ftueStripData.Count; ++i )
				{
					FTUEStripData fsd = _ftueStripData[i];

					if( strip )
					{
						json = json.Replace( fsd.name, fsd.strippedName );
					}
					else
					{
						json = json.Replace( fsd.strippedName, fsd.name );
					}
				}

				return json;
			}
			#endregion

			/// <summary>
			/// True while one of the three coverflow-related FTUEs is current.
			/// </summary>
			public bool IsCoverflowFTUEActivated()
			{
				return (_currFTUEViewInfo != null && 
						(_currFTUEViewInfo.id == FTUEID.CoverflowLimited 
						|| _currFTUEViewInfo.id == FTUEID.FreeSongNoCoin
						|| _currFTUEViewInfo.id == FTUEID.FreeSongRotation
						)); 
			}

			//**************
			#region SaveData
			public void	SetFTUECustomState( FTUECustomState customState, bool value )
			{
				// Booleans are stored as the strings 1 and 0.
				SetFTUECustomState( customState, value ? "1" : "0");
			}

			public void	SetFTUECustomState( FTUECustomState customState, int value )
			{
				SetFTUECustomState( customState, value.ToString() );
			}

			public void SetFTUECustomState( FTUECustomState customState, uint value )
			{
				SetFTUECustomState( customState, value.ToString() );
			}

			/// <summary>
			/// Reads the stored integer, adds one and stores it; a missing value counts as 0, so
			/// the first call gives 1. While the no-FTUE flag is set, noFTUEVal is returned and
			/// nothing is stored.
			/// </summary>
			public int 	IncrFTUECustomState( FTUECustomState customState, int noFTUEVal)
			{
				if( _DEBUG_noFtue )
				{
					return noFTUEVal;
				}

				int val;
				GetFTUECustomStateValue( customState, noFTUEVal, out val );
				val++;
				SetFTUECustomState( customState, val );
				return val;
			}

			/// <summary>
			/// Replaces any stored value and marks the data for writing in LateUpdate. Does nothing
			/// while the no-FTUE flag is set.
			/// </summary>
			public void SetFTUECustomState( FTUECustomState customState, string value, bool save = false )
			{
				if( _DEBUG_noFtue ) return;

				_ftuDatas.ftueCustomValuesDic.Remove( customState );
				_ftuDatas.ftueCustomValuesDic.Add( customState, value );
				_ftuSaveDatas = true;

				Debug.Log("UIManager: set FTUE custom state " + customState.ToString() + " to " + value );
			}

			/// <summary>
			/// Any non-zero stored value reads as true and a missing value reads as false. An
			/// unparsable value reads as -1 and therefore as true. noFTUEVal is used only while the
			/// no-FTUE flag is set.
			/// </summary>
			public void	GetFTUECustomStateValue( FTUECustomState customState, bool noFTUEVal, out bool value )
			{
				int valueInt;
				GetFTUECustomStateValue( customState, noFTUEVal ? 1 : 0, out valueInt );
				value = (valueInt == 0) ? false : true;
			}

			/// <summary>
			/// A missing value gives 0, and an unparsable string gives -1 with an error log.
			/// noFTUEVal is used only while the no-FTUE flag is set.
			/// </summary>
			public void GetFTUECustomStateValue( FTUECustomState customState, int noFTUEVal, out int value )
			{
				if( _DEBUG_noFtue )
				{
					value = noFTUEVal;
					return;
				}

				string valueStr;
				if( _ftuDatas.ftueCustomValuesDic.TryGetValue( customState, out valueStr))
				{
					try
					{
						value =  Convert.ToInt32(valueStr);
					}
					catch( Exception )
					{
						value = -1;
						Debug.LogError("UIManager: trying to get custom FTUE value " + customState);
					}
				}
				else
				{
					value = 0;
				}
			}

			/// <summary>
			/// Unsigned variant: a missing or unparsable value both give 0.
			/// </summary>
			public void GetFTUECustomStateValue( FTUECustomState customState, uint noFTUEVal, out uint value )
			{
				if( _DEBUG_noFtue )
				{
					value = noFTUEVal;
					return;
				}
				
				string valueStr;
				if( _ftuDatas.ftueCustomValuesDic.TryGetValue( customState, out valueStr))
				{
					try
					{
						value =  Convert.ToUInt32(valueStr);
					}
					catch( Exception )
					{
						value = 0;
						Debug.LogError("UIManager: trying to get custom FTUE value " + customState);
					}
				}
				else
				{
					value = 0;
				}
			}

			/// <summary>
			/// A missing entry leaves value null.
			/// </summary>
			public void GetFTUECustomStateValue( FTUECustomState customState, string noFTUEVal, out string value )
			{
				if( _DEBUG_noFtue )
				{
					value = noFTUEVal;
					return;
				}
				
				_ftuDatas.ftueCustomValuesDic.TryGetValue( customState, out value);
			}
			#endregion

			//*************************
			#region FTUE FUNCTIONS
			public static GameObject GetFTUEStepRefObject(FTUEViewInfos viewInfos, int ftueStepIndex)
			{
				// A step with an empty rootObjectName has no reference object and yields null.
				// Otherwise the object is searched for under the associated view, and a miss is
				// logged.
				FTUEStep ftueStep = viewInfos.ftuSteps[ ftueStepIndex ];
				
				GameObject refObj = null;
				if( !string.IsNullOrEmpty( ftueStep.rootObjectName ) )
				{
					ControllerView contrView = UIManager.Instance.GetController( viewInfos.assocContrViewId );
					refObj = contrView.gameObject.FindGameObject( ftueStep.rootObjectName );
					
					if( refObj == null )
					{
						Debug.LogError("UIManager: In FTUE \"" + viewInfos.id + "\" the root object \"" + ftueStep.rootObjectName + "\" not found in control view " + contrView.Id);
					}
				}

				return refObj;
			}

			private void _CallOnFTUEAssocControlView(ControllerViewID assocContrViewId, Action<ControllerView> action)
			{
				ControllerView controlView = GetController( assocContrViewId );
				action( controlView );
			}

			/// <summary>
			/// Reads the real stored flag even while the no-FTUE flag is set, by clearing that flag
			/// for the call and restoring it after. Missing data reads as false.
			/// </summary>
			public bool IsTU6Player()
			{
				bool prevNoFtue = _DEBUG_noFtue;
				_DEBUG_noFtue = false;
				bool isTU6Player;
				GetFTUECustomStateValue( FTUECustomState.TU6Player, true, out isTU6Player );
				_DEBUG_noFtue = prevNoFtue;
				return isTU6Player;
			}

			/// <summary>
			/// Writes the flag even while the no-FTUE flag is set, using the same save-and-restore.
			/// </summary>
			public void SaveTU6Player()
			{
				bool prevNoFtue = _DEBUG_noFtue;
				_DEBUG_noFtue = false;
				SetFTUECustomState( FTUECustomState.TU6Player, true );
				_DEBUG_noFtue = prevNoFtue;
			}

			public bool IsFTUEWelcomeDone()
			{
				bool done;
				GetFTUECustomStateValue( FTUECustomState.Welcome, true, out done );
				return done;
			}

			public void SaveFTUEWelcomeDone()
			{
				SetFTUECustomState( FTUECustomState.Welcome, true );
				DNAManager.Instance.SendFTUEOnBoardingStep( DNAManager.FTUEOnBoardingStepType.Welcome );
			}

			public bool IsFTUECoverflowLimitedDone()
			{
				bool done;
				GetFTUECustomStateValue( FTUECustomState.CoverflowLimit, true, out done );
				return done;
			}

			/// <summary>
			/// Saves only once, and only after the coverflow FTUE was marked started; the started
			/// flag is then cleared.
			/// </summary>
			public void SaveFTUECoverflowLimitedDone()
			{
				if( !IsFTUECoverflowLimitedDone() && FtueCoverflowLimitedStarted )
				{
					SetFTUECustomState( FTUECustomState.CoverflowLimit, true );
					FtueCoverflowLimitedStarted = false;
				}
			}

			public bool IsFTUEPairingDone()
			{
				bool done;
				GetFTUECustomStateValue( FTUECustomState.Pairing, true, out done );
				return done;
			}

			/// <summary>
			/// Saves only once, and only after pairing was marked started. It then clears the
			/// started flag and sends the onboarding step.
			/// </summary>
			public void SaveFTUEPairingDone()
			{
				if( !IsFTUEPairingDone() && FtuePairingStarted )
				{
					SetFTUECustomState( FTUECustomState.Pairing, true );
					FtuePairingStarted = false;
					DNAManager.Instance.SendFTUEOnBoardingStep( DNAManager.FTUEOnBoardingStepType.RoomIDInput );
				}
			}

			public bool IsFTUESongCompleteDone()
			{
				bool done;
				GetFTUECustomStateValue( FTUECustomState.SongComplete, true, out done );
				return done;
			}

			/// <summary>
			/// Saves and sends the final onboarding tracking only the first time.
			/// </summary>
			public void SaveFTUESongCompleteDone()
			{
				if( !IsFTUESongCompleteDone() )
				{
					SetFTUECustomState( FTUECustomState.SongComplete, true );
					DNAManager.Instance.SendFTUEOnBoardingStep( DNAManager.FTUEOnBoardingStepType.DancerCardCreation );
					DNAManager.Instance.SendFTUEOnBoardingStop();
				}
			}

			public bool IsFTUECoverflowUnlockDone()
			{
				bool done;
				GetFTUECustomStateValue( FTUECustomState.CoverflowUnlock, true, out done );
				return done;
			}

			public void SaveFTUECoverflowUnlockDone()
			{
				SetFTUECustomState( FTUECustomState.CoverflowUnlock, true );
			}

			public bool IsFTUEFreeSongNoCoinsDone()
			{
				bool done;
				GetFTUECustomStateValue( FTUECustomState.FreeSongNoCoins, true, out done );
				return done;
			}

			public void SaveFTUEFreeSongNoCoinsDone()
			{
				SetFTUECustomState( FTUECustomState.FreeSongNoCoins, true );
				DNAManager.Instance.SendFTUEOther( DNAManager.FTUEOtherName.FreeSong );
			}

			public bool IsFTUEFreeSongRotateDone()
			{
				bool done;
				GetFTUECustomStateValue( FTUECustomState.FreeSongRotate, true, out done );
				return done;
			}

			public void SaveFTUEFreeSongRotateDone()
			{
				SetFTUECustomState( FTUECustomState.FreeSongRotate, true );
				DNAManager.Instance.SendFTUEOther( DNAManager.FTUEOtherName.FreeSongRotation );
			}

			public bool IsFTUEMultipleCoachDone()
			{
				bool done;
				GetFTUECustomStateValue( FTUECustomState.MultipleCoach, true, out done );
				return done;
			}

			public void SaveFTUEMultipleCoachDone()
			{
				SetFTUECustomState( FTUECustomState.MultipleCoach, true );
				DNAManager.Instance.SendFTUEOther( DNAManager.FTUEOtherName.CoachSelection );
			}

			/// <summary>
			/// A missing value reads as 0; 100 is returned only while the no-FTUE flag is set.
			/// </summary>
			public int GetNbPlayedMap()
			{
				int nbPlayed;
				GetFTUECustomStateValue( FTUECustomState.NbPlayedMap, 100, out nbPlayed );
				return nbPlayed;
			}

			/// <summary>
			/// Compares a checksum of the free song category with the saved one. No category
			/// (checksum 0) gives false. With nothing saved yet, the first checksum is stored and
			/// the result is false. A different checksum while one is saved gives true and is not
			/// stored, which leaves saving to SaveFTUEFreeSongRotationCRC.
			/// </summary>
			public bool FreeSongRotationChanged( out uint newCrc )
			{
				uint savedCrc;
				GetFTUECustomStateValue( FTUECustomState.FreeSongRotationCRC, 0u, out savedCrc );
				newCrc = _ComputeFreeSongRotationCRC();
				if( newCrc == 0 )
				{
					return false;
				}

				if( newCrc != savedCrc )
				{
					if( savedCrc != 0 )
					{
						return true;
					}
					SaveFTUEFreeSongRotationCRC( newCrc );
				}
				return false;
			}

			public void SaveFTUEFreeSongRotationCRC( uint crc )
			{
				SetFTUECustomState( FTUECustomState.FreeSongRotationCRC, crc );
			}

			/// <summary>
			/// Concatenates the category's song entries as strings and checksums their raw UTF-16
			/// chars at two bytes each; for example, "ab" gives 4 bytes. Returns 0 when there is no
			/// free category.
			/// </summary>
			private uint _ComputeFreeSongRotationCRC()
			{
				SongCategory freeCat = SongData.Instance.GetCategory( SongData.Instance.GetAnyFreeSongCat() );
				if( freeCat == null )
				{
					return 0;
				}

				string songsStr = string.Empty;
				for( int i = 0; i < freeCat.songs.Count; ++i )
				{
					songsStr += freeCat.songs[i];
				}

				byte[] bytes = new byte[ songsStr.Length * 2 ];
				Buffer.BlockCopy( songsStr.ToCharArray(), 0, bytes, 0, bytes.Length );
				uint crc = _crc32.ComputeChecksum( bytes );
				return crc;
			}

			/// <summary>
			/// Shows the user's loading indicator under parent, stretched to it, and fires its
			/// Loading trigger. LightColor is on for every user except AvatarItem.
			/// </summary>
			public Transform ActiveLoadingPrefab( LoadingPrefabUser user, Transform parent )
			{
				Transform loading = _SetLoadingPrefab( user, parent, true );
				Animator animator = loading.gameObject.GetComponent<Animator>();
				animator.SetTrigger( "Loading" );
				animator.SetBool( "LightColor", user != LoadingPrefabUser.AvatarItem );
				return loading;
			}

			/// <summary>
			/// Hides the indicator and detaches it from its parent; the instance is kept for reuse.
			/// </summary>
			public Transform DesactiveLoadingPrefab( LoadingPrefabUser user )
			{
				Transform loading = _SetLoadingPrefab( user, null, false );
				return loading;
			}

			/// <summary>
			/// Zero offsets make the RectTransform match its anchor rectangle inside the new
			/// parent.
			/// </summary>
			private Transform _SetLoadingPrefab( LoadingPrefabUser user, Transform parent, bool active )
			{
				Transform loading = _GetLoadingPrefab( user );
				loading.gameObject.SetActive( active );
				loading.SetParent( parent );
				loading.localScale = Vector3.one;

				RectTransform rect = loading.GetComponent<RectTransform>();
				rect.offsetMin = Vector2.zero;
				rect.offsetMax = Vector2.zero;
				return loading;
			}

			/// <summary>
			/// Cloned from the child named Loading the first time a user asks, then cached per
			/// user.
			/// </summary>
			private Transform _GetLoadingPrefab( LoadingPrefabUser user )
			{
				Transform loading;
				if( !_loadingPrefabs.TryGetValue( user, out loading ) )
				{
					Transform model = transform.Find( "Loading" );
					loading = GameObject.Instantiate<GameObject>( model.gameObject ).transform;
					_loadingPrefabs.Add( user, loading );
				}
				return loading;
			}

			/// <summary>
			/// topH is safeArea.yMin and bottomH is the screen height minus safeArea.yMax, each
			/// kept only at 28 pixels or more. For example, height 2436 with yMin 102 and yMax 2304
			/// gives 102 and 132, while an inset of 20 gives 0. Top and Bottom SafeAreaSpacer
			/// layouts take these heights as their preferred height.
			/// </summary>
			protected void _AdjustSafeAreaSpacers()
			{
				_safeArea = Screen.safeArea;

				float topH = _safeArea.yMin;
				float bottomH = Screen.height - _safeArea.yMax;

				_topSpacerH = topH >= SAFE_AREA_HEIGHT_THRESHOLD ? topH : 0f;
				_bottomSpacerH = bottomH >= SAFE_AREA_HEIGHT_THRESHOLD ? bottomH : 0f;

				SafeAreaSpacer[] spacers = _canvasRoot.gameObject.GetComponentsInChildren<SafeAreaSpacer>( true );
				if( spacers.Length == 0 )
				{
					Debug.Log( "UIManager: no safe area spacers detected." );
					return;
				}

				for( int i = 0; i < spacers.Length; ++i )
				{
					SafeAreaSpacer spacer = spacers[i];
					LayoutElement layout = spacer.GetComponent<LayoutElement>();

					if( spacer.spacerType == SpacerType.None )
					{
						Debug.Log( "UIManager: no SpacerType defined for SafeAreaSpacer " + spacer.name + "." );
						return;
					}

					if( spacer.spacerType == SpacerType.Top )
					{
						layout.preferredHeight = _topSpacerH;
						Debug.Log( "UI manager : Top spacer : " + _topSpacerH );
					}
					else if( spacer.spacerType == SpacerType.Bottom )
					{
						layout.preferredHeight = _bottomSpacerH;
						Debug.Log( "UI manager : Bottom spacer : " + _bottomSpacerH );
					}
					else
					{
						Debug.Log( "UIManager: Horizontal spacers not managed!" );
					}
				}
			}

			/// <summary>
			/// Each click runs the action after buttonClickActionDelay seconds, with input locked
			/// during the wait unless blockInputs is false.
			/// </summary>
			public void AddDelayedButtonClickAction( Button button, UnityAction action, bool blockInputs = true )
			{
				button.onClick.AddListener( delegate()
				{
					UIManager.Instance.DelayTimeCall( buttonClickActionDelay, delegate()
					{
						action();
					}, blockInputs );
				});
			}
			#endregion	
			#region
			//*******************************
			public Texture TexSongCoverBase
			{
				// Loaded from Resources on first access. A failed load stays null and is retried
				// on the next access.
				get
				{
					if( _texSongCoverBase == null)
					{
						_texSongCoverBase = Resources.Load("Textures/" + _songCoverBaseName, typeof(Texture)) as Texture;
					}
					return _texSongCoverBase;
				}
			}
			
			/// <summary>
			/// The code ZZ maps to the resource named emptyFlag. The path joins the download
			/// folder, the flag subpath and the code.
			/// </summary>
			public Texture GetFlagTexture(string countryCode = "ZZ")
			{
				if( countryCode == "ZZ" )
				{
					countryCode = "emptyFlag";
				}

				AppCoreDatas acd = AppCoreDatas.Instance;
				string param = acd.downloadRessourceFolderPathFlags + acd.downloadPathFlag128;
				string path = param + countryCode;
				return Resources.Load( path ) as Texture;
			}

			#endregion
			#region USEFUL METHODS

			/// <summary>
			/// Valid means not empty and containing at least one character other than a space.
			/// </summary>
			public bool ValidInputField(string text)
			{
				return (!string.IsNullOrEmpty(text) && (IsStringIsWhiteSpace(text) == false));
			}
			
			/// <summary>
			/// Only the space character counts, so tabs or line breaks give false, while an empty
			/// string gives true.
			/// </summary>
			public bool IsStringIsWhiteSpace(string s)
			{
				foreach (char c in s) 
				{
					if (c != ' ') 
						return false;
				}
				return true;
			}

			/// <summary>
			/// Detaching and reattaching moves the transform to the end of its parent's children,
			/// so it draws above its siblings. The local position is saved beforehand and set back
			/// afterwards.
			/// </summary>
			public static void SetChildAsLastChildren(Transform trans)
			{
				Vector3 oldLocalPos = trans.localPosition;
				Transform tmpParen = trans.parent;

				trans.SetParent(null);
				trans.SetParent(tmpParen);
				trans.localPosition = oldLocalPos;
			}

			/// <summary>
			/// Unpaired players get the default color. Otherwise PlayerColor is compared with each
			/// lowercased color name, so it must already be lowercase to match; the default is the
			/// fallback.
			/// </summary>
			public UnityEngine.Color32 ConvertArrayToColor()
			{
				if (!AppCoreDatas.Instance.IsPaired)
				{
					return ColorToolManager.Instance.DefaultColor.raceTrackColor;
				}
				List<RaceTrackColor> list = ColorToolManager.Instance.ColorPlayerList;
				for (int i = 0; i < list.Count; i++)
				{
					RaceTrackColor race = list[i];
					if (AppCoreDatas.Instance.PlayerColor == race.name.ToLower())
					{				
						return race.raceTrackColor;
					}
				}
				return ColorToolManager.Instance.DefaultColor.raceTrackColor;
			}


			/// <summary>
			/// Returns the UI to a state with no room: the loading view is hidden, any cast session
			/// is stopped, the default song is selected, room fields are reset and HomeView is
			/// shown.
			/// </summary>
			public void	ResetPlayerLeaveRoom()
			{
				AppCoreDatas appCoreData = AppCoreDatas.Instance;

				HideView( ControllerViewID.LoadingView );

				ChromecastLauncher clLauncher = ChromecastLauncher.GetInstance();
				if( clLauncher.IsAppConnected() == true)
				{
					clLauncher.StopRemoteSession();
				}

				GameManager.Instance.SetCurrentSongID( SongData.Instance.DefaultSongID, SongData.Instance.DefaultCategory );
				appCoreData.roomNumber = 0;
				appCoreData.IsRoomVIP = false;
				appCoreData.PlayerIsMaster = true;
				ShowView( ControllerViewID.HomeView );
            }
			
			/// <summary>
			/// Tracks screens and the two dancer card popups. Each sends its Id name together with
			/// the previously tracked one, which it then replaces.
			/// </summary>
			private void _HandleDNATracking( ControllerView controlView )
			{
				if( controlView.Type == ViewType.Screen || controlView.Id == ControllerViewID.DancerCardPopup || controlView.Id == ControllerViewID.EditDancerCardPopup )
				{
					string gamer = controlView.Id.ToString();
					DNAManager.Instance.SendGameScreen( gamer, _dnaPrevPage );
					_dnaPrevPage = gamer;
				}

            }

			#endregion			
			//******************
			#region GENERIC COROUTINES
			public void DelayFrameCall( UnityAction action, int frames = 1 )
			{
				StartCoroutine( _DelayFrameCallCo( action, frames ));
			}
			
			/// <summary>
			/// Waits for the end of frame the given number of times; with 0 or less, the action
			/// runs without waiting.
			/// </summary>
			IEnumerator _DelayFrameCallCo( UnityAction action, int frames)
			{
				while( frames-- > 0 )
				{
					yield return new WaitForEndOfFrame();
				}
				action();
			}
			
			IEnumerator _WaitUntilCo( Func<bool> condition, UnityAction action)
			{
				yield return new WaitUntil( condition );
				action();
			}
			
			public void WaitUntil( Func<bool> condition, UnityAction action)
			{
				StartCoroutine( _WaitUntilCo(condition, action) );
			}

			IEnumerator _WaitWhileCo( Func<bool> condition, UnityAction action)
			{
				yield return new WaitWhile( condition );
				action();
			}
			
			public void WaitWhile( Func<bool> condition, UnityAction action)
			{
				StartCoroutine( _WaitWhileCo(condition, action) );
			}

			/// <summary>
			/// A delay at or below 0 runs the action immediately and synchronously, with no input
			/// lock even when blockInput is true.
			/// </summary>
			public void DelayTimeCall( float time, UnityAction action, bool blockInput = false)
			{
				if( time <= 0.0f )
				{
					action();
					return;
				}
				StartCoroutine( _DelayTimeCallCo( time, action, blockInput));
			}
			
			/// <summary>
			/// The lock is taken through UIManager.Instance and released just before the action
			/// runs.
			/// </summary>
			IEnumerator _DelayTimeCallCo( float time, UnityAction action, bool blockInput)
			{
				UIManager uim = UIManager.Instance;
				if( blockInput )
				{
					uim.AddLocksInputs( true );
				}
				yield return new WaitForSeconds( time );

				if( blockInput )
				{
					uim.AddLocksInputs( false );
				}
				action();
			}
			
			/// <summary>
			/// The texture starts at 1 by 1, and LoadImage resizes it to the decoded image.
			/// </summary>
			public static Texture Data2Texture( byte[] data ) 
			{
				Texture2D tex2d = new Texture2D( 1, 1 );
				tex2d.LoadImage( data );
				return tex2d as Texture;
			}

			///<summary>To add an eventTrigger on any children of the object.</summary>
			public void AddCustomEventListener(Selectable selectableObject, EventTriggerType eventTriggerType, UnityAction callback)
			{
				// if the gameObject contains an eventTrigger it add the new callback on it
				EventTrigger checkEventTrigger = selectableObject.GetComponent<EventTrigger>();
				// Reuses an existing EventTrigger or adds one; the callback ignores the event
				// data.
				if(checkEventTrigger == null)
				{
					EventTrigger eventTrigger = selectableObject.gameObject.AddComponent<EventTrigger>();
					eventTrigger.AddEventListener(eventTriggerType, (BaseEventData BaseEventData) => { callback(); });
				}
				else
				{
					checkEventTrigger.AddEventListener(eventTriggerType, (BaseEventData BaseEventData) => { callback(); });
				}
			}

			/// <summary>
			/// Builds a GenericButton description only; no GameObject is created.
			/// </summary>
			public GenericButton	CreateTemplateButton(UnityAction callbackClicked, string localizedText, GenericButton.ButtonPopupType buttonPopupType)
			{
				GenericButton btn = new GenericButton();
				btn.callbackClicked = callbackClicked;
				btn.textLocalized = localizedText;
				btn.buttonPopupType = buttonPopupType;

				return btn;
			}

			[SerializeField]
			public Button genericButton;

			/// <summary>
			/// Clones the genericButton template under container. The Animator is expected on the
			/// first child, and a missing one is logged but the button is still returned.
			/// </summary>
			public GenericButton	InstantiateButton(GameObject container, GenericButton.ButtonPopupType buttonPopupType, UnityAction callbackClicked = null)
			{
				GenericButton genericButtonN = new GenericButton();
				genericButtonN.button = GameObject.Instantiate( genericButton );
				BasicFunc.SetParent( genericButtonN.button.gameObject, container );
				genericButtonN.buttonTxt = genericButtonN.button.GetComponentInChildren<LocalizedText>();
				genericButtonN.buttonPopupType = buttonPopupType;
				genericButtonN.buttonAnimator = genericButtonN.button.transform.GetChild(0).GetComponent<Animator>();

				if( callbackClicked != null )
				{
					genericButtonN.button.onClick.AddListener( () => {callbackClicked();} );
				}
				
				if(genericButtonN.buttonAnimator == null)
				{
					Debug.LogError("Animator on button : " + genericButtonN.button.name + " is null");
				}
				return genericButtonN;
			}

			/// <summary>
			/// Maps the button type to a localization id and returns its text. Ok and Shop share an
			/// id, and an unknown type logs an error and looks up id 0.
			/// </summary>
			public string	SetButtonTextFromType(GenericButton.ButtonPopupType buttonType)
			{
				int translationId = 0;

				switch(buttonType)
				{
					case GenericButton.ButtonPopupType.Ok:
						translationId = 2657;
						break;

					case GenericButton.ButtonPopupType.Cancel:
						translationId = 2957;
						break;

					case GenericButton.ButtonPopupType.Yes:
						translationId = 2689;
						break;

					case GenericButton.ButtonPopupType.No:
						translationId = 2688;
						break;

					case GenericButton.ButtonPopupType.Shop:
						translationId = 2657;
						break;

					case GenericButton.ButtonPopupType.QuitRoom:
						translationId = 2672;
						break;

					default:
						Debug.LogError("No button popup type passed as parameter");
						break;
				}

				return LocalizationManager.Instance.GetLocalizedString(translationId);
			}

			/// <summary>
			/// Waits until the Animator is initialised before setting the trigger, so a freshly
			/// instantiated button still receives it.
			/// </summary>
			public void	PlayButtonAnimation(string triggerName, Animator buttonAnimator)
			{
				UIManager.Instance.WaitUntil(() => buttonAnimator.isInitialized, () => buttonAnimator.SetTrigger(triggerName));
			}
			
			/// <summary>
			/// Shows the loading view while the shop data loads. When the request settles, the
			/// loading view is hidden; once it is hidden, the shop is shown, or the error popup if
			/// the request failed.
			/// </summary>
			public void	ShowShopView()
			{
				ShowView( ControllerViewID.LoadingView);
				bool success = true;
				MasterNetManager.Instance.ProcessShopDatas( true )
										.Fail( delegate()
										{ 
												success = false;
										})
										.Finally( delegate()
										{
											Debug.Log("UIMananger: we are ready to open the SHOP");
											HideView( ControllerViewID.LoadingView, null, delegate(){
												if( success )
												{
													ShowView( ControllerViewID.ShopView );
												}
												else
												{
													MetaPopup metaPop = GetController<MetaPopup>( ControllerViewID.MetaPopup );
													string textToLocalize = LocalizationManager.Instance.GetLocalizedString( LocalizationManager.PP_ERROR_HOUSTON);
													metaPop.SetErrorPopup( textToLocalize);
													ShowView( metaPop);
												}
											});
										});
			}

			/// <summary>
			/// Cached out-tween duration of the common popup background; 0 means it has not been
			/// found yet.
			/// </summary>
			private	float	_popupCommumOutTime;

			/// <summary>
			/// Looks for the first Out tween on the background view's own Tweener. While none is
			/// found, the lookup repeats on every call.
			/// </summary>
			public float			GetPopupCommunViewOutAnimTime()
			{
				if( _popupCommumOutTime == 0 )
				{
					ControllerView contrView = GetController( ControllerViewID.PopUpsCommonView );
					Tweener tweener = contrView.GetComponent<Tweener>();
					if( tweener != null )
					{
						for( int i = 0; i < tweener.tweens.Length; ++i )
						{
							Tweener.Tween tween = tweener.tweens[i];
							if( tween.animController == AnimController.Out )
							{
								_popupCommumOutTime = tween.time;
								break;
							}
						}
					}
				}
				return _popupCommumOutTime;
			}

			//*******************
			#region EVENTS
			void _OnPlayerVIPUpdated(object roomVIP)
			{
				{		// the popup VIP is shared
					bool isRoomVIP = (bool) roomVIP;

					// A VIP change hides the expanded cover and reloads the coverflow data.
					HideView( ControllerViewID.CoverExpandView );
					CoverFlowView cfv = GetController<CoverFlowView>( ControllerViewID.CoverFlowView );
					if( cfv != null)
					{
						cfv.ReloadData( false );
					}
				}
			}

			/// <summary>
			/// Waits until the loading view and the coin regeneration popup are both hidden. It
			/// then broadcasts the wallet change and shows the coin close-up popup with the same
			/// values.
			/// </summary>
			public void SendCoinChangeEvents(int startValue, int endValue)
			{
				UIManager uim = UIManager.Instance;
				ControllerView loadingView = uim.GetController( ControllerViewID.LoadingView );
				ControllerView coinRegenPopup = uim.GetController( ControllerViewID.CoinRegenPopup );

				uim.WaitWhile(() => ((loadingView.State != ControllerView.ControllerState.Hidden)
					|| (coinRegenPopup.State != ControllerView.ControllerState.Hidden))
					, delegate
				{
					MonetizationView.CoinsAnimValues coinAnimValue = new MonetizationView.CoinsAnimValues(startValue, endValue, 0.4f);
					EventManager evMgr = EventManager.Instance;
					evMgr.SendEvent(EventSignal.UpdateWallet, coinAnimValue);

					CoinCloseUpPopUp coinCloseUp = GetController<CoinCloseUpPopUp>( ControllerViewID.CoinCloseUpPopUp );
					coinCloseUp.OnCoinsBought( coinAnimValue );
					ShowView( coinCloseUp );
				});
				
			}

			/// <summary>
			/// Runs once per manager lifetime, and only with no popup on top and both tracking and
			/// player data present; a negative session counter disables it. From the third session,
			/// a counter still at 0 jumps to 3; otherwise it grows by one, and it is saved on each
			/// run. The popup shows at 3, 6 and 12; for example, counter 5 becomes 6 and shows it.
			/// Returns true whenever the rules ran, shown or not.
			/// </summary>
			public bool		ShouldDisplayRateUsPP()
			{ 
				if( _ratePopupRulesProcessed )
				{
					return false;
				}

				UIManager uim = UIManager.Instance;
				if( uim.CurrentPopup != null )
				{
					return false;
				}

				DatasManager.TrackingInfo tracking = DNAManager.Instance.trackingInfo;
				DatasManager.PlayerSaveJSON player = DatasManager.Instance.playerSaveJson;
				if( tracking == null || player == null )
				{
					return false;
				}

				if( player.sessionCountRateUsPP < 0 )
				{
					return false;
				}

				if( tracking.sessionNb > 2 && player.sessionCountRateUsPP == 0 )
				{
					player.sessionCountRateUsPP = 3;
				}
				else
				{
					++player.sessionCountRateUsPP;
				}
				
				DatasManager.Instance.SavePlayerInfo();
				
				if( player.sessionCountRateUsPP == 3
				   || player.sessionCountRateUsPP == 6
				   || player.sessionCountRateUsPP == 12)
				{
					uim.ShowView( ControllerViewID.RateUsPopup );
				}

				_ratePopupRulesProcessed = true;
				return true;
			}

			/// <summary>
			/// With no popup on top and fewer coins than the song price, shows the coin
			/// regeneration popup in its not-enough mode and returns true. The popup is tracked as
			/// NoMoreCoinsPopup when displayAutomatic is set.
			/// </summary>
			public bool		ShouldDisplayNotEnoughtPP( bool displayAutomatic = false)
			{
				UIManager uim = UIManager.Instance;				

				// only main screen can display it
				if( uim.CurrentPopup != null )
				{
					return false;
				}

				if( AppCoreDatas.Instance.Coins < SongData.Instance.Price )
				{
					ControllerViewID viewID = ControllerViewID.CoinRegenPopup;
					CoinRegenPopup coinRegenPopup = uim.GetController<CoinRegenPopup>( viewID );
					coinRegenPopup.PopupType = CoinRegenPopup.PPType.NotEnough;
					string type = viewID.ToString();
					if( displayAutomatic )
					{
						type = "NoMoreCoinsPopup";
					}
					DNAManager.Instance.SendPopupAction( type, DNAManager.PopupActionType.OpenPopup);

					uim.ShowView( coinRegenPopup );
					return true;
				}

				return false;
			}
			#endregion

			#region NATIVE BACK TO BACKGROUND
			/// <summary>
			/// Moves the Android task to the background through the Unity player activity, without
			/// finishing the activity.
			/// </summary>
			void _MinimizeApp()
			{
				AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				AndroidJavaObject activity = activityClass.GetStatic<AndroidJavaObject>("currentActivity");
				if(activity != null)
				{
					activity.Call<bool>("moveTaskToBack", true);
				}
			}
			#endregion
			#endregion

			//******************
			#region FTUE TYPES
			[Serializable]
			public class FTUEStep
			{
				public string						name;
				public FTUEBackgroundView.ZoneType	zoneType;
				public bool							blockTouches;
				/// <summary>
				/// Name of the object, searched under the associated view, that zonePosition is
				/// relative to; empty means zonePosition is a world position.
				/// </summary>
				public string						rootObjectName;
				public Vector2						zonePosition;
				public bool							refObjScale;
				public Vector2						refObjScaleVector = new Vector2(1f, 1f);

				/// <summary>
				/// Field-by-field equality; the Vector2 fields use Unity's approximate ==.
				/// </summary>
				public bool Same( FTUEStep src )
				{
					return name == src.name
						&& zoneType == src.zoneType
						&& blockTouches == src.blockTouches
						&& rootObjectName == src.rootObjectName
						&& zonePosition == src.zonePosition
						&& refObjScale == src.refObjScale
						&& refObjScaleVector == src.refObjScaleVector;
				}
			}

			[Serializable]
			public class FTUEViewInfos
			{
				public FTUEID			id;
				public ControllerViewID	assocContrViewId;
				/// <summary>
				/// Lower values are tried first within a view's group.
				/// </summary>
				public int				priority;
				/// <summary>
				/// Seconds to wait before showing; 0 or less shows at once.
				/// </summary>
				public float			condShowTimeDelay;
				/// <summary>
				/// When true, the FTUE shows only after ManageLock(true).
				/// </summary>
				public bool				unlockedWithCode;
				/// <summary>
				/// When true, the FTUE is considered at most once per session.
				/// </summary>
				public bool				onlyOncePerSession;
				/// <summary>
				/// Number of triggers ignored before the first showing.
				/// </summary>
				public int				gapBeforeFist;
				public bool				stepsOpened;
				/// <summary>
				/// Not serialized with the asset; the manager restores it from the save data and
				/// writes it back.
				/// </summary>
				[NonSerialized]
				public int				trigCount;
				private bool			_trigThisSession;
				private bool			_unlocked;
				public List<FTUEStep>	ftuSteps = new List<FTUEStep>();
				/// <summary>
				/// How many times the FTUE shows after the gap, once every repetitionGap triggers.
				/// </summary>
				public int				repetitionCount = 1;
				public int				repetitionGap = 1;

				/// <summary>
				/// Checks the unlock and once-per-session rules first. Past them, the session flag
				/// is set and the trigger is counted whether or not it matches.
				/// </summary>
				public bool MustBeShowed()
				{
					if( unlockedWithCode && !_unlocked )
					{
						return false;
					}

					if( onlyOncePerSession && _trigThisSession )
					{
						return false;
					}

					_trigThisSession = true;
					bool match = _TriggerMatch( trigCount );
					trigCount++;
					return match;
				}

				public void ManageLock( bool unlocked )
				{
					_unlocked = unlocked;
				}

				/// <summary>
				/// After gapBeforeFist ignored triggers, matches every repetitionGap-th trigger up
				/// to repetitionCount times. For example, with gap 2, repetitionGap 3 and
				/// repetitionCount 2, triggers 0 and 1 fail and 2 matches. Triggers 3 and 4 fail, 5
				/// matches because 3/3 = 1 is not above 1, and 8 fails because 6/3 = 2 is.
				/// </summary>
				private bool _TriggerMatch( int triggerCount )
				{
					if( triggerCount < gapBeforeFist )
					{
						return false;
					}

					// Float division lets a partial gap, such as 1/3, pass the limit check, so
					// such a trigger fails only on the remainder.
					float countAfterGap = triggerCount - gapBeforeFist;
					if( countAfterGap / repetitionGap > repetitionCount - 1 )
					{
						return false;
					}

					return countAfterGap % repetitionGap == 0f;
				}

				/// <summary>
				/// Compares configuration, lock state and each step; trigger counts and the session
				/// flag are not part of it.
				/// </summary>
				public bool Same( FTUEViewInfos src )
				{
					return id == src.id
						&& assocContrViewId == src.assocContrViewId
						&& priority == src.priority
						&& condShowTimeDelay == src.condShowTimeDelay
						&& _unlocked == src._unlocked
						&& repetitionCount == src.repetitionCount
						&& gapBeforeFist == src.gapBeforeFist
						&& repetitionGap == src.repetitionGap
						&& _Equal( ftuSteps, src.ftuSteps );
				}

				/// <summary>
				/// Returns the step's zone in world space, converted from the reference object's
				/// local space when the step has one and taken as is otherwise.
				/// </summary>
				public Vector3 GetZoneWorldPosition( int step )
				{
					FTUEStep ftueStep = ftuSteps[step];
					GameObject refObj = Manager.GetFTUEStepRefObject( this, step );
					if( refObj != null )
					{
						return refObj.GetComponent<RectTransform>().TransformPoint( ftueStep.zonePosition );
					}
					return ftueStep.zonePosition;
				}

				/// <summary>
				/// Inverse of GetZoneWorldPosition: stores the position relative to the reference
				/// object when one exists.
				/// </summary>
				public void SetZonePosition( int step, Vector2 worldPos )
				{
					FTUEStep ftueStep = ftuSteps[step];
					GameObject refObj = Manager.GetFTUEStepRefObject( this, step );
					if( refObj != null )
					{
						ftueStep.zonePosition = refObj.transform.InverseTransformPoint( worldPos );
					}
					else
					{
						ftueStep.zonePosition = worldPos;
					}
				}

				/// <summary>
				/// The same reference or both null counts as equal and a single null does not;
				/// otherwise the counts and each step pair must match.
				/// </summary>
				private bool _Equal( List<FTUEStep> l1, List<FTUEStep> l2 )
				{
					if( l1 == l2 )
					{
						return true;
					}

					if( l1 == null || l2 == null )
					{
						return false;
					}

					int count = l1.Count;
					if( count != l2.Count )
					{
						return false;
					}

					for( int i = 0; i < count; ++i )
					{
						if( !l1[i].Same( l2[i] ) )
						{
							return false;
						}
					}
					return true;
				}
			}

			/// <summary>
			/// One name and token pair in the FTUE JSON strip table.
			/// </summary>
			public class FTUEStripData
			{
				public string name;
				public string strippedName;
			}

			/// <summary>
			/// Table-driven CRC-32 in the reflected form, shifting right and consuming each byte
			/// low bits first.
			/// </summary>
			public class Crc32
			{
				private uint[] table;

				/// <summary>
				/// Precomputes, for each byte value, the remainder after eight shift-and-xor
				/// rounds, so ComputeChecksum needs one table lookup per byte.
				/// </summary>
				public Crc32()
				{
					uint poly = 0xedb88320;
					table = new uint[256];
					uint temp = 0;
					for( uint i = 0; i < table.Length; ++i )
					{
						temp = i;
						for( int j = 8; j > 0; --j )
						{
							if( (temp & 1) == 1 )
							{
								temp = (temp >> 1) ^ poly;
							}
							else
							{
								temp >>= 1;
							}
						}
						table[i] = temp;
					}
				}

				/// <summary>
				/// Starts from all ones and inverts the result, so an empty array gives 0.
				/// </summary>
				public uint ComputeChecksum( byte[] bytes )
				{
					uint crc = 0xffffffff;
					for( int i = 0; i < bytes.Length; ++i )
					{
						byte index = (byte)((crc & 0xff) ^ bytes[i]);
						crc = (crc >> 8) ^ table[index];
					}
					return ~crc;
				}

				/// <summary>
				/// The byte order follows BitConverter, which uses the machine's endianness.
				/// </summary>
				public byte[] ComputeChecksumBytes( byte[] bytes )
				{
					return BitConverter.GetBytes( ComputeChecksum( bytes ) );
				}
			}

			/// <summary>
			/// Saved values are keyed by these names, so renaming or removing a member drops its
			/// saved value on load.
			/// </summary>
			[Serializable]
			public enum FTUECustomState
			{
				TU6Player = 0,
				Welcome,
				CoverflowLimit,
				Pairing,
				SongComplete,
				CoverflowUnlock,
				FreeSongNoCoins,
				FreeSongRotate,
				FreeSongRotationCRC,
				MultipleCoach,
				NbPlayedMap
			}

			[Serializable]
			public enum FTUEID
			{
				None = 0,
				CoverflowLimited = 10,
				FreeSongRotation = 20,
				FreeSongNoCoin = 30,
				MultipleCoach = 40
			}
			#endregion

		}
		#endregion
	}
}
