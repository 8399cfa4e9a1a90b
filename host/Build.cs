// The start (host): helpers that make what a Unity scene file holds (objects, UI widgets, blank art) in code.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
	/// <summary>
	/// Scene building helpers. UI objects have a RectTransform placed by anchoredPosition from the
	/// parent's centre (the stand-in's canvas is screen space: one unit is one pixel); children
	/// added without a position are stacked from the parent's top, one row each.
	/// </summary>
	internal static class B
	{
		public const float Row = 56f;
		static readonly Dictionary<Transform, float> cursor = new Dictionary<Transform, float>();

		public static void Reset()
		{
			cursor.Clear();
		}

		// ---- art: blank placeholders -------------------------------------------------------------

		public static Sprite Sprite(string name)
		{
			Texture2D t = new Texture2D(4, 4);
			t.name = name;
			Sprite s = UnityEngine.Sprite.Create(t, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
			s.name = name;
			return s;
		}

		public static Texture2D Texture(string name, int size)
		{
			Texture2D t = new Texture2D(size, size);
			Color[] px = new Color[size * size];
			for (int i = 0; i < px.Length; i++)
			{
				px[i] = Color.white;
			}
			t.SetPixels(px);
			t.Apply();
			t.name = name;
			return t;
		}

		public static AudioClip Clip(string name, float length = 1f)
		{
			return AudioClip.CreateBlank(name, length);
		}

		public static AudioClip[] Clips(string name, int count, float length = 1f)
		{
			AudioClip[] a = new AudioClip[count];
			for (int i = 0; i < count; i++)
			{
				a[i] = Clip(name + (i + 1), length);
			}
			return a;
		}

		// ---- objects -----------------------------------------------------------------------------

		public static GameObject Go(string name, Transform parent, params Type[] types)
		{
			GameObject g = new GameObject(name, types);
			if (parent != null)
			{
				g.transform.SetParent(parent, false);
			}
			return g;
		}

		public static GameObject Go(string name, Transform parent, Vector3 position, Vector3 euler, params Type[] types)
		{
			GameObject g = Go(name, parent, types);
			g.transform.position = position;
			g.transform.rotation = Quaternion.Euler(euler);
			return g;
		}

		/// <summary>
		/// A UI object: a RectTransform of the given size, at (x, y) from the parent's centre; with
		/// float.NaN for y it takes the parent's next row.
		/// </summary>
		public static RectTransform UI(string name, Transform parent, float x, float y, float w, float h, params Type[] types)
		{
			GameObject g = new GameObject(name, typeof(RectTransform));
			RectTransform r = (RectTransform)g.transform;
			if (parent != null)
			{
				r.SetParent(parent, false);
			}
			foreach (Type t in types)
			{
				g.AddComponent(t);
			}
			r.sizeDelta = new Vector2(w, h);
			if (float.IsNaN(y))
			{
				y = NextRow(parent, h);
			}
			r.anchoredPosition = new Vector2(x, y);
			return r;
		}

		static float NextRow(Transform parent, float h)
		{
			float top;
			if (!cursor.TryGetValue(parent, out top))
			{
				RectTransform pr = parent as RectTransform;
				top = pr != null ? pr.sizeDelta.y / 2f - 20f : 0f;
			}
			float y = top - Mathf.Max(h, Row - 6f) / 2f;
			cursor[parent] = top - Mathf.Max(h + 6f, Row);
			return y;
		}

		/// <summary>Moves the row cursor of a parent (the next stacked child starts at y).</summary>
		public static void RowAt(Transform parent, float y)
		{
			cursor[parent] = y;
		}

		public static Image Img(string name, Transform parent, float x, float y, float w, float h, Sprite sprite = null)
		{
			Image img = UI(name, parent, x, y, w, h, typeof(Image)).GetComponent<Image>();
			img.sprite = sprite;
			return img;
		}

		/// <summary>
		/// A text. key: a localization key (the text gets a UILocalizedText), or a literal after
		/// "=", or null for a text the code fills.
		/// </summary>
		public static Text Label(string name, Transform parent, string key, float x = 0, float y = float.NaN, float w = 600, float h = 50)
		{
			RectTransform r = UI(name, parent, x, y, w, h, typeof(Text));
			Text t = r.GetComponent<Text>();
			t.color = Color.white;
			t.raycastTarget = false;
			SetKey(t, key);
			return t;
		}

		static void SetKey(Text t, string key)
		{
			if (key == null)
			{
				t.text = string.Empty;
			}
			else if (key.StartsWith("="))
			{
				t.text = key.Substring(1);
			}
			else
			{
				t.text = key;
				t.gameObject.AddComponent<UILocalizedText>().localizedText = key;
			}
		}

		/// <summary>A button with an image and a child text "Text" (its label); wire it with On.</summary>
		public static Button Btn(string name, Transform parent, string key, float x = 0, float y = float.NaN, float w = 400, float h = 50)
		{
			RectTransform r = UI(name, parent, x, y, w, h, typeof(Image), typeof(Button));
			Button b = r.GetComponent<Button>();
			b.image = r.GetComponent<Image>();
			SpriteState ss = b.spriteState;
			ss.pressedSprite = Sprite(name + "Pressed");
			b.spriteState = ss;
			b.image.sprite = Sprite(name);
			Text label = UI("Text", r, 0, 0, w, h, typeof(Text)).GetComponent<Text>();
			label.color = Color.white;
			label.raycastTarget = false;
			SetKey(label, key);
			return b;
		}

		/// <summary>Wires the click as the inspector does: target.method() or target.method(arg).</summary>
		public static Button On(this Button b, UnityEngine.Object target, string method)
		{
			b.onClick.AddPersistentListener(target, method);
			return b;
		}

		public static Button On(this Button b, UnityEngine.Object target, string method, object arg)
		{
			b.onClick.AddPersistentListener(target, method, arg);
			return b;
		}

		/// <summary>A click reaching an object of another scene, found when pressed.</summary>
		public static Button OnRun(this Button b, UnityAction action)
		{
			b.onClick.AddListener(action);
			return b;
		}

		public static Text LabelOf(Button b)
		{
			Transform t = b.transform.Find("Text");
			return t != null ? t.GetComponent<Text>() : null;
		}

		/// <summary>An input field with its text component and a placeholder.</summary>
		public static InputField Field(string name, Transform parent, string placeholderKey, bool password = false)
		{
			RectTransform r = UI(name, parent, 0, float.NaN, 500, 50, typeof(Image), typeof(InputField));
			InputField f = r.GetComponent<InputField>();
			Text ph = UI("Placeholder", r, 0, 0, 480, 44, typeof(Text)).GetComponent<Text>();
			ph.color = new Color(0.6f, 0.6f, 0.6f, 1f);
			SetKey(ph, placeholderKey);
			Text tx = UI("Text", r, 0, 0, 480, 44, typeof(Text)).GetComponent<Text>();
			tx.color = Color.white;
			f.textComponent = tx;
			f.placeholder = ph;
			if (password)
			{
				f.contentType = InputField.ContentType.Password;
			}
			f.text = string.Empty;
			return f;
		}

		public static Slider Slide(string name, Transform parent, UnityEngine.Object target, string method)
		{
			RectTransform r = UI(name, parent, 0, float.NaN, 500, 40, typeof(Slider));
			Slider s = r.GetComponent<Slider>();
			s.minValue = 0f;
			s.maxValue = 1f;
			Img("Background", r, 0, 0, 500, 20);
			s.onValueChanged.AddPersistentListener(target, method);
			return s;
		}

		/// <summary>
		/// A UISwitch: an image (the switch; UITransition leaves it unfaded) with "On" and "Off"
		/// children, pressed through its Button.
		/// </summary>
		public static UISwitch Switch(string name, Transform parent, UnityEngine.Object pressTarget, string pressMethod, float x = 0, float y = float.NaN)
		{
			RectTransform r = UI(name, parent, x, y, 120, 50, typeof(Image), typeof(Button), typeof(UISwitch));
			UISwitch sw = r.GetComponent<UISwitch>();
			sw.on = Img("On", r, 30, 0, 50, 40).gameObject;
			sw.off = Img("Off", r, -30, 0, 50, 40).gameObject;
			sw.onChanged = new UnityEvent();
			Button b = r.GetComponent<Button>();
			b.image = r.GetComponent<Image>();
			b.On(pressTarget ?? sw, pressMethod ?? "OnSwitch");
			return sw;
		}

		/// <summary>A spinner shown while a request runs; the screen lists it as busy.</summary>
		public static RectTransform Activity(Transform parent)
		{
			return Img("Activity", parent, 0, -10, 80, 80).rectTransform;
		}

		/// <summary>An avatar image with its mask (UIImageMask).</summary>
		public static UIImageMask Avatar(string name, Transform parent, float x, float y, float size)
		{
			RectTransform r = UI(name, parent, x, y, size, size, typeof(Image), typeof(UIImageMask));
			UIImageMask m = r.GetComponent<UIImageMask>();
			m.image = r.GetComponent<Image>();
			m.MaskTexture = AvatarMask;
			m.defaultAvatar = DefaultAvatar;
			return m;
		}

		static Texture2D avatarMask, defaultAvatar;

		public static Texture2D AvatarMask
		{
			get
			{
				if (avatarMask == null)
				{
					avatarMask = Texture("AvatarMask", Utils.AVATAR_SIZE);
				}
				return avatarMask;
			}
		}

		public static Texture2D DefaultAvatar
		{
			get
			{
				if (defaultAvatar == null)
				{
					defaultAvatar = Texture("DefaultAvatar", Utils.AVATAR_SIZE);
				}
				return defaultAvatar;
			}
		}

		/// <summary>A screen-space canvas root sized to the screen, taking input (GraphicRaycaster).</summary>
		public static RectTransform Canvas(string name)
		{
			RectTransform r = UI(name, null, 0, 0, Screen.width, Screen.height, typeof(Canvas), typeof(GraphicRaycaster));
			r.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
			return r;
		}

		public static UITransition Transition(Component c)
		{
			UITransition t = c.GetComponent<UITransition>();
			return t != null ? t : c.gameObject.AddComponent<UITransition>();
		}
	}
}
