using UnityEngine;
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Fires OnPress on pointer down, not on release, unlike a standard Button click.
/// </summary>
public class UIPressHandler : MonoBehaviour, IPointerDownHandler
{
	[Serializable]
	public class ButtonPressEvent : UnityEvent {}

	public ButtonPressEvent OnPress = new ButtonPressEvent();

	/// <summary>
	/// Called by a BaseInputModule when a press has been detected on a GameObject.
	/// </summary>
	public void OnPointerDown(PointerEventData eventData)
	{
		OnPress.Invoke();
	}
}
