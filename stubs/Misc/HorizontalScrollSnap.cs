// Stand-in for HorizontalScrollSnap from the Unity UI Extensions project: pages laid side by side
// in the content of the ScrollRect on the same object, one page a screen wide. The game adds and
// removes the pages; it waits for init before it builds them. NextScreen / PreviousScreen (a swipe,
// or buttons wired to them) snap the next or previous page into the view: a drag over the view, more
// across than up or down, to the left brings the next page, to the right the previous.
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
	public class HorizontalScrollSnap : MonoBehaviour, IDragHandler, IEndDragHandler
	{
		private ScrollRect scrollRect;
		private int page;
		private float originX;

		/// <summary>
		/// Set once the scroll view has been found (in Start).
		/// </summary>
		public bool init { get; private set; }

		void Start()
		{
			scrollRect = GetComponent<ScrollRect>();
			init = scrollRect != null && scrollRect.content != null;
			if (init)
			{
				originX = scrollRect.content.localPosition.x;
				DistributePages();
			}
		}

		public void NextScreen()
		{
			page++;
			DistributePages();
		}

		public void PreviousScreen()
		{
			page--;
			DistributePages();
		}

		// Makes the view the drag's handler; the page turns when the drag ends.
		public void OnDrag(PointerEventData eventData)
		{
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			Vector2 moved = eventData.position - eventData.pressPosition;
			if (moved.x < -Mathf.Abs(moved.y))
			{
				NextScreen();
			}
			else if (moved.x > Mathf.Abs(moved.y))
			{
				PreviousScreen();
			}
		}

		public void AddChild(GameObject page)
		{
			page.transform.SetParent(Content(), false);
			DistributePages();
		}

		public void RemoveChild(int index, out GameObject removed)
		{
			removed = null;
			Transform content = Content();
			if (index < 0 || index >= content.childCount)
			{
				return;
			}
			removed = content.GetChild(index).gameObject;
			removed.transform.SetParent(null, false);
			DistributePages();
		}

		private Transform Content()
		{
			if (scrollRect == null)
			{
				scrollRect = GetComponent<ScrollRect>();
			}
			return scrollRect.content;
		}

		// Page i sits i screen widths to the right; the content is as wide as all pages together and
		// shifted left so that the current page (kept within the pages there are) fills the view.
		private void DistributePages()
		{
			RectTransform content = Content() as RectTransform;
			RectTransform view = GetComponent<RectTransform>();
			float width = view != null ? view.rect.width : 0f;
			for (int i = 0; i < content.childCount; i++)
			{
				content.GetChild(i).localPosition = new Vector3(i * width, 0f, 0f);
			}
			Vector2 size = content.sizeDelta;
			size.x = content.childCount * width;
			content.sizeDelta = size;
			page = Mathf.Clamp(page, 0, Mathf.Max(0, content.childCount - 1));
			Vector3 at = content.localPosition;
			at.x = originX - page * width;
			content.localPosition = at;
		}
	}
}
