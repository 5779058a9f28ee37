// Stand-in for UnityEngine.UI: the components hold their values and raise their events for real
// (Button.onClick, Toggle and Slider onValueChanged, InputField edits); nothing is drawn. A
// Graphic builds its mesh as plain vertices so mesh effects can work on them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface IMeshModifier
    {
        void ModifyMesh(Mesh mesh);
        void ModifyMesh(VertexHelper verts);
    }

    public interface ILayoutElement { }
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutGroup : ILayoutController { }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector2 uv0, uv1, uv2, uv3;
        public static UIVertex simpleVert { get { return new UIVertex { color = new Color32(255, 255, 255, 255), normal = Vector3.back }; } }
    }

    /// <summary>Vertices and triangles of one graphic, as the engine's helper keeps them.</summary>
    public class VertexHelper : IDisposable
    {
        private readonly List<UIVertex> _verts = new List<UIVertex>();
        private readonly List<int> _indices = new List<int>();

        public VertexHelper() { }

        public VertexHelper(Mesh m)
        {
            for (int i = 0; i < m.vertices.Length; i++)
            {
                // Only position and color are copied; Unity also carries over normals, tangents
                // and UV channels.
                _verts.Add(new UIVertex { position = m.vertices[i], color = i < m.colors32.Length ? m.colors32[i] : new Color32(255, 255, 255, 255) });
            }
            _indices.AddRange(m.triangles);
        }

        public int currentVertCount { get { return _verts.Count; } }
        public int currentIndexCount { get { return _indices.Count; } }
        public void Clear() { _verts.Clear(); _indices.Clear(); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = _verts[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { _verts[i] = vertex; }
        public void AddVert(UIVertex v) { _verts.Add(v); }
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) { _verts.Add(new UIVertex { position = position, color = color, uv0 = uv0 }); }
        public void AddTriangle(int idx0, int idx1, int idx2) { _indices.Add(idx0); _indices.Add(idx1); _indices.Add(idx2); }

        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = _verts.Count;
            _verts.AddRange(verts.Take(4));
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }

        public void AddUIVertexStream(List<UIVertex> verts, List<int> indices) { int start = _verts.Count; _verts.AddRange(verts); _indices.AddRange(indices.Select(i => i + start)); }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            int start = _verts.Count;
            _verts.AddRange(verts);
            for (int i = 0; i < verts.Count; i++) { _indices.Add(start + i); }
        }

        /// <summary>The triangle stream: one vertex per triangle corner.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            stream.AddRange(_indices.Select(i => _verts[i]));
        }

        public void FillMesh(Mesh mesh)
        {
            // Only positions, colors and triangles reach the mesh; Unity also writes UVs, normals
            // and tangents.
            mesh.vertices = _verts.Select(v => v.position).ToArray();
            mesh.colors32 = _verts.Select(v => v.color).ToArray();
            mesh.triangles = _indices.ToArray();
        }

        public void Dispose() { }
    }

    public abstract class Graphic : UIBehaviour
    {
        private Color _color = Color.white;
        protected bool useLegacyMeshGeneration { get; set; } = true;
        public Color color { get { return _color; } set { _color = value; SetVerticesDirty(); } }
        public bool raycastTarget { get; set; } = true;
        public virtual Material material { get; set; }
        public virtual Material materialForRendering { get { return material; } }
        public virtual Texture mainTexture { get { return null; } }
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        public UnityEngine.CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); } }
        /// <summary>
        /// Each call gives a new material with no shader, unlike Unity, which returns a shared
        /// default UI material.
        /// </summary>
        public static Material defaultGraphicMaterial { get { return new Material((Shader)null); } }
        /// <summary>
        /// This is the sibling index here; in Unity depth is the graphic's draw order within the
        /// canvas.
        /// </summary>
        public int depth { get { return transform.GetSiblingIndex(); } }

        /// <summary>The mesh as the engine would draw it: the graphic's own vertices, then each mesh effect on the object.</summary>
        public VertexHelper BuildMesh()
        {
            VertexHelper vh = new VertexHelper();
            OnPopulateMesh(vh);
            foreach (IMeshModifier m in GetComponents<IMeshModifier>())
            {
                if (!(m is Behaviour b) || b.enabled) { m.ModifyMesh(vh); }
            }
            return vh;
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = rectTransform.rect;
            AddQuad(vh, r, color);
        }

        internal static void AddQuad(VertexHelper vh, Rect r, Color32 c)
        {
            int start = vh.currentVertCount;
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0, 0));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1, 0));
            vh.AddTriangle(start, start + 1, start + 2);
            vh.AddTriangle(start + 2, start + 3, start);
        }

        /// <summary>
        /// Nothing is rebuilt here; in Unity these mark the graphic for the next canvas update.
        /// </summary>
        public virtual void SetAllDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetLayoutDirty() { }
        public virtual void Rebuild(CanvasUpdate update) { }
        /// <summary>
        /// Sets the graphic's color alpha at once; Unity fades the CanvasRenderer over the duration
        /// and leaves color untouched.
        /// </summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { Color c = _color; c.a = alpha; _color = c; }
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { _color = targetColor; }
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) { return raycastTarget; }
    }

    public enum CanvasUpdate { Prelayout, Layout, PostLayout, PreRender, LatePreRender }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public class Text : MaskableGraphic, ILayoutElement
    {
        private string _text = string.Empty;
        public virtual string text { get { return _text; } set { _text = value ?? string.Empty; SetVerticesDirty(); } }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; }
        public int resizeTextMaxSize { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        /// <summary>
        /// Estimates half the font size per character; Unity measures the font's glyphs.
        /// </summary>
        public float preferredWidth { get { return _text.Length * fontSize * 0.5f; } }
        public float preferredHeight { get { return (_text.Count(c => c == '\n') + 1) * fontSize * lineSpacing; } }

        /// <summary>One quad per visible character, laid out on a line from the left of the rect.</summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = rectTransform.rect;
            // Font, alignment, wrapping and rich-text tags are ignored; each character, tag
            // characters included, takes a fixed-width cell.
            float w = fontSize * 0.5f, x = r.xMin, y = r.yMax - fontSize;
            foreach (char c in _text)
            {
                if (c == '\n') { x = r.xMin; y -= fontSize * lineSpacing; continue; }
                if (!char.IsWhiteSpace(c)) { AddQuad(vh, new Rect(x, y, w, fontSize), color); }
                x += w;
            }
        }
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public Sprite sprite { get; set; }
        /// <summary>
        /// Aliases sprite, unlike Unity, where the override is kept separately and setting it
        /// leaves sprite unchanged.
        /// </summary>
        public Sprite overrideSprite { get { return sprite; } set { sprite = value; } }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; }
        public float fillAmount { get; set; } = 1f;
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public bool preserveAspect { get; set; }
        public override Texture mainTexture { get { return sprite != null ? sprite.texture : null; } }
        public void SetNativeSize() { if (sprite != null) { rectTransform.sizeDelta = sprite.rect.size; } }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
        public override Texture mainTexture { get { return texture; } }
        public void SetNativeSize() { if (texture != null) { rectTransform.sizeDelta = new Vector2(texture.width, texture.height); } }
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock { get { return new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.gray, disabledColor = Color.gray, colorMultiplier = 1, fadeDuration = 0.1f }; } }
    }

    public class AnimationTriggers
    {
        public string normalTrigger { get; set; } = "Normal";
        public string highlightedTrigger { get; set; } = "Highlighted";
        public string pressedTrigger { get; set; } = "Pressed";
        public string disabledTrigger { get; set; } = "Disabled";
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public AnimationTriggers animationTriggers { get; set; } = new AnimationTriggers();
        public Animator animator { get { return GetComponent<Animator>(); } }
        /// <summary>
        /// Here every CanvasGroup above must be interactable or ignore its parents; Unity skips
        /// disabled groups and stops at the first group that ignores its parents, and a
        /// non-interactable group still blocks there even if it ignores its parents.
        /// </summary>
        public virtual bool IsInteractable() { return interactable && isActiveAndEnabled && (GetComponentsInParent<CanvasGroup>().All(g => g.interactable || g.ignoreParentGroups)); }
        public virtual void Select() { if (EventSystem.current != null) { EventSystem.current.SetSelectedGameObject(gameObject); } }
        /// <summary>
        /// Empty, so no color tint, sprite swap or animation transition reaches the target graphic,
        /// as it would in Unity.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // The pressed mouse button is not checked; Unity responds only to the left button.
            if (IsInteractable()) { onClick.Invoke(); }
        }

        public virtual void OnSubmit(BaseEventData eventData) { if (IsInteractable()) { onClick.Invoke(); } }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public enum ToggleTransition { None, Fade }

        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        private bool _isOn;
        private ToggleGroup _group;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public Graphic graphic { get; set; }
        public ToggleTransition toggleTransition { get; set; }

        public ToggleGroup group
        {
            get { return _group; }
            set
            {
                _group?.UnregisterToggle(this);
                _group = value;
                _group?.RegisterToggle(this);
            }
        }

        public bool isOn
        {
            get { return _isOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        private void Set(bool value, bool notify)
        {
            if (_isOn == value) { return; }
            _isOn = value;
            // Other toggles are turned off with their events even on the silent path. Unity passes
            // the notify choice to the group. Unity also keeps a toggle on when turning it off
            // would leave a group that disallows switch-off with none on.
            if (value && _group != null) { _group.NotifyToggleOn(this); }
            if (notify) { onValueChanged.Invoke(value); }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsInteractable()) { return; }
            if (_isOn && _group != null && !_group.allowSwitchOff) { return; }
            isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        private readonly List<Toggle> _toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }
        internal void RegisterToggle(Toggle t) { if (!_toggles.Contains(t)) { _toggles.Add(t); } }
        internal void UnregisterToggle(Toggle t) { _toggles.Remove(t); }
        // As in the engine, only active toggles belong to the group (a disabled or destroyed one has left it).
        internal void NotifyToggleOn(Toggle t) { foreach (Toggle o in _toggles.ToArray()) { if (o != t && o != null && o.isActiveAndEnabled) { o.isOn = false; } } }
        public bool AnyTogglesOn() { return _toggles.Any(t => t.isOn); }
        public IEnumerable<Toggle> ActiveToggles() { return _toggles.Where(t => t.isOn); }
        public void SetAllTogglesOff() { bool keep = allowSwitchOff; allowSwitchOff = true; foreach (Toggle t in _toggles.ToArray()) { t.isOn = false; } allowSwitchOff = keep; }
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        private float _value;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }
        public Direction direction { get; set; }
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public float normalizedValue { get { return maxValue == minValue ? 0 : (_value - minValue) / (maxValue - minValue); } set { this.value = minValue + value * (maxValue - minValue); } }

        public float value
        {
            get { return _value; }
            set
            {
                float v = Mathf.Clamp(wholeNumbers ? Mathf.Round(value) : value, minValue, maxValue);
                if (v == _value) { return; }
                _value = v;
                onValueChanged.Invoke(v);
            }
        }

        /// <summary>
        /// Unlike the value setter here and Unity's silent setter, wholeNumbers rounding is not
        /// applied.
        /// </summary>
        public void SetValueWithoutNotify(float input) { _value = Mathf.Clamp(input, minValue, maxValue); }
    }

    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        /// <summary>
        /// This is a plain value; Unity clamps it to 0 to 1 and raises onValueChanged when it
        /// changes.
        /// </summary>
        public float value { get; set; }
        public float size { get; set; }
    }

    public class InputField : Selectable, IPointerClickHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        private string _text = string.Empty;
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public OnValidateInput onValidateInput { get; set; }
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public ContentType contentType { get; set; }
        public LineType lineType { get; set; }
        public InputType inputType { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public TouchScreenKeyboardType keyboardType { get; set; }
        public bool isFocused { get; private set; }
        public bool readOnly { get; set; }
        public bool shouldHideMobileInput { get; set; }
        public int caretPosition { get; set; }

        public string text
        {
            get { return _text; }
            set
            {
                string v = value ?? string.Empty;
                // Only the character limit is applied; Unity's setter also filters characters by
                // characterValidation and line type.
                if (characterLimit > 0 && v.Length > characterLimit) { v = v.Substring(0, characterLimit); }
                if (v == _text) { return; }
                _text = v;
                if (textComponent != null) { textComponent.text = v; }
                onValueChanged.Invoke(v);
            }
        }

        /// <summary>
        /// No limit and no label update here; Unity's silent setter still applies the limit and
        /// refreshes textComponent.
        /// </summary>
        public void SetTextWithoutNotify(string input) { _text = input ?? string.Empty; }

        /// <summary>What the phone's keyboard does: each typed character goes through validation, then editing ends.</summary>
        public void TypeText(string typed)
        {
            ActivateInputField();
            string v = string.Empty;
            foreach (char c in typed)
            {
                char added = onValidateInput != null ? onValidateInput(v, v.Length, c) : c;
                if (added != '\0') { v += added; }
            }
            text = v;
            DeactivateInputField();
            onEndEdit.Invoke(_text);
        }

        public void ActivateInputField() { isFocused = true; }
        public void DeactivateInputField() { isFocused = false; }
        public void ForceLabelUpdate() { }
        /// <summary>
        /// shift is ignored; in Unity it extends the selection to the end.
        /// </summary>
        public void MoveTextEnd(bool shift) { caretPosition = _text.Length; }
        public virtual void OnPointerClick(PointerEventData eventData) { ActivateInputField(); }
    }

    public class Dropdown : Selectable, IPointerClickHandler
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        private int _value;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public Text captionText { get; set; }
        /// <summary>
        /// Unlike Unity's setter, the index is not clamped to the option range.
        /// </summary>
        public int value { get { return _value; } set { if (_value == value) { return; } _value = value; RefreshShownValue(); onValueChanged.Invoke(value); } }
        public void AddOptions(List<string> texts) { options.AddRange(texts.Select(t => new OptionData(t))); }
        public void AddOptions(List<OptionData> list) { options.AddRange(list); }
        public void ClearOptions() { options.Clear(); }
        public void RefreshShownValue() { if (captionText != null && _value < options.Count) { captionText.text = options[_value].text; } }

        /// <summary>A tap opens the list: a "Dropdown List" child, one toggle per option ("Item 0: text"); tapping one picks it and closes the list.</summary>
        public void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) { Show(); } }

        public void Show()
        {
            Hide();
            GameObject list = new GameObject("Dropdown List");
            list.transform.SetParent(transform, false);
            for (int i = 0; i < options.Count; i++)
            {
                int index = i;
                GameObject item = new GameObject("Item " + i + ": " + options[i].text);
                item.transform.SetParent(list.transform, false);
                Toggle toggle = item.AddComponent<Toggle>();
                toggle.SetIsOnWithoutNotify(i == _value);
                toggle.onValueChanged.AddListener(on => { value = index; Hide(); });
            }
        }

        public void Hide()
        {
            Transform list = transform.Find("Dropdown List");
            if (list != null) { list.gameObject.SetActive(false); Destroy(list.gameObject); }
        }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IInitializePotentialDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        private Vector2 _normalizedPosition = new Vector2(0, 1);
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float elasticity { get; set; } = 0.1f;
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        public float scrollSensitivity { get; set; } = 1f;
        public Vector2 velocity { get; set; }
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public Vector2 normalizedPosition
        {
            get { return _normalizedPosition; }
            // The value is only stored and announced, even when unchanged; Unity moves the content
            // to match.
            set { _normalizedPosition = value; onValueChanged.Invoke(value); }
        }

        public float horizontalNormalizedPosition { get { return _normalizedPosition.x; } set { normalizedPosition = new Vector2(value, _normalizedPosition.y); } }
        public float verticalNormalizedPosition { get { return _normalizedPosition.y; } set { normalizedPosition = new Vector2(_normalizedPosition.x, value); } }

        /// <summary>
        /// The drag and scroll handlers are empty, so input never moves the content.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }
        public virtual void OnScroll(PointerEventData data) { }
        public virtual void StopMovement() { velocity = Vector2.zero; }
        protected virtual void LateUpdate() { }
        protected void SetContentAnchoredPosition(Vector2 position) { if (content != null) { content.anchoredPosition = position; } }
    }

    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1;
        public float minHeight { get; set; } = -1;
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
        public float flexibleWidth { get; set; } = -1;
        public float flexibleHeight { get; set; } = -1;
    }

    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
    }

    public abstract class LayoutGroup : UIBehaviour, ILayoutGroup
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; }
        protected RectTransform rectTransform { get { return (RectTransform)transform; } }
        /// <summary>
        /// Empty, so children are never arranged, unlike Unity's layout groups.
        /// </summary>
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; }
        public bool childControlHeight { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;
    }

    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
        public void SetLayoutHorizontal() { }
        public void SetLayoutVertical() { }
    }

    public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        public AspectMode aspectMode { get; set; }
        public float aspectRatio { get; set; } = 1f;
        public void SetLayoutHorizontal() { }
        public void SetLayoutVertical() { }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode { get; set; }
        public ScreenMatchMode screenMatchMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(1080, 1920);
        public float matchWidthOrHeight { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }

    public class GraphicRaycaster : UIBehaviour { }
    public class Mask : UIBehaviour { public bool showMaskGraphic { get; set; } = true; }
    public class RectMask2D : UIBehaviour { }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        protected Graphic graphic { get { return GetComponent<Graphic>(); } }
        public abstract void ModifyMesh(VertexHelper vh);
        public virtual void ModifyMesh(Mesh mesh) { }
    }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1, -1);
        public bool useGraphicAlpha { get; set; } = true;
        /// <summary>
        /// Empty, so no shadow vertices are added; Unity's Shadow appends an offset, tinted copy of
        /// the mesh, and Outline appends four.
        /// </summary>
        public override void ModifyMesh(VertexHelper vh) { }
    }

    public class Outline : Shadow { }

    public static class LayoutRebuilder
    {
        public static void MarkLayoutForRebuild(RectTransform rect) { }
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public static class LayoutUtility
    {
        /// <summary>
        /// Gives Text's rough estimate or the rect's size; Unity combines every layout element on
        /// the object, such as LayoutElement overrides.
        /// </summary>
        public static float GetPreferredWidth(RectTransform rect) { Text t = rect.GetComponent<Text>(); return t != null ? t.preferredWidth : rect.rect.width; }
        public static float GetPreferredHeight(RectTransform rect) { Text t = rect.GetComponent<Text>(); return t != null ? t.preferredHeight : rect.rect.height; }
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public class CanvasRenderer : Component
    {
        public float GetAlpha() { return alpha; }
        public void SetAlpha(float a) { alpha = a; }
        public Color GetColor() { return color; }
        public void SetColor(Color c) { color = c; }
        internal float alpha = 1f;
        internal Color color = Color.white;
        public bool cull { get; set; }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public bool isRootCanvas { get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; } }
        public Canvas rootCanvas { get { Canvas[] all = GetComponentsInParent<Canvas>(true); return all.Length > 0 ? all[all.Length - 1] : this; } }
        public static void ForceUpdateCanvases() { }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The point is returned unchanged, with no camera projection.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return worldPoint; }
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) { return rectTransform.rect; }
        /// <summary>
        /// Always true, whatever the rect and point; Unity tests the point against the rect.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return true; }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) { return true; }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Only the position is subtracted; Unity also undoes rotation, scale and camera
            // projection, and returns false when the point does not hit the rect's plane.
            localPoint = screenPoint - (Vector2)rect.position;
            return true;
        }
    }
}
