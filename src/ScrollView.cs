/*
 * Scrolls a ScrollRect's container so a chosen child sits in the middle of the viewport, and hands
 * a drag to a parent scroll view when it runs along an axis this one cannot scroll. CenterOnItem
 * sets the target, and Update then moves the container one clamped step per frame until a step
 * lands on it. The drag handlers take BaseEventData so they can be hooked from an EventTrigger,
 * and they pause that movement while a drag lasts. AddItem records its objects so that
 * RemoveAllItems can destroy them.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollView : MonoBehaviour {

    [SerializeField]
    private GameObject container;

    private const float dragThreshold = 10f;
    private bool canScrollHorizontal;
    private bool canScrollVertical;

    private const float MIN_MOVE_SPEED = 20f;
    private const float MOVE_SPEED_RATE = 20f;
    private bool movingToTarget = false;
    private int targetIndex;

    private System.Collections.Hashtable items = new System.Collections.Hashtable();
    private GameObject parentTouchGameObject = null;

    private bool dragDirectionDecided = false;

    void Awake()
    {
        // Both axis flags are read only once, so changing the ScrollRect's axes later does not
        // affect centering or the drag hand-off.
        canScrollHorizontal = transform.GetComponent<ScrollRect>().horizontal;
        canScrollVertical = transform.GetComponent<ScrollRect>().vertical;
    }

    // Use this for initialization
    void Start () {
	
	}

    private bool isDragging = false;

    // Update is called once per frame
    void Update()
    {
        // A drag does not cancel a pending CenterOnItem: movingToTarget stays set, and the
        // movement resumes once OnEndDrag clears isDragging.
        if (isDragging) return;

        if (movingToTarget)
        {
            if (container.transform.childCount == 0)
            {
                movingToTarget = false;
            }
            else
            {
                if (Time.deltaTime > 0.08)
                {
                    Debug.Log("SCRO " + Time.deltaTime);
                }

                // An out-of-range index centers on the first or last child instead of failing.
                int targetIndexNew = BasicFunc.Clamp(targetIndex, 0, container.transform.childCount - 1);

                Vector2 viewportSize = gameObject.GetComponent<RectTransform>().rect.size;
                Vector2 containerSize = container.GetComponent<RectTransform>().rect.size;

                Vector3 currentPos = container.GetComponent<RectTransform>().localPosition;
                Vector3 targetPos = container.transform.GetChild(targetIndexNew).GetComponent<RectTransform>().localPosition;

                bool overLimit = false;

                if (canScrollHorizontal)
                {
                    float maxX = Mathf.Min(0, -(containerSize.x - viewportSize.x));
                    // Example: a viewport 800 wide, a container 2000 wide and a child at x 1500
                    // give 400-1500 = -1100, which lies inside [-1200, 0]. A child at x 100 gives
                    // 300, which is clamped to 0.
                    float targetX = viewportSize.x / 2 - targetPos.x;

                    targetX = Mathf.Min(0, Mathf.Max(targetX, maxX));

                    float moveX = GetOneStepMoveDistance(currentPos.x, targetX, ref overLimit);

                    container.GetComponent<RectTransform>().localPosition += new Vector3(moveX, 0, 0);
                }

                if (canScrollVertical)
                {
                    float maxY = Mathf.Max(0, containerSize.y - viewportSize.y);
                    // This reduces to -targetPos.y - viewport height / 2. For example, a child at
                    // y -1200 in a 1000-high viewport gives 700, which is then clamped to [0,
                    // container height minus viewport height].
                    float targetY = (containerSize.y - (containerSize.y + targetPos.y) - viewportSize.y / 2);

                    targetY = Mathf.Max(0, Mathf.Min(targetY, maxY));

                    float moveY = GetOneStepMoveDistance(currentPos.y, targetY, ref overLimit);
                    container.GetComponent<RectTransform>().localPosition += new Vector3(0, moveY, 0);
                }

                // Both axes share overLimit, so the movement stops as soon as either enabled axis
                // reaches its target in a step.
                if (overLimit)
                {
                    movingToTarget = false;
                }
            }
            
        }
    }

    /// <summary>
    /// Returns one frame's step: a twentieth of the remaining distance, but at least 20 units, and
    /// not scaled by frame time. For example, 500 away gives 25 and 100 away gives 20. A step that
    /// reaches or passes the target is cut to the exact remainder and sets over.
    /// </summary>
    private float GetOneStepMoveDistance(float cur, float tar, ref bool over)
    {
        float delta = 0;

        if (tar > cur)
        {
            delta = Mathf.Max(MIN_MOVE_SPEED, (tar - cur) / MOVE_SPEED_RATE);
            if (cur + delta >= tar)
            {
                delta = tar - cur;
                over = true;
            }
        }
        else
        {
            delta = -Mathf.Max(MIN_MOVE_SPEED, (cur - tar) / MOVE_SPEED_RATE);
            if (cur + delta <= tar)
            {
                delta = tar - cur;
                over = true;
            }
        }

        return delta;
    }

    public void CenterOnItem(int index)
    {
        movingToTarget = true;
        targetIndex = index;
    }

    public void AddItem(GameObject item)
    {
        BasicFunc.SetParent(item, container);
        // Hashtable.Add throws on a key that is already present, so adding the same object twice
        // fails after it has already been reparented.
        items.Add(item, true);
    }

    private int GetIndex(GameObject item)
    {
        for (int i = 0, length = container.transform.childCount; i < length; i++)
        {
            if (container.transform.GetChild(i) == item.transform)
            {
                return i;
            }
        }

        return -1;
    }

    public bool RemoveItem(GameObject item)
    {
        // Only direct children of the container are destroyed; any other object is refused with an
        // error and false.
        int index = GetIndex(item);
        if (index == -1)
        {
            Debug.LogError("item doesn't exist!");
            return false;
        }
      
       
        GameObject.Destroy(item);
        items.Remove(item);

        return true;
    }

    public void RemoveAllItems()
    {
        // Only objects registered through AddItem are destroyed; children placed in the container
        // by other means remain.
        foreach (System.Collections.DictionaryEntry item in items)
        {
            Destroy(item.Key as GameObject);
        }

        items.Clear();
    }

    public GameObject GetItem(int index)
    {
        if (index < 0 || index >= container.transform.childCount)
        {
            Debug.LogError("invalid index " + index);
            return null;
        }
        return container.transform.GetChild(index).gameObject;
    }

    public int GetItemCount()
    {
        return container.transform.childCount;
    }

    public void SetParentTouchGameObject(GameObject obj)
    {
        parentTouchGameObject = obj;
    }

    public void OnBeginDrag(BaseEventData data)
    {
        dragDirectionDecided = false;
        isDragging = true;
    }

    public void OnDrag(BaseEventData data)
    {
        if (dragDirectionDecided) return;

        PointerEventData eventData = data as PointerEventData;

        Vector2 v = eventData.position - eventData.pressPosition;

        // Until the pointer moves at least 10 units from the press position on some axis, the
        // direction stays undecided and later drag events test again.
        if (Mathf.Abs(v.x) < dragThreshold && Mathf.Abs(v.y) < dragThreshold) return;

        bool shouldTransferDrag = false;

        if (!canScrollHorizontal)
        {
            // Ties count as horizontal, because only this check uses >=. A horizontal-only view
            // dragged by (3, 15) transfers through the vertical check below.
            shouldTransferDrag |= Mathf.Abs(v.x) > dragThreshold && Mathf.Abs(v.x) >= Mathf.Abs(v.y);
        }

        if (!canScrollVertical)
        {
            shouldTransferDrag |= Mathf.Abs(v.y) > dragThreshold && Mathf.Abs(v.y) > Mathf.Abs(v.x);
        }

        dragDirectionDecided = true;

        if (shouldTransferDrag && parentTouchGameObject)
        {
            // Pointing pointerDrag at the parent makes the EventSystem deliver the rest of this
            // drag there. The parent's drag is then begun by hand, and this one is ended.
            eventData.pointerDrag = parentTouchGameObject;

            parentTouchGameObject.GetComponent<ScrollRect>().OnBeginDrag(eventData);
            parentTouchGameObject.GetComponent<EventTrigger>().OnBeginDrag(eventData);
            gameObject.GetComponent<ScrollRect>().OnEndDrag(eventData);
            gameObject.GetComponent<EventTrigger>().OnEndDrag(eventData);
        }
    }

    public void OnEndDrag(BaseEventData data)
    {
        dragDirectionDecided = false;
        isDragging = false;
    }
}
