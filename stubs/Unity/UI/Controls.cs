// Stand-in for the Unity engine: the UI's controls (Selectable, Button, InputField, Slider, ScrollRect).
// They take input through UnityEngine.UI.UIStandIn (tap, press, type), as the input module would give it.
using System;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct SpriteState
	{
		public Sprite highlightedSprite { get; set; }
		public Sprite pressedSprite { get; set; }
		public Sprite disabledSprite { get; set; }
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }

		bool m_Interactable = true;
		Transition m_Transition = Transition.ColorTint;
		SpriteState m_SpriteState;
		Graphic m_TargetGraphic;

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; UpdateSpriteSwap(); }
		}
		public Transition transition { get { return m_Transition; } set { m_Transition = value; UpdateSpriteSwap(); } }
		public SpriteState spriteState { get { return m_SpriteState; } set { m_SpriteState = value; UpdateSpriteSwap(); } }

		// Unset, it is the Graphic on the same object (what the editor fills in when the component is added).
		public Graphic targetGraphic
		{
			get
			{
				if (m_TargetGraphic == null && gameObject != null) m_TargetGraphic = GetComponent<Graphic>();
				return m_TargetGraphic;
			}
			set { m_TargetGraphic = value; }
		}
		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

		// Interactable itself and not switched off by a CanvasGroup above it.
		public virtual bool IsInteractable()
		{
			return m_Interactable && UIStandIn.GroupsAllow(transform, g => g.interactable);
		}

		// With the SpriteSwap transition a disabled control shows its disabledSprite (through Image.overrideSprite).
		void UpdateSpriteSwap()
		{
			Image img = image;
			if (m_Transition != Transition.SpriteSwap || img == null) return;
			img.overrideSprite = m_Interactable ? null : m_SpriteState.disabledSprite;
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable()) return;
			EventSystem es = EventSystem.current;
			if (es != null) es.SetSelectedGameObject(gameObject);
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
			m_OnClick.Invoke();
		}
	}

	public class InputField : Selectable
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		string m_Text = "";
		ContentType m_ContentType;
		int m_CharacterLimit;
		Text m_TextComponent;
		Graphic m_Placeholder;
		SubmitEvent m_OnEndEdit = new SubmitEvent();
		OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; UpdateLabel(); } }
		// 0: no limit.
		public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); } }
		// The Text that shows the content (asterisks for Password and Pin).
		public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
		// Shown while the field is empty.
		public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }

		// Setting it keeps only the characters the content type allows, cuts it to characterLimit and, when it
		// changed, updates the label and fires onValueChanged.
		public string text
		{
			get { return m_Text; }
			set
			{
				string v = Validate(value ?? "");
				if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
				if (v == m_Text) return;
				m_Text = v;
				UpdateLabel();
				m_OnValueChanged.Invoke(m_Text);
			}
		}

		string Validate(string s)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in s)
			{
				bool ok;
				switch (m_ContentType)
				{
					case ContentType.IntegerNumber:
					case ContentType.Pin:
						ok = char.IsDigit(c) || (c == '-' && sb.Length == 0 && m_ContentType == ContentType.IntegerNumber);
						break;
					case ContentType.DecimalNumber:
						ok = char.IsDigit(c) || (c == '-' && sb.Length == 0) || (c == '.' && sb.ToString().IndexOf('.') < 0);
						break;
					case ContentType.Alphanumeric:
						ok = char.IsLetterOrDigit(c);
						break;
					case ContentType.EmailAddress:
						ok = char.IsLetterOrDigit(c) || "!#$%&'*+-/=?^_`{|}~.".IndexOf(c) >= 0 || (c == '@' && sb.ToString().IndexOf('@') < 0);
						break;
					default:
						// A single-line field keeps no line breaks or tabs.
						ok = c != '\n' && c != '\r' && c != '\t';
						break;
				}
				if (ok) sb.Append(c);
			}
			return sb.ToString();
		}

		void UpdateLabel()
		{
			bool hidden = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin;
			if (m_TextComponent != null) m_TextComponent.text = hidden ? new string('*', m_Text.Length) : m_Text;
			if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		float m_MinValue;
		float m_MaxValue = 1;
		bool m_WholeNumbers;
		float m_Value;
		SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
		public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value); } }

		// Kept within minValue..maxValue (rounded when wholeNumbers); a change fires onValueChanged.
		public float value { get { return m_Value; } set { Set(value); } }

		void Set(float input)
		{
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_WholeNumbers) v = Mathf.Round(v);
			if (v == m_Value) return;
			m_Value = v;
			m_OnValueChanged.Invoke(v);
		}
	}

	// Scrolls its content within its viewport (its own rect when none is set). No dragging: positions are set by code.
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		RectTransform m_Content;
		RectTransform m_Viewport;
		ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		// 0 at the left / bottom end of the content, 1 at the right / top end.
		public Vector2 normalizedPosition
		{
			get { return new Vector2(GetNormalizedPosition(0), GetNormalizedPosition(1)); }
			set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
		}
		public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }
		public float verticalNormalizedPosition { get { return GetNormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }

		RectTransform View { get { return m_Viewport != null ? m_Viewport : transform as RectTransform; } }

		static float Axis(Vector3 v, int axis) { return axis == 0 ? v.x : v.y; }

		// The view's and the content's lower ends and sizes along an axis, in the view's local space.
		bool Bounds(int axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize)
		{
			viewMin = viewSize = contentMin = contentSize = 0;
			RectTransform view = View;
			if (m_Content == null || view == null) return false;
			Rect r = view.rect;
			viewMin = axis == 0 ? r.xMin : r.yMin;
			viewSize = axis == 0 ? r.width : r.height;
			Vector3[] c = new Vector3[4];
			m_Content.GetWorldCorners(c);
			float a = Axis(view.InverseTransformPoint(c[0]), axis), b = Axis(view.InverseTransformPoint(c[2]), axis);
			contentMin = Math.Min(a, b);
			contentSize = Math.Abs(b - a);
			return true;
		}

		float GetNormalizedPosition(int axis)
		{
			float viewMin, viewSize, contentMin, contentSize;
			if (!Bounds(axis, out viewMin, out viewSize, out contentMin, out contentSize)) return 0;
			// Content no larger than the view: 1 when it sits below the view's lower end, else 0.
			if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize)) return viewMin > contentMin ? 1 : 0;
			return (viewMin - contentMin) / (contentSize - viewSize);
		}

		void SetNormalizedPosition(float value, int axis)
		{
			float viewMin, viewSize, contentMin, contentSize;
			if (!Bounds(axis, out viewMin, out viewSize, out contentMin, out contentSize)) return;
			float delta = viewMin - value * (contentSize - viewSize) - contentMin;
			if (Math.Abs(delta) <= 0.01f) return;
			RectTransform view = View;
			Vector3 d = axis == 0 ? new Vector3(delta, 0, 0) : new Vector3(0, delta, 0);
			m_Content.position += view.TransformPoint(d) - view.TransformPoint(Vector3.zero);
			m_OnValueChanged.Invoke(normalizedPosition);
		}
	}
}
