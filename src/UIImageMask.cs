/*
 * Shows an avatar in an Image as a sprite cut by MaskTexture, falling back to a masked default
 * avatar when given null; Start fills in only an unset sprite, and OnDestroy destroys the texture
 * behind the current sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIImageMask : MonoBehaviour 
{
	public Image image;

	public Texture2D MaskTexture;
	public Texture2D defaultAvatar;

	private Texture2D defaultAvatarMasked;

	void Start()
	{
		if (image.sprite == null)
		{
			UpdateImage (null);
		}
	}

	public void UpdateImage(Texture2D newImage)
	{
		Vector2 pivot = new Vector2 (0.5f, 0.5f);

		if (newImage == null)
		{
			// The masked default is built once and reused by every later null call.
			if (defaultAvatarMasked == null)
			{
				defaultAvatarMasked = Utils.CreateAvatarMask (MaskTexture, defaultAvatar);
			}

			if (defaultAvatarMasked != null)
			{
				image.sprite = Sprite.Create (defaultAvatarMasked, new Rect (0, 0, Utils.AVATAR_SIZE, Utils.AVATAR_SIZE), pivot);
			}

			return;
		}
		
		newImage = Utils.CreateMaskedAvatar (MaskTexture, newImage);
		if (newImage != null)
		{
			image.sprite = Sprite.Create (newImage, new Rect (0, 0, Utils.AVATAR_SIZE, Utils.AVATAR_SIZE), pivot);
		}
	}

	// destructor
	void OnDestroy()
	{
		if (image.sprite != null)
		{
			// Whichever texture backs the current sprite, default or supplied, is destroyed here.
			Destroy (image.sprite.texture);
		}
		image.sprite = null;
	}
}
