/*
 * Calls a registered callback when a touch ends inside this UI element's screen rectangle and no
 * ended touch lands on a Button. Each frame, Update gathers the positions of touches that ended,
 * raycasts them through the current EventSystem, and tests them against the element's corners
 * converted to screen pixels. Nothing happens until CallbackClicked is set, and mouse input is
 * never collected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WelsaRix
{
    public class TouchHoverRectTransform : MonoBehaviour
    {
        // Privates
        RectTransform               _rectTransform;
        UnityEngine.Events.UnityAction           _callbackClicked;

        VideoPreviewHandler         _videoPreviewHandler;

        // Properties
        public UnityEngine.Events.UnityAction     CallbackClicked    { set{_callbackClicked=value;} }

        // Unity API
        //-----------------------------------------------------------------
        void Start()
        {
            _rectTransform = GetComponent<RectTransform>();
            _videoPreviewHandler = AppCoreDatas.Instance.videoPreviewHandler;
        }
    
        // Frame Tick
        void Update()
        {
            // Skips the frame when no callback is set or no EventSystem exists, since the raycasts
            // below need EventSystem.current.
            if(null == _callbackClicked || false == gameObject.activeSelf 
                || EventSystem.current == null )
                return;
            List<Vector2> inputsPosition = _GetInputPositions();
            if(inputsPosition.Count == 0)
                return;
            // The Button check runs first, so a touch that hits a button suppresses the callback
            // even if another ended touch is inside this rect.
            if ( !_RaycastSpecificTags ( inputsPosition ) 
                 && _MouseInRect (inputsPosition) )
            {
                _callbackClicked.Invoke();
            }
        }

        /// <summary>
        /// Returns true as soon as any raycast hit, for any position, has a Button component; the
        /// hit list is reused across positions.
        /// </summary>
        bool _RaycastSpecificTags(List<Vector2> inputsPosition)
        {
            List<RaycastResult> raycastResults = new List<RaycastResult> ();
            for ( int i = 0; i < inputsPosition.Count; ++i )
            {
                var pointerData = new PointerEventData ( EventSystem.current )
                {
                    position = inputsPosition[i]
                };
                EventSystem.current.RaycastAll ( pointerData, raycastResults );
                if ( raycastResults.Count > 0 )
                {
                    for ( int r = 0; r < raycastResults.Count; ++r )
                    {
                        GameObject go = raycastResults[r].gameObject;
                        Button isButton = go.GetComponent<Button> ();
                        if ( null != isButton )
                        {
                            return (true);
                        }
                    }
                    // Emptied before the next position so earlier hits are not checked again.
                    raycastResults.Clear ();
                }
            }
            return false;
        }

        bool _MouseInRect(List<Vector2>inputsPosition)
        {
            for ( int i = 0; i < inputsPosition.Count; ++i )
            {
                Vector2 clickPos = inputsPosition[i];
                // The touch stays in screen pixels, the same space as the screen corners it is
                // compared with.
                List<Vector2> rectBounds = _GetScreenCoordinateOfUIRect(_rectTransform);
                for (int r=0; r < rectBounds.Count; ++r)
                {
                    // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right in
                    // that order, so indices 0 and 2 are the lower-left and upper-right corners.
                    Vector2 lowerLeftScreen = new Vector2 ( rectBounds[0].x, rectBounds[0].y );
                    Vector2 upperRightScreen = new Vector2 ( rectBounds[2].x, rectBounds[2].y );
                    // Strict comparisons exclude the edges: with corners (100,200) and (300,400),
                    // a touch at (150,250) counts but one at (100,250) does not.
                    if ( lowerLeftScreen.x < clickPos.x && upperRightScreen.x > clickPos.x
                         && lowerLeftScreen.y < clickPos.y && upperRightScreen.y > clickPos.y )
                    {
                        return (true);
                    }
                }
            }
            return (false);
        }

        List<Vector2> _GetInputPositions()
        {
            List<Vector2> positions = new List<Vector2>();
            if(Input.touchCount > 0)
            {
                foreach ( var t in Input.touches )
                {
                    // Only touches in their Ended phase count, so the callback fires on release,
                    // at most once per frame.
                    if ( t.phase == TouchPhase.Ended )
                    {
                        positions.Add ( t.position );
                    }
                }
            }
            return positions;
        }
   
        public List<Vector2> _GetScreenCoordinateOfUIRect(RectTransform rt)
        {
            Vector3[] worldCorners = new Vector3[4];
            rt.GetWorldCorners(worldCorners);

            List<Vector2> result = new List<Vector2>();
            foreach (var w in worldCorners)
            {
                // A null camera treats world positions as screen positions, which matches overlay
                // canvases whose world space is in pixels.
                var xy = RectTransformUtility.WorldToScreenPoint(null, w);
                result.Add(xy);
            }
            return result;
        }

    }
}
