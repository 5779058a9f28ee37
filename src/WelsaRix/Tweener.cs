/*
 * Drives simple property animations on one GameObject through LeanTween: each Tween lerps local
 * position, anchored position, z rotation or alpha between a start and an end value. Tweener.Init
 * must run first; it caches the Transform plus the CanvasGroup, MaskableGraphic or RectTransform
 * the configured tweens need, then calls Init on every Tween, which picks the lerp method and
 * fills any endpoint marked InitialValue from the object's current state. StartTween and
 * PlayFirstFrame depend on that, since they call the chosen delegate.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static WelsaRix.ControllerView;

namespace WelsaRix {
    public class Tweener : MonoBehaviour
    {
        //---------------------------------------------------------------------

        [SerializeField]
        public Tween[] tweens;

        //---------------------------------------------------------------------

        private Transform	_transform;
        private RectTransform _rectTransform;
        private MaskableGraphic _mg;
        private CanvasGroup	_cg;

        //---------------------------------------------------------------------

        public void Init()
        {
            _transform = transform;

            for (int i=0; i<tweens.Length; i++)
            {
                // The lookup happens once, at the first Alpha tween; a CanvasGroup is preferred
                // and the MaskableGraphic is looked up only when there is none, so _mg stays null
                // whenever a CanvasGroup exists.
                if(tweens[i].valueType == TweenValueType.Alpha)
                {
                    _cg = GetComponent<CanvasGroup>();
                    if (_cg == null)
                    {
                        _mg = GetComponent<MaskableGraphic>();
                        if (_mg == null) Debug.LogError("Tween Alpha: no CanvasGroup or MaskableGraphic component on the gameObject");
                    }
                    break;
                }
            }

            for (int i=0; i<tweens.Length; i++)
            {
                // Without any AnchoredPosition tween _rectTransform is never fetched and stays
                // null.
                if(tweens[i].valueType == TweenValueType.AnchoredPosition)
                {
                    _rectTransform = GetComponent<RectTransform>();
                    if (_rectTransform == null) Debug.LogWarning("Tween AnchoredPosition: no RectTransform component on the gameObject");
                    break;
                }
            }

            // Tweens are initialised only after the components are cached, because each Tween.Init
            // reads them.
            for (int i=0; i<tweens.Length; i++)
            {
                tweens[i].Init(this);
            }
        }

        //---------------------------------------------------------------------

        [System.Serializable]
        public enum TweenValueType
        {
            LocalPosition,
            AnchoredPosition,
            Rotation,
            Alpha
        }

        [System.Serializable]
        public enum ValueInfo
        {
            /// <summary>
            /// InitialValue endpoints are overwritten in Tween.Init with the object's current
            /// value; CustomValue endpoints keep what was set in the inspector.
            /// </summary>
            InitialValue,
            CustomValue
        }

        [System.Serializable]
        public class ValueData
        {
            public ValueInfo valueInfo;

            /// <summary>
            /// Holds up to three components: Position uses all three, AnchoredPosition the first
            /// two, and Alpha and Rotation share the first slot.
            /// </summary>
            public float[] values = new float[3];

            // methods
            public Vector3 Position
            {
                get {
                    return new Vector3(values[0], values[1], values[2]);
                }
                set {values[0]=value.x;values[1]=value.y;values[2]=value.z;}
            }

            public Vector2 AnchoredPosition
            {
                get {
                    return new Vector2(values[0], values[1]);
                }
                set { values[0] = value.x; values[1] = value.y; }
            }

            public float Alpha
            {
                get {
                    return values[0];
                }
                set {values[0]=value;}
            }

            public float Rotation
            {
                get {
                    return values[0];
                }
                set {values[0]=value;}
            }
        }

        [System.Serializable]
        public class Tween
        {
            public Tweener		parentTweenner;

            public AnimController	animController;
            public string		    customAnimController;

            public TweenValueType	valueType;
            public LeanTweenType	tweenType = LeanTweenType.linear;
            public float		    delay;

            // values
            public ValueData		startValue = new ValueData();
            public ValueData		endValue = new ValueData();

            public float		    time = 1f;

            // private vars
            private delegate void LearpValueFct(Tweener tweener, float v);
            /// <summary>
            /// Set by Tween.Init to the lerp method for valueType; it is null until then.
            /// </summary>
            private LearpValueFct _LearpValueFct;


            //---------------------------------------------------------------------

            public void Init(Tweener tweener)
            {
                parentTweenner = tweener;

                // Current values are captured at Init time, so InitialValue means the state when
                // Init ran, not when StartTween is later called.
                if (valueType == TweenValueType.LocalPosition)
                    _InitForLocalPosition(tweener._transform.localPosition);
                else if (valueType == TweenValueType.Rotation)
                    _InitForRotation(tweener._transform.eulerAngles.z);
                else if (valueType == TweenValueType.Alpha)
                    _InitForAlpha(tweener);
                else if (valueType == TweenValueType.AnchoredPosition)
                    _InitForAnchoredPosition(tweener._rectTransform.anchoredPosition);
            }

            private void _InitForLocalPosition(Vector3 initPosition)
            {
                _LearpValueFct = _LearpLocalPosition;

                if (startValue.valueInfo == ValueInfo.InitialValue)
                    startValue.Position = initPosition;

                if (endValue.valueInfo == ValueInfo.InitialValue)
                    endValue.Position = initPosition;
            }

            private void _InitForRotation(float initRotation)
            {
                _LearpValueFct = _LearpRotation;

                if (startValue.valueInfo == ValueInfo.InitialValue)
                    startValue.Rotation = initRotation;

                if (endValue.valueInfo == ValueInfo.InitialValue)
                    endValue.Rotation = initRotation;
            }

            private void _InitForAlpha(Tweener tweener)
            {
                _LearpValueFct = _LearpAlpha;

                float currentAlpha;
                // Reads the same component that _LearpAlpha will write: the CanvasGroup when
                // present, otherwise the graphic's colour alpha.
                if (tweener._cg != null)
                    currentAlpha = tweener._cg.alpha;
                else
                    currentAlpha = tweener._mg.color.a;
                
                if (startValue.valueInfo == ValueInfo.InitialValue)
                    startValue.Alpha = currentAlpha;

                if (endValue.valueInfo == ValueInfo.InitialValue)
                    endValue.Alpha = currentAlpha;
            }

            private void _InitForAnchoredPosition(Vector2 initAnchoredPosition)
            {
                _LearpValueFct = _LearpAnchoredPosition;

                if (startValue.valueInfo == ValueInfo.InitialValue)
                    startValue.AnchoredPosition = initAnchoredPosition;

                if (endValue.valueInfo == ValueInfo.InitialValue)
                    endValue.AnchoredPosition = initAnchoredPosition;
            }

            //---------------------------------------------------------------------

            public void StartTween(UnityAction onComplete = null)
            {
                // init
                _LearpValueFct (parentTweenner, 0f);

                // LeanTween feeds a value from 0 to 1 over time seconds, shaped by tweenType and
                // started after delay seconds; the start state applied just above already shows
                // during that delay.
                LeanTween.value(parentTweenner.gameObject, (float v) => { _LearpValueFct(parentTweenner, v); }, 0f, 1f, time)
                    .setEase(tweenType)
                    .setDelay(delay)
                    .setOnComplete(() => { 
                        // The end value is set exactly on completion, whatever the last update
                        // produced.
                        _LearpValueFct(parentTweenner, 1f);
                        if (onComplete != null) { 
                            onComplete();
                        }
                    });
            }

            /// <summary>
            /// Applies the start state instantly, the same first step StartTween takes, without
            /// scheduling a tween.
            /// </summary>
            public void PlayFirstFrame()
            {
                _LearpValueFct (parentTweenner, 0f);
            }

            protected void _LearpLocalPosition(Tweener tweener, float v)
            {
                // Vector3.Lerp clamps v to 0..1, so an ease curve that overshoots holds at the
                // endpoint instead of going past it.
                tweener._transform.localPosition = Vector3.Lerp(startValue.Position, endValue.Position, v);
            }

            protected void _LearpAnchoredPosition(Tweener tweener, float v)
            {
                tweener._rectTransform.anchoredPosition = Vector2.Lerp(startValue.AnchoredPosition, endValue.AnchoredPosition, v);
            }

            protected void _LearpRotation(Tweener tweener, float v)
            {
                // The angles are interpolated as plain numbers: from 350 to 10 at v = 0.5 the
                // result is 180, the sweep going down through 180 rather than across 0.
                float vv = Mathf.Lerp(startValue.Rotation, endValue.Rotation, v);
                // Only the z angle changes; the world x and y Euler angles are written back as
                // read.
                tweener._transform.eulerAngles = new Vector3(tweener._transform.eulerAngles.x, tweener._transform.eulerAngles.y, vv);
            }

            protected void _LearpAlpha(Tweener tweener, float v)
            {
                float vv = Mathf.Lerp(startValue.Alpha, endValue.Alpha, v);
                // With neither component present the call does nothing.
                if (tweener._cg != null)
                {
                    tweener._cg.alpha = vv;
                }
                else if (tweener._mg != null)
                {
                    Color c = tweener._mg.color;
                    // Only alpha changes; the graphic's RGB is kept.
                    tweener._mg.color = new Color(c.r, c.g, c.b, vv);
                }
            }
        }
    }
}
