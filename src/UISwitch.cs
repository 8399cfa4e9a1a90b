using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Switch.
/// </summary>
public class UISwitch : MonoBehaviour 
{
	/// <summary>
	/// The on changed.
	/// </summary>
	public UnityEvent onChanged;

	/// <summary>
	/// The on.
	/// </summary>
	public GameObject on;

	/// <summary>
	/// The off.
	/// </summary>
	public GameObject off;

	/// <summary>
	/// The state on.
	/// </summary>
	public bool stateOn = true;

	/// <summary>
	/// Applying the serialized state at start also fires onChanged once.
	/// </summary>
	void Start()
	{
		SetState (stateOn);
	}

	public void OnSwitch()
	{
		SetState (!stateOn);
	}

	/// <summary>
	/// Every call invokes onChanged, even when the state has not changed.
	/// </summary>
	private void SetState(bool state)
	{
		stateOn = state;

		on.SetActive (state);
		off.SetActive (!state);

		// notify changed
		if (onChanged != null)
		{
			onChanged.Invoke ();
		}
	}
}
