using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Custom localization script
/// </summary>
public class UILocalizedText : MonoBehaviour 
{
	/// <summary>
	/// References to text field.
	/// </summary>
	private Text text;

	/// <summary>
	/// Id to localized text in a resource files.
	/// </summary>
	public string localizedText = string.Empty;

	/// <summary>
	/// On start.
	/// </summary>
	void Start () 
	{
		text = GetComponent<Text>();
		UpdateTextLocalization();
	}

	/// <summary>
	/// Update text localization. Called on Start or when we need to 
	/// update text field in runtime.
	/// </summary>
	public void UpdateTextLocalization ()
	{
		if (text != null)
		{
			text.text = LocalizationController.GetText (localizedText);
		}
	}
}
