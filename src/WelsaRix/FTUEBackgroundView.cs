/*
 * Masks the screen around one highlighted zone during a tutorial step, leaving only that zone
 * visible and optionally touchable. UpdateZone picks the step's zone and sizes it, either around a
 * reference object scaled by the step's vector or from the zone sprite's aspect ratio, then
 * positions it. _SetPanels then stretches four blocker panels to fill the space above, below, left
 * and right of the zone. All sizes are canvas reference units, with height from the CanvasScaler
 * and width derived from the screen aspect. Queued FTUEExtraInfo overlays are parented into the
 * zone one at a time: the head is attached on each panel refresh and removed on hide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelsaRix {
public class FTUEBackgroundView : ControllerView
{
	[Serializable]
	public enum ZoneType {
		ZoneA = 0,
	}; 
	
	/// <summary>
	/// Kept between calls because _SetPanels re-reads _zone from it, so _SetZone must run first for
	/// the step's zone to be used.
	/// </summary>
	private ZoneType _zoneType;
	
	private RectTransform					_zone;

	private List<RectTransform>				_zones = new List<RectTransform>();
	
	private RectTransform					_blockTop;
	private RectTransform					_blockBottom;
	private RectTransform					_blockLeft;
	private RectTransform					_blockRight;
		
	private Canvas							_canvas;
	/// <summary>
	/// Only briefly the CanvasScaler value: _ComputeWidthRef replaces it with a width that matches
	/// the screen aspect.
	/// </summary>
	private float							_widthRef;
	private float							_heightRef;
	
	private float							_ratio;
	
	/// <summary>
	/// The head of the queue is the overlay currently shown; later entries wait until _OnPreHide
	/// dequeues it.
	/// </summary>
	private Queue<FTUEExtraInfo> 			_ftueExtraInfoObj = new Queue<FTUEExtraInfo>();
	
	private Canvas							_selfCanvas;
	
	 /// <summary>
	 /// Getter returns the head or null. While active, the setter enqueues only if the value
	 /// differs from the current head. While inactive, it clears the queue so the value becomes the
	 /// only entry.
	 /// </summary>
	 public FTUEExtraInfo FtueExtraInfoObj 
	 { 
     	     get 
		     { 
    	         if ( _ftueExtraInfoObj.Count>0 )
        	     { 
             	     return _ftueExtraInfoObj.Peek(); 
             	 } 
				 return null;
		     }  
             set 
			 {
				 if ( this.gameObject.activeSelf )
				 {
					FTUEExtraInfo currentPageInfo = FtueExtraInfoObj;
					if ( currentPageInfo != value )
						_ftueExtraInfoObj.Enqueue( value );
				 }
				 else
				 {
					_ftueExtraInfoObj.Clear();
					_ftueExtraInfoObj.Enqueue( value );
				 }
			 }
     } 
	
	protected override void _OnInitialize()
	{
		_id = ControllerViewID.FTUEBackgroundView;
		_type = ViewType.Module;
		
		_blockTop = base.transform.Find( "BlockTop" ).GetComponent<RectTransform>();
		_blockBottom = base.transform.Find( "BlockBottom" ).GetComponent<RectTransform>();
		_blockLeft = base.transform.Find( "BlockLeft" ).GetComponent<RectTransform>();
		_blockRight = base.transform.Find( "BlockRight" ).GetComponent<RectTransform>();
		
		// Each ZoneType name must name a child transform. List positions follow enum order, and
		// _SetZone indexes the list by casting the enum to int.
		foreach ( string zoneName in System.Enum.GetNames( typeof( ZoneType ) ) )
		{
			RectTransform zone = base.transform.Find( zoneName ).GetComponent<RectTransform>();
			_zones.Add( zone );
		}
		
		_selfCanvas = GetComponent<Canvas>();
		_canvas = UIManager.Instance.CanvasRoot.GetComponentInParent<Canvas>();
		CanvasScaler canvasScaler = _canvas.GetComponent<CanvasScaler>();
		_widthRef = canvasScaler.referenceResolution.x;
		_heightRef = canvasScaler.referenceResolution.y;
		
		// Must run after _heightRef is read, since the width is derived from it.
		_ComputeWidthRef();
	}
	
	protected override void _OnPreShow( ControllerView contrViewToHide )
	{	
		ForceFullScreen();
		_SetPanels();
		_LogPanel( _zone );
	}
	
	/// <summary>
	/// Returns the current overlay and dequeues it, so the next show attaches the next queued
	/// overlay, if any.
	/// </summary>
	protected override void _OnPreHide( ControllerView contrViewToShow )
	{
		FTUEExtraInfo currentPageInfo = FtueExtraInfoObj;
		if ( currentPageInfo != null )
		{
			currentPageInfo.MoveBack();
			_ftueExtraInfoObj.Dequeue();
		}
	}
	
	public void UpdateZone( ControllerView.Manager.FTUEViewInfos ftueViewInfos, int ftueStepIndex )
	{
		ControllerView.Manager.FTUEStep ftueStep = ftueViewInfos.ftuSteps[ ftueStepIndex ];
		
		_SetZone( ftueViewInfos, ftueStepIndex );
		
		// For these three tutorials the zone is centred on the cover-flow row of the chosen
		// category instead of the step's stored world position.
		bool freeSongShowCase = ( ftueViewInfos.id == ControllerView.Manager.FTUEID.CoverflowLimited );
		if ( freeSongShowCase || 
			 ftueViewInfos.id == ControllerView.Manager.FTUEID.FreeSongNoCoin ||
			 ftueViewInfos.id == ControllerView.Manager.FTUEID.FreeSongRotation )
		{
			CoverFlowView coverFlowView = UIManager.Instance.GetController<CoverFlowView>( ControllerViewID.CoverFlowView );
			string catIdFtue = freeSongShowCase ? AppCoreDatas.Instance.FTUE_CATEGORY_ID : SongData.Instance.GetAnyFreeSongCat();
			RectTransform rowRectTransform = coverFlowView.GetRowRectTransform( catIdFtue );
			this._zone.position = rowRectTransform.position;
		}
		else
		{
			this._zone.position = ftueViewInfos.GetZoneWorldPosition( ftueStepIndex );
		}
		
		// Whether the zone's Image catches raycasts follows the step's blockTouches flag.
		this._zone.GetComponent<Image>().raycastTarget = ftueStep.blockTouches;
		
		_SetPanels();
	}
	
	private void _SetZone( ControllerView.Manager.FTUEViewInfos ftueViewInfos, int ftueStepIndex )
	{
		int nbZone = this._zones.Count;
		// All zones are hidden first so only the step's zone stays active.
		for ( int i = 0; i < nbZone; i ++ )
		{
			RectTransform zone = _zones[ i ];
			zone.gameObject.SetActive( false );
		}
		
		ControllerView.Manager.FTUEStep ftueStep = ftueViewInfos.ftuSteps[ ftueStepIndex ];
		
		this._zoneType = ftueStep.zoneType;
		this._zone = _zones[ (int)ftueStep.zoneType ];
		this._zone.gameObject.SetActive( true );
		
		_ResizeZone( ftueViewInfos, ftueStepIndex );
	}
	
	
	private void _ResizeZone( ControllerView.Manager.FTUEViewInfos ftueViewInfos, int ftueStepIndex )
	{
		ControllerView.Manager.FTUEStep ftueStep = ftueViewInfos.ftuSteps[ ftueStepIndex ];
		
		Image zoneImage = this._zone.GetComponent<Image>();
		if ( zoneImage == null )
		{
			Debug.LogError( "FTUEBackgroundView: Zone \"" + this._zone.name + "\" miss an Image component" );
			return;
		}
		
		// Insets of the zone from its parent's edges. hZoneToDisplay and wZoneToDisplay are the
		// space left between them.
		float top = GetTop( _zone );
		float bottom = GetBottom( _zone );
		float left = GetLeft( _zone );
		float right = GetRight( _zone );

		float hZoneToDisplay = _heightRef - top - bottom;
		float wZoneToDisplay = _widthRef - left - right;
		
		if ( ftueStep.refObjScale )
		{
			GameObject refObject = ControllerView.Manager.GetFTUEStepRefObject( ftueViewInfos, ftueStepIndex );
			if ( refObject != null )
			{
				RectTransform refRectTransform;
				
				bool freeSongShowCase = ( ftueViewInfos.id == ControllerView.Manager.FTUEID.CoverflowLimited );
				if ( freeSongShowCase || 
					 ftueViewInfos.id == ControllerView.Manager.FTUEID.FreeSongNoCoin ||
					 ftueViewInfos.id == ControllerView.Manager.FTUEID.FreeSongRotation )
				{
					CoverFlowView coverFlowView = UIManager.Instance.GetController<CoverFlowView>( ControllerViewID.CoverFlowView );
					string catIdFtue = freeSongShowCase ? AppCoreDatas.Instance.FTUE_CATEGORY_ID : SongData.Instance.GetAnyFreeSongCat();
					refRectTransform = coverFlowView.GetRowRectTransform( catIdFtue );
				}
				else
				{
					refRectTransform = refObject.GetComponent<RectTransform>();
				}
				
				if ( refRectTransform != null )
				{
					float refObjWidth = refRectTransform.rect.width;
					float refObjHeight = refRectTransform.rect.height;
					
					float wRefObjectTarget = refObjWidth * ftueStep.refObjScaleVector.x;
					float hRefObjectTarget = refObjHeight * ftueStep.refObjScaleVector.y;
					
					// Offsets are added to every inset, so the zone shrinks around its own centre.
					// With wZoneToDisplay 1000 and a target width of 300, hOffset is 350 and the
					// zone ends 300 wide.
					float hOffset = ( wZoneToDisplay - wRefObjectTarget ) / 2f;
					float vOffset = ( hZoneToDisplay - hRefObjectTarget ) / 2f;
										
					float topTarget = top + vOffset;
					float bottomTarget = bottom + vOffset;
					float leftTarget = left + hOffset;
					float rightTarget = right + hOffset;
					
					_SetPanel( this._zone, topTarget, bottomTarget, leftTarget, rightTarget );
					// Returning here skips the sprite-ratio sizing below.
					return;
				}
			}
		}
		
		// By default
		float zoneRatio = zoneImage.sprite.rect.width / zoneImage.sprite.rect.height;
		// Keeps the height and takes the width from the sprite ratio. With height 800 and a
		// 200x100 sprite, wZone is 1600. With wZoneToDisplay 1000, wOffset is -300, so the side
		// insets shrink and the zone widens.
		float wZone = hZoneToDisplay*zoneRatio;
		float wOffset = ( wZoneToDisplay - wZone ) / 2f;
		
		float topTarget2 = top;
		float bottomTarget2 = bottom;
		float leftTarget2 = left + wOffset;
		float rightTarget2 = right + wOffset;
		
		_SetPanel( this._zone, topTarget2, bottomTarget2, leftTarget2, rightTarget2 );
	}
	
	/// <summary>
	/// Each blocker covers one side of the zone. With _heightRef 1920 and zone top 500, the top
	/// blocker's bottom inset is 1420, leaving it 500 tall. The left and right blockers span only
	/// between the zone's top and bottom.
	/// </summary>
	private void _SetPanels()
	{
		_zone = _zones[ (int)_zoneType ];
		float top = GetTop( _zone );
		float bottom = GetBottom( _zone );
		float left = GetLeft( _zone );
		float right = GetRight( _zone );
		
		_SetPanel( _blockTop, 0f, _heightRef - top, 0f, 0f );
		_SetPanel( _blockBottom, _heightRef - bottom, 0f, 0f, 0f );
		_SetPanel( _blockLeft, top, bottom, 0f, _widthRef - left  );
		_SetPanel( _blockRight, top, bottom, _widthRef - right, 0f );
		
		AttachExtraInfo();
	}
	
	/// <summary>
	/// Sets insets from the parent's edges. offsetMax is negated, and the Get* helpers undo that.
	/// </summary>
	private void _SetPanel( RectTransform panel, float top, float bottom, float left, float right )
	{
		panel.offsetMin = new Vector2( left, bottom );
		panel.offsetMax = new Vector2( -right, -top );
	}
	
	private void _ComputeWidthRef()
	{
		float w = (float)Screen.width;
		float h = (float)Screen.height;
		
		// With a 1080x2340 screen and _heightRef 1920, the ratio is about 0.4615 and _widthRef is
		// about 886.
		this._ratio = w / h;
		
		this._widthRef = this._ratio * _heightRef;
	}
	
	private float GetTop( RectTransform panel )
	{
		return -panel.offsetMax.y;
	}
	
	private float GetBottom( RectTransform panel )
	{
		return panel.offsetMin.y;
	}

	private float GetLeft( RectTransform panel )
	{
		return panel.offsetMin.x;
	}
	
	private float GetRight( RectTransform panel )
	{
		return -panel.offsetMax.x;
	}
	
	/// <summary>
	/// Runs on every panel refresh, re-parenting the head overlay into the current zone and sorting
	/// its Canvas one above this view's.
	/// </summary>
	public void AttachExtraInfo()
	{
		FTUEExtraInfo currentPageInfo = FtueExtraInfoObj;
		if ( currentPageInfo == null )
		{
			return;
		}
		
		GameObject newgameObject = currentPageInfo.gameObject;
		BasicFunc.SetParent( newgameObject, this._zone.gameObject );

		Canvas canvas = newgameObject.GetComponent<Canvas>();
		canvas.sortingOrder = _selfCanvas.sortingOrder + 1;

		newgameObject.SetActive( true );
	}
	
	private void _LogPanel( RectTransform panel )
	{
		Debug.Log ( panel.name + "-> Left " + GetLeft( panel ) + " Right " + GetRight( panel ) + " Top " + GetTop( panel ) + " Bottom " + GetBottom( panel ) );
		Debug.Log ( panel.name + "-> w: " + panel.rect.width + " h: " + panel.rect.height );
		
		Image image = panel.GetComponent<Image>();
		Debug.Log ( panel.name + "-> w2: " + image.sprite.rect.width + " h2: " + image.sprite.rect.height );
	}
}
}
