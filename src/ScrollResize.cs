/*
 * Fades a UI element by how far it has moved past the horizontal edges of a parent rect, with both
 * rects measured in the main menu canvas's space. SetData must run before Update, because Update
 * uses the rect and transition that SetData stores.
 */
using UnityEngine;

public class ScrollResize : MonoBehaviour
{
	private UITransition transition ;
	private float oldFade;
	/// <summary>
	/// Centre of the parent, measured once in SetData; later moves of the parent are not picked up.
	/// </summary>
	private Vector2 ParentPos;
	private Vector2 selfSize = Vector2.zero;
	private Vector2 ParentSize = Vector2.zero;
	private RectTransform rectTransform;
	
	// Use this for initialization
	void Start ()
	{
		// Starting at 1 means a fully visible element gets no Fade call until the value changes.
		oldFade = 1;
	}
	
	public void SetData(RectTransform rect,UITransition tran)
	{
		rectTransform = GetComponent<RectTransform>();
		selfSize = GetComponent<RectTransform>().sizeDelta;
		transition = tran;
		Vector3[] Corners = new Vector3[4];
		rect.GetComponent<RectTransform>().GetWorldCorners(Corners);
		for(int i=0;i<4;i++){
			Corners[i] = MainMenu.instance.canvas.InverseTransformPoint(Corners[i]);} 
		ParentSize = rect.sizeDelta;
		ParentPos.x = (Corners[0].x + Corners[3].x) / 2;
		ParentPos.y = (Corners[0].y + Corners[1].y) / 2;
	}
	
	public void RecalcAlpha()
	{
		// The computed fade is always between 0 and 1, so -1 forces the next Update to resend it.
		oldFade = -1;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// No fade is computed while the lock screen is locked.
		if (UILockScreen.instance.IsLocked())
			return;

		Vector2 position;
		float fade;
		Vector3[] Corners = new Vector3[4];
		rectTransform.GetWorldCorners(Corners);
		for(int i=0;i<4;i++)
		{
			Corners[i] = MainMenu.instance.canvas.InverseTransformPoint(Corners[i]);
		} 
		// Averaging the bottom-left and bottom-right corners gives the centre x; bottom-left and
		// top-left give the centre y.
		position.x = (Corners[0].x + Corners[3].x) / 2;
		position.y = (Corners[0].y + Corners[1].y) / 2;
		fade = 1;
		float selfx = selfSize.x/5;
		// Within 100 units inside an edge, the alpha ramps linearly. Example: parent centre 0,
		// width 800, element centre -420, selfx 40 gives (-380+400)/100 = 0.2.
		if(position.x + selfx < ParentPos.x - ParentSize.x/2 + 100 && position.x + selfx >= ParentPos.x - ParentSize.x/2)
			fade = (position.x + selfx - (ParentPos.x - ParentSize.x/2))/100;
		else if(position.x + selfx < ParentPos.x - ParentSize.x/2)
			fade = 0;
		else if(position.x - selfx > ParentPos.x + ParentSize.x/2 - 100 && position.x - selfx <= ParentPos.x + ParentSize.x/2)
			fade = (ParentPos.x + ParentSize.x/2 - (position.x - selfx))/100;
		else if(position.x - selfx > ParentPos.x + ParentSize.x/2)
			fade = 0;
		// Fade is called only when the alpha changes.
		if(!Mathf.Approximately(fade,oldFade)){
			oldFade = fade;
			transition.Fade(fade);
		}
	}
}
