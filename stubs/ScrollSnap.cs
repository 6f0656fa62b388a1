// Replacement for the UI extension ScrollSnap: the children of its content are pages; a drag past a tenth of a page
// moves to the next or previous page and onRelease reports the page. A move made before Start is the page Start shows.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollSnap : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform content;
        public int startingIndex;
        public float pageWidth = 10f;
        public UnityEvent<int> onRelease = new UnityEvent<int>();

        int current;
        bool started;

        public int CurrentIndex { get { return current; } }

        Transform Pages { get { return content != null ? content : transform; } }

        void Start()
        {
            started = true;
            MoveToIndex(startingIndex, true);
        }

        public void MoveToIndex(int index, bool immediate = false)
        {
            if (!started) startingIndex = index;
            current = Mathf.Max(0, Mathf.Min(index, Pages.childCount - 1));
            if (content != null) content.anchoredPosition = new Vector2(-current * pageWidth * 100f, content.anchoredPosition.y);
        }

        public void PushLayoutElement(LayoutElement element)
        {
            element.transform.SetParent(Pages, false);
        }

        public void PopLayoutElement()
        {
            if (Pages.childCount == 0) return;
            Transform last = Pages.GetChild(Pages.childCount - 1);
            last.SetParent(null);
            Destroy(last.gameObject);
            if (current >= Pages.childCount) MoveToIndex(Pages.childCount - 1, true);
        }

        public void OnBeginDrag(PointerEventData eventData) { }
        public void OnDrag(PointerEventData eventData) { }

        public void OnEndDrag(PointerEventData eventData)
        {
            float dx = eventData.delta.x;
            if (dx < -pageWidth / 10f) MoveToIndex(current + 1);
            else if (dx > pageWidth / 10f) MoveToIndex(current - 1);
            onRelease.Invoke(current);
        }
    }
}
