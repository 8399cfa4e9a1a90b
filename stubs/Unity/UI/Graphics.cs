// Stand-in for the Unity engine: the UI's drawn parts (Canvas, CanvasGroup, Graphic, Text, Image, RectMask2D, GraphicRaycaster).
// Nothing is rendered: the host reads what they hold (UnityEngine.UI.UIStandIn says what is visible).
using UnityEngine.EventSystems;

namespace UnityEngine
{
	// A surface the UI is drawn on. Raycast results of a higher sortingOrder are on top.
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
	}

	// Fades and blocks a whole subtree: alpha multiplies into every Graphic below it, interactable=false makes the
	// Selectables below not interactable, blocksRaycasts=false lets taps through; ignoreParentGroups stops at it.
	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		Color m_Color = Color.white;
		bool m_RaycastTarget = true;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }

		// The nearest Canvas at or above this object.
		public Canvas canvas
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Canvas c = t.GetComponent<Canvas>();
					if (c != null) return c;
				}
				return null;
			}
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		string m_Text = "";

		// null is kept as "" (as in Unity).
		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}

	public class Image : MaskableGraphic
	{
		Sprite m_Sprite;
		Sprite m_OverrideSprite;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		// The sprite shown: the override when one is set, else sprite.
		public Sprite overrideSprite { get { return m_OverrideSprite == null ? m_Sprite : m_OverrideSprite; } set { m_OverrideSprite = value; } }
	}

	// Clips the Graphics below it to its rect: those wholly outside it are not drawn.
	[RequireComponent(typeof(RectTransform))]
	public class RectMask2D : UIBehaviour
	{
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	// Lets taps reach the Graphics of its Canvas; disabled, it blocks them all (UILockScreen).
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
	}
}
