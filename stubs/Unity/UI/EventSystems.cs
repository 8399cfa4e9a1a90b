// Stand-in for the Unity engine: UnityEngine.EventSystems (UIBehaviour, EventSystem, BaseRaycaster, pointer event
// data and handler interfaces). There is no input module: the host delivers taps and drags through UnityEngine.UI.UIStandIn,
// which raycasts the UI and sends the pointer and drag events the way Unity's input module does.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public abstract class BaseRaycaster : UIBehaviour
	{
	}

	public class EventSystem : UIBehaviour
	{
		static EventSystem cur;
		GameObject selected;

		// The EventSystem in the scene (the first one found when none was set).
		public static EventSystem current
		{
			get
			{
				if (cur == null) cur = FindObjectOfType<EventSystem>();
				return cur;
			}
			set { cur = value; }
		}

		public GameObject currentSelectedGameObject { get { return selected; } }

		public void SetSelectedGameObject(GameObject selected) { this.selected = selected; }
	}

	public class BaseEventData
	{
		readonly EventSystem system;

		public BaseEventData(EventSystem eventSystem) { system = eventSystem; }

		public GameObject selectedObject { get { return system != null ? system.currentSelectedGameObject : null; } }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 pressPosition { get; set; }
		public Vector2 delta { get; set; }
		public InputButton button { get; set; }
		public int clickCount { get; set; }
		public float clickTime { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject rawPointerPress { get; set; }
		public GameObject pointerEnter { get; set; }
		public GameObject pointerDrag { get; set; }
		public bool dragging { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		// Whether a component takes events: a Behaviour only while active and enabled.
		static bool Takes(Component c)
		{
			Behaviour b = c as Behaviour;
			return b == null ? c.gameObject.activeInHierarchy : b.isActiveAndEnabled;
		}

		static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
		{
			List<T> l = new List<T>();
			if (go == null) return l;
			foreach (Component c in go.GetComponents<Component>())
				if (c is T && Takes(c)) l.Add((T)(object)c);
			return l;
		}

		public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler { return Handlers<T>(go).Count > 0; }

		// The object itself or its nearest parent that has a handler of type T.
		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
				if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
			return null;
		}

		// Calls every handler of type T on the object; true if there was one.
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			List<T> l = Handlers<T>(target);
			foreach (T h in l) functor(h, eventData);
			return l.Count > 0;
		}

		// Executes on the first object, from root up through its parents, that handles T; returns it.
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			GameObject go = GetEventHandler<T>(root);
			if (go != null) Execute(go, eventData, functor);
			return go;
		}

		public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
		public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData)d);
		public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);
		public static readonly EventFunction<IDragHandler> dragHandler = (h, d) => h.OnDrag((PointerEventData)d);
		public static readonly EventFunction<IEndDragHandler> endDragHandler = (h, d) => h.OnEndDrag((PointerEventData)d);
	}
}
