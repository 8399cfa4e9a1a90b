using UnityEngine;
using System.Text.RegularExpressions;

/// <summary>
/// Shared constants and helpers: UI fade times and colors, chat and avatar sizes, the scale
/// between Unity and Bullet units, dice goods codes, email checks and avatar pixel work.
/// </summary>
public static class Utils
{
	/// <summary>
	/// Seconds a message box takes to fade in.
	/// </summary>
	public const float MESSAGEBOX_FADE_IN_TIME = 0.3f;

	/// <summary>
	/// Seconds a message box takes to fade out.
	/// </summary>
	public const float MESSAGEBOX_FADE_OUT_TIME = 0.3f;

	/// <summary>
	/// Seconds a tab takes to fade in.
	/// </summary>
	public const float PANEL_FADE_IN_TIME = 0.4f;

	/// <summary>
	/// Seconds a tab takes to fade out; MainMenu waits as long before it swaps tabs.
	/// </summary>
	public const float PANEL_FADE_OUT_TIME = 0.4f;

	/// <summary>
	/// Seconds the tab behind a message box takes to fade when the box opens or closes.
	/// </summary>
	public const float PANEL_TO_MESSAGEBOX_FADE_OUT_TIME = 0.3f;

	/// <summary>
	/// Seconds a cell of a page view takes to fade in.
	/// </summary>
	public const float ITEM_FADE_TIME = 0.3f;

	/// <summary>
	/// Tint of the selected sub panel button in the panel menus.
	/// </summary>
	public static readonly Color SUB_PANEL_BUTTON_COLOR = new Color(1f, 0.78f, 0.25f, 1f);

	/// <summary>
	/// Chat phrases a player takes into a match (the slots of the arena's chat selector).
	/// </summary>
	public const int CHAT_INGAME_COUNT = 6;

	/// <summary>
	/// Chat phrases there are: ids 1 to CHATTER_WORDS_COUNT, each with the text "Chatter.{id}".
	/// </summary>
	public const int CHATTER_WORDS_COUNT = 24;

	/// <summary>
	/// Width and height in pixels of an avatar, as uploaded and as shown.
	/// </summary>
	public const int AVATAR_SIZE = 128;

	/// <summary>
	/// Bullet units per Unity unit. Positions go into the physics world multiplied by this and come
	/// back multiplied by 0.026, its inverse.
	/// </summary>
	public const float BULLET_SCALE_FACTOR = 1f / 0.026f;

	/// <summary>
	/// Recorded throws per side in Resources/Physics/{scene}: player1{0..N-1} and player2{0..N-1}.
	/// </summary>
	public const int EASY_PHYSICS_STEP_COUNT = 2;

	/// <summary>
	/// Store page opened by RateUs.
	/// </summary>
	public const string STORE_URL = "https://play.google.com/store/apps/details?id=com.example.dice";

	/// <summary>
	/// Dice goods codes in the order of LevelController.dicePrefab and MainMenu.dicesImages. Index
	/// 9 is the colored set, whose five dice each have their own prefab.
	/// </summary>
	private static readonly string[] DICE_CODES =
	{
		"CLASSIC_DICE",
		"DICE_1",
		"DICE_2",
		"DICE_3",
		"DICE_4",
		"DICE_5",
		"DICE_6",
		"DICE_7",
		"GOLDEN_DICE",
		"COLORED_DICE"
	};

	/// <summary>
	/// The dice sold for real money through the store (Purchaser's "iap_goldendice").
	/// </summary>
	private const string GOLDEN_DICE_CODE = "GOLDEN_DICE";

	public enum EMAIL_VALIDATION_STATE
	{
		VALID,
		INVALID,
		/// <summary>
		/// No email given; it is allowed, since an email is optional.
		/// </summary>
		EMPTY
	}

	private static readonly Regex emailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s\.]+$");

	public static BulletSharp.Math.Vector3 UVec3ToBVec3(Vector3 v)
	{
		return new BulletSharp.Math.Vector3(v.x, v.y, v.z);
	}

	public static Vector3 BVec3ToUVec3(BulletSharp.Math.Vector3 v)
	{
		return new Vector3(v.X, v.Y, v.Z);
	}

	public static BulletSharp.Math.Quaternion UQuaternionToBQuaternion(Quaternion q)
	{
		return new BulletSharp.Math.Quaternion(q.x, q.y, q.z, q.w);
	}

	public static Quaternion BQuaternionToUQuaternion(BulletSharp.Math.Quaternion q)
	{
		return new Quaternion(q.X, q.Y, q.Z, q.W);
	}

	/// <summary>
	/// Index of a dice code in the dice prefabs and images. An unknown or empty code gives 0, the
	/// classic dice.
	/// </summary>
	public static int GetDiceIndexByCode(string code)
	{
		if (string.IsNullOrEmpty(code))
		{
			return 0;
		}
		for (int i = 0; i < DICE_CODES.Length; i++)
		{
			if (DICE_CODES[i] == code)
			{
				return i;
			}
		}
		return 0;
	}

	public static bool IsGoldenDice(string code)
	{
		return code == GOLDEN_DICE_CODE;
	}

	/// <summary>
	/// An empty or blank text is EMPTY, which the forms accept; otherwise the text must look like
	/// name@domain.zone.
	/// </summary>
	public static EMAIL_VALIDATION_STATE IsValidEmail(string text)
	{
		if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
		{
			return EMAIL_VALIDATION_STATE.EMPTY;
		}
		return emailRegex.IsMatch(text.Trim()) ? EMAIL_VALIDATION_STATE.VALID : EMAIL_VALIDATION_STATE.INVALID;
	}

	public static void RateUs()
	{
		Application.OpenURL(STORE_URL);
	}

	/// <summary>
	/// A new texture of the given size, sampled bilinearly from the source. Throws when the source
	/// is missing or empty.
	/// </summary>
	public static Texture2D RescaleTexture(Texture2D source, int width, int height)
	{
		return Resample(source, 0, 0, source.width, source.height, width, height);
	}

	/// <summary>
	/// The avatar shown when the player has none: the default picture cut to the mask, or, with no
	/// default picture, the mask's own shape in white.
	/// </summary>
	public static Texture2D CreateAvatarMask(Texture2D mask, Texture2D defaultAvatar)
	{
		if (defaultAvatar == null || defaultAvatar.width == 0 || defaultAvatar.height == 0)
		{
			Color[] pixels = new Color[AVATAR_SIZE * AVATAR_SIZE];
			for (int i = 0; i < pixels.Length; i++)
			{
				pixels[i] = Color.white;
			}
			return ApplyMask(mask, pixels);
		}
		return CreateMaskedAvatar(mask, defaultAvatar);
	}

	/// <summary>
	/// A square AVATAR_SIZE picture: the middle square of the image, scaled, with the pixels outside
	/// the mask made transparent. The mask's alpha is used when a mask texture is given, else a
	/// circle filling the square.
	/// </summary>
	public static Texture2D CreateMaskedAvatar(Texture2D mask, Texture2D image)
	{
		if (image == null || image.width == 0 || image.height == 0)
		{
			return null;
		}
		int side = Mathf.Min(image.width, image.height);
		int x = (image.width - side) / 2;
		int y = (image.height - side) / 2;
		Texture2D square = Resample(image, x, y, side, side, AVATAR_SIZE, AVATAR_SIZE);
		return ApplyMask(mask, square.GetPixels());
	}

	/// <summary>
	/// Samples the block (x, y, blockWidth, blockHeight) of the source into a width x height texture.
	/// </summary>
	private static Texture2D Resample(Texture2D source, int x, int y, int blockWidth, int blockHeight, int width, int height)
	{
		if (source == null)
		{
			throw new System.ArgumentNullException("source");
		}
		if (source.width == 0 || source.height == 0 || width <= 0 || height <= 0)
		{
			throw new System.ArgumentException("Can't rescale an empty texture");
		}
		Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, false);
		Color[] pixels = new Color[width * height];
		for (int j = 0; j < height; j++)
		{
			// Pixel centres of the result, mapped into the block and then to the source's uv.
			float v = (y + (j + 0.5f) * blockHeight / height) / source.height;
			for (int i = 0; i < width; i++)
			{
				float u = (x + (i + 0.5f) * blockWidth / width) / source.width;
				pixels[j * width + i] = SampleClamped(source, u, v);
			}
		}
		result.SetPixels(pixels);
		result.Apply();
		return result;
	}

	/// <summary>
	/// Bilinear sample that never wraps around the edges, whatever the texture's wrap mode.
	/// </summary>
	private static Color SampleClamped(Texture2D source, float u, float v)
	{
		float fx = u * source.width - 0.5f;
		float fy = v * source.height - 0.5f;
		int x0 = Mathf.FloorToInt(fx);
		int y0 = Mathf.FloorToInt(fy);
		float tx = fx - x0;
		float ty = fy - y0;
		int x1 = Mathf.Clamp(x0 + 1, 0, source.width - 1);
		int y1 = Mathf.Clamp(y0 + 1, 0, source.height - 1);
		x0 = Mathf.Clamp(x0, 0, source.width - 1);
		y0 = Mathf.Clamp(y0, 0, source.height - 1);
		Color bottom = Color.Lerp(source.GetPixel(x0, y0), source.GetPixel(x1, y0), tx);
		Color top = Color.Lerp(source.GetPixel(x0, y1), source.GetPixel(x1, y1), tx);
		return Color.Lerp(bottom, top, ty);
	}

	/// <summary>
	/// Multiplies the alpha of AVATAR_SIZE square pixels by the mask and returns them as a texture.
	/// </summary>
	private static Texture2D ApplyMask(Texture2D mask, Color[] pixels)
	{
		bool useMaskTexture = mask != null && mask.width > 0 && mask.height > 0;
		float radius = AVATAR_SIZE / 2f;
		for (int j = 0; j < AVATAR_SIZE; j++)
		{
			for (int i = 0; i < AVATAR_SIZE; i++)
			{
				float alpha;
				if (useMaskTexture)
				{
					alpha = SampleClamped(mask, (i + 0.5f) / AVATAR_SIZE, (j + 0.5f) / AVATAR_SIZE).a;
				}
				else
				{
					// A one pixel soft edge keeps the circle from looking jagged.
					float dx = i + 0.5f - radius;
					float dy = j + 0.5f - radius;
					float distance = Mathf.Sqrt(dx * dx + dy * dy);
					alpha = Mathf.Clamp01(radius - distance + 0.5f);
				}
				Color c = pixels[j * AVATAR_SIZE + i];
				c.a *= alpha;
				pixels[j * AVATAR_SIZE + i] = c;
			}
		}
		Texture2D result = new Texture2D(AVATAR_SIZE, AVATAR_SIZE, TextureFormat.RGBA32, false);
		result.SetPixels(pixels);
		result.Apply();
		return result;
	}
}
