/*
 * On Awake, snaps the first ScrollRect here or below to top-left.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAutoScrollUp : MonoBehaviour {
	private void Awake()
	{
		var verticalScrollbar = GetComponentInChildren<ScrollRect>();
		verticalScrollbar.normalizedPosition = new Vector2(0, 1);
	}
}
