/*
 * Loads a table texture in the background and applies it to this renderer. Awake requests a
 * TextAsset under ArenaTableTextures, with "low_" in front unless high details are on. Update
 * polls the request, decodes the bytes with LoadImage and assigns the result. If the opponent has
 * disconnected, nothing is requested and IsLoaded stays false.
 */
using UnityEngine;

public class TableTextureLoader : MonoBehaviour
{
	public string textureName;
	private ResourceRequest resourceRequest;
	
	private bool loaded;
	private Texture2D loadedTexture;

	// Use this for initialization
	public void Awake()
	{		
		if (User.instance.opponent.disconnected) return;
		
		string q = User.instance.IsHighDetails() ? string.Empty : "low_";
		resourceRequest = Resources.LoadAsync(string.Format("ArenaTableTextures/{0}{1}", q, textureName));
	}
	
	void Update()
	{
		if (resourceRequest != null && resourceRequest.isDone)
		{			
			if (resourceRequest.asset != null)
			{
				TextAsset tex = (TextAsset)resourceRequest.asset;
				Texture2D tmpTex = new Texture2D(2, 2);
				
				if (tmpTex.LoadImage(tex.bytes))
				{
					GetComponent<Renderer>().material.mainTexture = tmpTex;
					loadedTexture = tmpTex;
				}
				else
				{
					Destroy(tmpTex);
				}
				
				Resources.UnloadAsset(tex);
			}
			
			resourceRequest = null;
			
			// Set once the request finishes, even when the asset is missing or does not decode.
			loaded = true;
		}
	}
	
	public bool IsLoaded()
    {
		return loaded;
    }

	void OnDestroy()
	{
		if (loadedTexture != null)
		{
			// The decoded texture belongs to this component and is destroyed with it.
			Destroy(loadedTexture);
		}
	}
	
}
