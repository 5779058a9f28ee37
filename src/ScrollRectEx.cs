/*
 * A ScrollRect that, at the start of each drag, either scrolls itself or forwards the begin, drag
 * and end events to matching handlers on every ancestor. It chooses the ancestors when the first
 * movement runs mainly along an axis it does not scroll.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using WelsaRix;

public class ScrollRectEx : ScrollRect
{
	/// <summary>
	/// Chosen in OnBeginDrag and reset in OnEndDrag, so one gesture goes to the same place from
	/// start to end.
	/// </summary>
	private bool routeToParent;
	private ScrollerItemController _scrollerItemController;

	protected override void Awake()
	{
		_scrollerItemController = GetComponent<ScrollerItemController>();
	}

	/// <summary>
	/// Walks from the direct parent up to the root, so several ancestors, and several components on
	/// one ancestor, can all receive the same event.
	/// </summary>
	void DoForParents<T>(Action<T> action) where T : IEventSystemHandler
	{
		for (Transform parent = transform.parent; parent != null; parent = parent.parent)
		{
			foreach (var component in parent.GetComponents<Component>())
			{
				if (component is T)
					action((T)(IEventSystemHandler)component);
			}
		}
	}

	public override void OnInitializePotentialDrag (PointerEventData eventData)
	{
		DoForParents<IInitializePotentialDragHandler>((parent)=>{ parent.OnInitializePotentialDrag(eventData); });
		base.OnInitializePotentialDrag(eventData);
	}

	public override void OnDrag(PointerEventData eventData)
	{		
		if (routeToParent)
			DoForParents<IDragHandler>((parent)=>{ parent.OnDrag(eventData); });
		else
			base.OnDrag(eventData);
	}

	public override void OnBeginDrag(PointerEventData eventData)
	{
		// Example: with a vertical-only rect and a delta of (5, 2), the drag goes to the parents;
		// equal components keep the drag here.
		if (!horizontal && Math.Abs(eventData.delta.x) > Math.Abs(eventData.delta.y))
			routeToParent = true;
		else if (!vertical && Math.Abs(eventData.delta.x) < Math.Abs(eventData.delta.y))
			routeToParent = true;
		else
			routeToParent = false;

		if (routeToParent)
			DoForParents<IBeginDragHandler>((parent)=>{ parent.OnBeginDrag(eventData); });
		else
		{
			EventManager.Instance.SendEvent(EventSignal.CoverflowBeginScrolling, false);
			base.OnBeginDrag(eventData);
		}
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		if (routeToParent)
			DoForParents<IEndDragHandler>((parent)=>{ parent.OnEndDrag(eventData); });
		else
		{
			EventManager.Instance.SendEvent(EventSignal.CoverflowEndScrolling, false);
			base.OnEndDrag(eventData);
		}

		routeToParent = false;
	}
}
