/*
 * Keeps a flat shadow under each registered object. AddObject instantiates ShadowPrefab turned 90°
 * about X and pairs it with its caster by list index; Update moves each shadow to its caster's
 * position with y set to PlaneYCoord. InitLists must run first, since both lists start null.
 */
using UnityEngine;
using System.Collections.Generic;

public class SimpleShadow : MonoBehaviour{
	public GameObject ShadowPrefab;
	public List<GameObject> ShadowCasters;
	private List<GameObject> Shadows;
	public float PlaneYCoord;
	private bool m_bInited = false;
	
	public void InitLists(){
		if (!m_bInited){
			ShadowCasters = new List<GameObject> ();
			Shadows = new List<GameObject> ();
			m_bInited = true;
		}
	}
	
	void OnDestroy(){
		ShadowCasters.Clear ();
		Shadows.Clear ();
	}
	
	// Update is called once per frame
	void Update () {
		for (int i = 0; i < Shadows.Count; ++i){
			Vector3 ShadowPos = ShadowCasters[i].transform.position;
			ShadowPos.y = PlaneYCoord;
			Shadows[i].transform.position = ShadowPos;
		}
	}
	
	public void AddObject(GameObject obj){
		ShadowCasters.Add (obj);
		Vector3 ShadowPos = obj.transform.position;
		Quaternion Rot = Quaternion.identity;
		GameObject Shadow = Instantiate (ShadowPrefab, ShadowPos, Rot) as GameObject;
		Shadow.transform.Rotate (90, 0, 0);
		Shadows.Add (Shadow);
	}
}
