// Stand-in only (no Unity counterpart): what the console host needs in place of the renderer and the input module:
// whether a Graphic would be seen, whether a control could be used, and delivering a player's taps, presses and typing.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public static class UIStandIn
	{
		static readonly Dictionary<int, PointerEventData> pressed = new Dictionary<int, PointerEventData>();

		// Walks the enabled CanvasGroups at and above t (stopping after one with ignoreParentGroups): false if one fails test.
		internal static bool GroupsAllow(Transform t, Func<CanvasGroup, bool> test)
		{
			for (; t != null; t = t.parent)
			{
				bool stop = false;
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (!g.enabled) continue;
					if (!test(g)) return false;
					stop |= g.ignoreParentGroups;
				}
				if (stop) break;
			}
			return true;
		}

		// The colour's alpha times the alphas of the CanvasGroups above it.
		public static float Alpha(Graphic g)
		{
			float a = g.color.a;
			GroupsAllow(g.transform, cg => { a *= cg.alpha; return true; });
			return a;
		}

		// Drawn and not transparent: active and enabled, under an enabled Canvas, alpha (with the CanvasGroups) above 0,
		// not wholly outside an active RectMask2D above it.
		public static bool IsVisible(Graphic g)
		{
			if (g == null || !g.IsActive()) return false;
			Canvas c = g.canvas;
			return c != null && c.isActiveAndEnabled && Alpha(g) > 0 && !Clipped(g);
		}

		static bool Clipped(Graphic g)
		{
			Vector3[] m = new Vector3[4], r = new Vector3[4];
			g.rectTransform.GetWorldCorners(r);
			for (Transform t = g.transform.parent; t != null; t = t.parent)
			{
				RectMask2D mask = t.GetComponent<RectMask2D>();
				if (mask == null || !mask.IsActive()) continue;
				mask.rectTransform.GetWorldCorners(m);
				if (r[2].x <= m[0].x || m[2].x <= r[0].x || r[2].y <= m[0].y || m[2].y <= r[0].y) return true;
			}
			return false;
		}

		// Taps reach it: the nearest GraphicRaycaster above it is active and enabled and no CanvasGroup blocks raycasts.
		public static bool ReceivesTaps(Component c)
		{
			if (c == null || !c.gameObject.activeInHierarchy) return false;
			GraphicRaycaster r = c.GetComponentInParent<GraphicRaycaster>();
			return r != null && r.IsActive() && GroupsAllow(c.transform, g => g.blocksRaycasts);
		}

		// A player could use it: active and enabled, interactable (CanvasGroups too), taps reach it. Whether another
		// Graphic covers it is not checked: Raycast tells that.
		public static bool CanPress(Selectable s)
		{
			return s != null && s.IsActive() && s.IsInteractable() && ReceivesTaps(s);
		}

		// Presses a button as a click on it would; false (nothing done) when it cannot be pressed.
		public static bool Press(Button b)
		{
			if (!CanPress(b)) return false;
			// As Unity's event system does, an exception in a handler is logged and the game goes on.
			try { b.onClick.Invoke(); }
			catch (Exception e) { Debug.LogException(e); }
			return true;
		}

		// Types into a field and leaves it: sets text (onValueChanged fires if it changed), then fires onEndEdit.
		public static bool Type(InputField f, string value)
		{
			if (!CanPress(f)) return false;
			EventSystem es = EventSystem.current;
			if (es != null) es.SetSelectedGameObject(f.gameObject);
			f.text = value;
			f.onEndEdit.Invoke(f.text);
			return true;
		}

		// Drags a slider to a value (clamped; onValueChanged fires if it changed).
		public static bool Type(Slider s, float value)
		{
			if (!CanPress(s)) return false;
			s.value = value;
			return true;
		}

		// The topmost Graphic under a screen point that takes taps (raycastTarget, active and enabled, ReceivesTaps),
		// as Unity's GraphicRaycaster finds it: highest Canvas sortingOrder, then last in hierarchy order. Transparent
		// Graphics are hit too, as in Unity.
		public static Graphic Raycast(Vector2 screenPoint)
		{
			Graphic best = null;
			int bestSort = int.MinValue;
			foreach (GameObject root in EngineHost.RootObjects()) Collect(root.transform, screenPoint, ref best, ref bestSort);
			return best;
		}

		static void Collect(Transform t, Vector2 p, ref Graphic best, ref int bestSort)
		{
			if (!t.gameObject.activeInHierarchy) return;
			foreach (Graphic g in t.GetComponents<Graphic>())
			{
				if (!g.raycastTarget || !g.IsActive() || !ReceivesTaps(g)) continue;
				if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, p)) continue;
				Canvas c = g.GetComponentInParent<GraphicRaycaster>().GetComponent<Canvas>();
				int sort = c != null ? c.sortingOrder : 0;
				if (sort >= bestSort) { best = g; bestSort = sort; }
			}
			for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), p, ref best, ref bestSort);
		}

		// A finger or mouse button going down at a screen point: OnPointerDown to the first object, from the hit one
		// up, that handles it (as Unity's input module). Returns the hit object, or null.
		public static GameObject PointerDown(Vector2 screenPoint, int pointerId = 0)
		{
			Graphic hit = Raycast(screenPoint);
			EventSystem es = EventSystem.current;
			PointerEventData ed = new PointerEventData(es);
			ed.pointerId = pointerId;
			ed.position = ed.pressPosition = screenPoint;
			ed.button = PointerEventData.InputButton.Left;
			ed.clickCount = 1;
			ed.clickTime = Time.time;
			pressed[pointerId] = ed;
			if (es != null) es.SetSelectedGameObject(null);
			if (hit == null) return null;
			GameObject go = hit.gameObject;
			ed.rawPointerPress = ed.pointerEnter = go;
			GameObject press = ExecuteEvents.ExecuteHierarchy(go, ed, ExecuteEvents.pointerDownHandler);
			ed.pointerPress = press != null ? press : ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
			ed.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(go);
			return go;
		}

		// The same pointer moving to a screen point: 10 pixels from the press (EventSystem.pixelDragThreshold) a drag of
		// the first object, from the hit one up, that handles drags starts (the pressed object, if another, gets
		// OnPointerUp and no click); then OnDrag on each move.
		public static void PointerMove(Vector2 screenPoint, int pointerId = 0)
		{
			PointerEventData ed;
			if (!pressed.TryGetValue(pointerId, out ed) || ed.pointerDrag == null) return;
			ed.delta = screenPoint - ed.position;
			ed.position = screenPoint;
			if (!ed.dragging && (screenPoint - ed.pressPosition).sqrMagnitude >= 100)
			{
				ed.dragging = true;
				if (ed.pointerPress != ed.pointerDrag)
				{
					ExecuteEvents.Execute(ed.pointerPress, ed, ExecuteEvents.pointerUpHandler);
					ed.pointerPress = null;
				}
			}
			if (ed.dragging) ExecuteEvents.Execute(ed.pointerDrag, ed, ExecuteEvents.dragHandler);
		}

		// The same pointer going up at a screen point: OnPointerUp to the pressed object, then OnPointerClick when the
		// click handler under the point now is that same object; OnEndDrag ends a drag. Returns the object hit now, or null.
		public static GameObject PointerUp(Vector2 screenPoint, int pointerId = 0)
		{
			PointerEventData ed;
			if (!pressed.TryGetValue(pointerId, out ed)) return null;
			pressed.Remove(pointerId);
			ed.position = screenPoint;
			Graphic hit = Raycast(screenPoint);
			GameObject go = hit != null ? hit.gameObject : null;
			if (ed.pointerPress != null)
			{
				ExecuteEvents.Execute(ed.pointerPress, ed, ExecuteEvents.pointerUpHandler);
				if (go != null && ExecuteEvents.GetEventHandler<IPointerClickHandler>(go) == ed.pointerPress)
					ExecuteEvents.Execute(ed.pointerPress, ed, ExecuteEvents.pointerClickHandler);
			}
			if (ed.dragging) ExecuteEvents.Execute(ed.pointerDrag, ed, ExecuteEvents.endDragHandler);
			return go;
		}

		// A quick tap: PointerDown then PointerUp at the same point. Returns the object first hit, or null.
		public static GameObject Tap(Vector2 screenPoint, int pointerId = 0)
		{
			GameObject go = PointerDown(screenPoint, pointerId);
			PointerUp(screenPoint, pointerId);
			return go;
		}
	}
}
