/*
 * Rules tab that builds one text block from twelve localized paragraphs each time it becomes
 * active.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRulesTab : UIBaseTab {
	public Text text;

	public override void OnBecomeActive () {
		base.OnBecomeActive();
	
		// Blank lines separate text one and two, texts three to eleven, and text twelve; within
		// each group the texts are split by single line breaks.
		text.text = string.Format ("{0}\n{1}\n\n{2}\n{3}\n{4}\n{5}\n{6}\n{7}\n{8}\n{9}\n{10}\n\n{11}", 
			LocalizationController.GetText("Rules.Text1"),
			LocalizationController.GetText("Rules.Text2"),
			LocalizationController.GetText("Rules.Text3"),
			LocalizationController.GetText("Rules.Text4"),
			LocalizationController.GetText("Rules.Text5"),
			LocalizationController.GetText("Rules.Text6"),
			LocalizationController.GetText("Rules.Text7"),
			LocalizationController.GetText("Rules.Text8"),
			LocalizationController.GetText("Rules.Text9"),
			LocalizationController.GetText("Rules.Text10"),
			LocalizationController.GetText("Rules.Text11"),
			LocalizationController.GetText("Rules.Text12")
		);
	}
}
