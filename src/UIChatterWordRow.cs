/*
 * A chatter word row that passes its stored word id to the workshop when tapped.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIChatterWordRow : MonoBehaviour {
	public Text nameText;
	public Image selectedIcon;
	public UITransition transition;
	[System.NonSerialized] 
	public int wordId;

	public void OnSelectWord() {
		MainMenu.instance.chatterWorkshop.SelectWord(wordId);
	}
}
