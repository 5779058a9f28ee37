// Stand-in for the EnhancedScroller plug-in (EnhancedUI.EnhancedScroller): a plain working scroller
// written for this build from how src/ calls it, not the plug-in's code. It asks its delegate for the
// number of cells, their sizes and their views, reuses views made from the same prefab, and lays the
// views out one after the other in a content object. There is no real viewport to cull against, so
// every cell has an active view (the `screen` command lists them all).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedUI.EnhancedScroller
{
    [RequireComponent(typeof(ScrollRect))]
    public class EnhancedScroller : MonoBehaviour
    {
        public enum TweenType { immediate, linear, easeInQuad, easeOutQuad, easeInOutQuad }

        public enum ScrollDirectionEnum { Vertical, Horizontal }

        /// <summary>
        /// The axis, as scene data would set it. It is used only when neither the content's layout
        /// group nor the ScrollRect (exactly one of horizontal/vertical) tells the axis.
        /// </summary>
        public ScrollDirectionEnum scrollDirection;

        // The content (the ScrollRect's, or a "Container" child made first), a holder of recycled views.
        // The content's children are: first padder, the cell views in data order, last padder, as
        // the plug-in lays them out; with every cell active the padders stay empty and inactive.
        private RectTransform _content;
        private RectTransform _recycledHolder;
        private RectTransform _firstPadder;
        private RectTransform _lastPadder;
        private bool _horizontal;
        private List<EnhancedScrollerCellView> _activeViews = new List<EnhancedScrollerCellView>();
        private List<EnhancedScrollerCellView> _recycledViews = new List<EnhancedScrollerCellView>();
        // Sizes from the delegate; starts and extents as laid out. Arrays are replaced, never changed
        // in place, so a scroller cloned with its prefab shares nothing with it.
        private float[] _sizes = new float[0];
        private float[] _starts = new float[0];
        private float[] _extents = new float[0];
        private float _contentSize;
        private Coroutine _jump;

        public IEnhancedScrollerDelegate Delegate { get; set; }

        /// <summary>The scroll speed of the ScrollRect beside the scroller.</summary>
        public Vector2 Velocity
        {
            get
            {
                ScrollRect scrollRect = GetComponent<ScrollRect>();
                return scrollRect != null ? scrollRect.velocity : Vector2.zero;
            }
        }

        /// <summary>First cell under the viewport (the scroller's own rect) at the current scroll position.</summary>
        public int StartCellViewIndex
        {
            get
            {
                float position = ScrollPosition;
                for (int i = 0; i < _starts.Length; i++) { if (_starts[i] + _extents[i] > position) { return i; } }
                return Math.Max(0, _starts.Length - 1);
            }
        }

        /// <summary>Last cell under the viewport at the current scroll position (-1 with no cells).</summary>
        public int EndCellViewIndex
        {
            get
            {
                float end = ScrollPosition + ViewportSize;
                for (int i = _starts.Length - 1; i >= 0; i--) { if (_starts[i] < end) { return i; } }
                return _starts.Length == 0 ? -1 : 0;
            }
        }

        private void Awake() { EnsureContent(); }

        // Picks up size changes made to the views' LayoutElements (stretch tweens), as the layout group would.
        private void LateUpdate()
        {
            if (_activeViews.Count > 0) { Layout(); }
        }

        /// <summary>Asks the delegate for everything again and scrolls to the factor (0: start, 1: end).</summary>
        public void ReloadData(float scrollPositionFactor = 0f)
        {
            EnsureContent();
            foreach (EnhancedScrollerCellView view in _activeViews.ToArray()) { Recycle(view); }
            _activeViews.Clear();
            int count = Delegate == null ? 0 : Delegate.GetNumberOfCells(this);
            float[] sizes = new float[count];
            for (int i = 0; i < count; i++) { sizes[i] = Delegate.GetCellViewSize(this, i); }
            _sizes = sizes;
            for (int i = 0; i < count; i++)
            {
                EnhancedScrollerCellView view = Delegate.GetCellView(this, i, i);
                if (view != null) { Place(view, i); }
            }
            _firstPadder.SetAsFirstSibling();
            foreach (EnhancedScrollerCellView view in _activeViews) { view.transform.SetAsLastSibling(); }
            _lastPadder.SetAsLastSibling();
            Layout();
            ScrollPosition = Mathf.Clamp01(scrollPositionFactor) * MaxScrollPosition;
        }

        /// <summary>Calls RefreshCellView on every active view.</summary>
        public void RefreshActiveCellViews()
        {
            foreach (EnhancedScrollerCellView view in _activeViews.ToArray())
            {
                if (view) { view.RefreshCellView(); }
            }
        }

        /// <summary>A view made from the prefab: a recycled one when there is one, else a new copy. It is active and under the content.</summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            EnsureContent();
            int key = cellPrefab.GetInstanceID();
            EnhancedScrollerCellView view = _recycledViews.Find(v => v && v.PrefabId == key);
            if (view != null) { _recycledViews.Remove(view); }
            else
            {
                view = Instantiate(cellPrefab, _content);
                view.PrefabId = key;
            }
            view.transform.SetParent(_content, false);
            view.gameObject.SetActive(true);
            return view;
        }

        /// <summary>
        /// Scrolls so that the point cellOffset (0..1) along the cell sits at scrollerOffset (0..1)
        /// along the viewport, clamped to the content; with useSpacing the cell counts half the
        /// spacing on each side. A tween runs as a coroutine of the scroller (StopAllCoroutines ends
        /// it without jumpComplete); immediate or a zero time jumps at once.
        /// </summary>
        public void JumpToDataIndex(int dataIndex, float scrollerOffset = 0f, float cellOffset = 0f, bool useSpacing = true,
            TweenType tweenType = TweenType.immediate, float tweenTime = 0f, Action jumpComplete = null)
        {
            EnsureContent();
            float target = 0f;
            if (_starts.Length > 0)
            {
                int i = Mathf.Clamp(dataIndex, 0, _starts.Length - 1);
                float spacing = useSpacing ? Spacing : 0f;
                target = _starts[i] - spacing / 2f + cellOffset * (_extents[i] + spacing) - scrollerOffset * ViewportSize;
            }
            target = Mathf.Clamp(target, 0f, MaxScrollPosition);
            if (_jump != null) { StopCoroutine(_jump); _jump = null; }
            if (tweenType == TweenType.immediate || tweenTime <= 0f || !isActiveAndEnabled)
            {
                ScrollPosition = target;
                if (jumpComplete != null) { jumpComplete(); }
                return;
            }
            _jump = StartCoroutine(Jump(ScrollPosition, target, tweenType, tweenTime, jumpComplete));
        }

        /// <summary>
        /// This project's addition. firstElement is the LayoutElement of the first cell (data index 0,
        /// the row's leading blank); while a row item is stretched (selected) it gives up offset.x of
        /// its firstElementSize so the growing item stays centred, and gets it back when deselected.
        /// A null firstElement is taken from the active view of data index 0. offset.y is not used.
        /// </summary>
        public void SetPadders(Vector2 offset, ref LayoutElement firstElement, float firstElementSize, bool selected)
        {
            if (firstElement == null)
            {
                EnhancedScrollerCellView first = _activeViews.Find(v => v && v.DataIndex == 0);
                firstElement = first != null ? first.GetComponent<LayoutElement>() : null;
                if (firstElement == null) { return; }
            }
            float size = Mathf.Max(0f, selected ? firstElementSize - offset.x : firstElementSize);
            if (_horizontal) { firstElement.minWidth = size; } else { firstElement.minHeight = size; }
            if (_content != null) { Layout(); }
        }

        // ---- helpers ----

        // Scroll distance from the content's start: content.x = -position (horizontal), content.y = position (vertical).
        private float ScrollPosition
        {
            get { return _content == null ? 0f : _horizontal ? -_content.anchoredPosition.x : _content.anchoredPosition.y; }
            set
            {
                if (_content == null) { return; }
                Vector2 p = _content.anchoredPosition;
                _content.anchoredPosition = _horizontal ? new Vector2(-value, p.y) : new Vector2(p.x, value);
            }
        }

        private float ViewportSize
        {
            get { Vector2 size = ((RectTransform)transform).sizeDelta; return _horizontal ? size.x : size.y; }
        }

        private float MaxScrollPosition { get { return Mathf.Max(0f, _contentSize - ViewportSize); } }

        private HorizontalOrVerticalLayoutGroup Group { get { return _content.GetComponent<HorizontalOrVerticalLayoutGroup>(); } }

        private float Spacing { get { HorizontalOrVerticalLayoutGroup g = Group; return g != null ? g.spacing : 0f; } }

        private IEnumerator Jump(float from, float to, TweenType tweenType, float time, Action jumpComplete)
        {
            for (float elapsed = 0f; elapsed < time;)
            {
                yield return null;
                elapsed += Time.unscaledDeltaTime;
                float t = Mathf.Clamp01(elapsed / time);
                switch (tweenType)
                {
                    case TweenType.easeInQuad: t = t * t; break;
                    case TweenType.easeOutQuad: t = t * (2f - t); break;
                    case TweenType.easeInOutQuad: t = t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t); break;
                }
                ScrollPosition = from + (to - from) * t;
            }
            _jump = null;
            if (jumpComplete != null) { jumpComplete(); }
        }

        private void EnsureContent()
        {
            if (_content != null) { return; }
            ScrollRect scrollRect = GetComponent<ScrollRect>();
            _content = scrollRect != null ? scrollRect.content : null;
            if (_content == null)
            {
                _content = NewChild("Container", transform);
                _content.SetAsFirstSibling();
                if (scrollRect != null) { scrollRect.content = _content; }
            }
            if (_content.GetComponent<HorizontalLayoutGroup>() != null) { _horizontal = true; }
            else if (_content.GetComponent<VerticalLayoutGroup>() != null) { _horizontal = false; }
            else if (scrollRect != null && scrollRect.horizontal != scrollRect.vertical) { _horizontal = scrollRect.horizontal; }
            else { _horizontal = scrollDirection == ScrollDirectionEnum.Horizontal; }
            if (Group == null)
            {
                if (_horizontal) { _content.gameObject.AddComponent<HorizontalLayoutGroup>(); }
                else { _content.gameObject.AddComponent<VerticalLayoutGroup>(); }
            }
            if (scrollRect != null) { scrollRect.horizontal = _horizontal; scrollRect.vertical = !_horizontal; }
            _firstPadder = NewChild("First Padder", _content);
            _firstPadder.SetAsFirstSibling();
            _lastPadder = NewChild("Last Padder", _content);
            _firstPadder.gameObject.SetActive(false);
            _lastPadder.gameObject.SetActive(false);
            _recycledHolder = NewChild("Recycled Cells", transform);
        }

        private static RectTransform NewChild(string name, Transform parent)
        {
            RectTransform child = (RectTransform)new GameObject(name).transform;
            child.SetParent(parent, false);
            return child;
        }

        // A placed view is named after its data index ("Cell 3"), so each cell has its own path.
        private void Place(EnhancedScrollerCellView view, int dataIndex)
        {
            view.DataIndex = dataIndex;
            view.name = "Cell " + dataIndex;
            if (view.transform.parent != _content) { view.transform.SetParent(_content, false); }
            if (!view.gameObject.activeSelf) { view.gameObject.SetActive(true); }
            LayoutElement element = view.GetComponent<LayoutElement>();
            if (element == null) { element = view.gameObject.AddComponent<LayoutElement>(); }
            if (_horizontal) { element.minWidth = _sizes[dataIndex]; } else { element.minHeight = _sizes[dataIndex]; }
            _activeViews.Remove(view);
            _activeViews.Add(view);
        }

        private void Recycle(EnhancedScrollerCellView view)
        {
            if (!view) { return; }
            view.gameObject.SetActive(false);
            view.transform.SetParent(_recycledHolder, false);
            if (view.PrefabId != 0 && !_recycledViews.Contains(view)) { _recycledViews.Add(view); }
        }

        // Lays the active views out one after the other (padding, size from the view's LayoutElement,
        // spacing), each placed by its centre relative to the viewport's centre, and sizes the content.
        private void Layout()
        {
            HorizontalOrVerticalLayoutGroup group = Group;
            float spacing = group != null ? group.spacing : 0f;
            RectOffset padding = group != null ? group.padding : new RectOffset();
            float viewport = ViewportSize;
            float position = _horizontal ? padding.left : padding.top;
            float[] starts = new float[_sizes.Length];
            float[] extents = (float[])_sizes.Clone();
            _activeViews.RemoveAll(v => !v);
            foreach (EnhancedScrollerCellView view in _activeViews)
            {
                int i = view.DataIndex;
                if (i < 0 || i >= extents.Length) { continue; }
                LayoutElement element = view.GetComponent<LayoutElement>();
                float own = element == null ? -1f : _horizontal ? element.minWidth : element.minHeight;
                float size = own >= 0f ? own : _sizes[i];
                RectTransform rect = (RectTransform)view.transform;
                Vector2 d = rect.sizeDelta;
                rect.sizeDelta = _horizontal ? new Vector2(size, d.y) : new Vector2(d.x, size);
                float centre = position + size / 2f - viewport / 2f;
                rect.anchoredPosition = _horizontal ? new Vector2(centre, 0f) : new Vector2(0f, -centre);
                starts[i] = position;
                extents[i] = size;
                position += size + spacing;
            }
            if (_activeViews.Count > 0) { position -= spacing; }
            _contentSize = position + (_horizontal ? padding.right : padding.bottom);
            _starts = starts;
            _extents = extents;
            Vector2 own2 = ((RectTransform)transform).sizeDelta;
            _content.sizeDelta = _horizontal ? new Vector2(_contentSize, own2.y) : new Vector2(own2.x, _contentSize);
        }
    }
}
