// Stand-in for HorizontalScrollSnap from the Unity UI Extensions project: pages laid side by side
// in the content of the ScrollRect on the same object, one page a screen wide. The game adds and
// removes the pages; it waits for init before it builds them.
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
	public class HorizontalScrollSnap : MonoBehaviour
	{
		private ScrollRect scrollRect;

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
				DistributePages();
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

		// Page i sits i screen widths to the right; the content is as wide as all pages together.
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
		}
	}
}
