/*
 * A ScrollRect that passes drag input on to the first ancestor of its CoverExpandView's attached
 * item that handles the same drag event. Awake caches the CoverExpandView on the same object, and
 * each drag callback calls only the first matching component. Only the potential-drag callback
 * also runs ScrollRect's own handling, so this rect does not scroll on drag itself.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CustomScrollParent : ScrollRect
{
    WelsaRix.CoverExpandView _coverExpandView;

    protected override void Awake()
    {
        _coverExpandView = GetComponent<WelsaRix.CoverExpandView>();
    }

    void DoForFirstEventParent<T>(System.Action<T> action) where T : class, IEventSystemHandler
    {
        if (_coverExpandView == null)
        {
            Debug.LogError("This script works only on the CoverExpandView object");
            return;
        }
        // The walk starts at the attached item's parent, so the item itself is skipped. It checks
        // every component on each transform upward and stops after the first one that implements
        // T. When no ancestor has one, nothing is called.
        for (Transform trParent = _coverExpandView.ChooseSongItemAttached.parent; trParent != null; trParent = trParent.parent)
        {
            Component[] compParent = trParent.GetComponents<UnityEngine.Component>();
            foreach (Component comp in compParent)
            {
                T iParent = comp as T;
                if (iParent != null)
                {
                    action(iParent);
                    return;
                }
            }
        }
    }

    public override void OnInitializePotentialDrag(PointerEventData eventData)
    {
        DoForFirstEventParent<IInitializePotentialDragHandler>(parent=> { parent.OnInitializePotentialDrag(eventData); });
        base.OnInitializePotentialDrag(eventData);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        DoForFirstEventParent<IDragHandler>(parent => { parent.OnDrag(eventData); });
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        DoForFirstEventParent<IBeginDragHandler>(parent => { parent.OnBeginDrag(eventData); });
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        DoForFirstEventParent<IEndDragHandler>(parent => { parent.OnEndDrag(eventData); });
    }
}
