/*
 * Relays a tap on the name to its parent row, if one is assigned.
 */
using UnityEngine;

public class UIChatterWorkshopNameTap : MonoBehaviour {
	public UIChatterWordRow parentRow;

	public void OnTap() {
		if (parentRow != null) {
			parentRow.OnSelectWord();
		}
	}
}
