using UnityEngine;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using CodeStage.AntiCheat.ObscuredTypes;

public class PlayerData 
{
	/// <summary>
	/// User name.
	/// </summary>
	public string name = string.Empty;

	/// <summary>
	/// MAIN type of diced.
	/// </summary>
	public ObscuredString diceType = string.Empty;

	/// <summary>
	/// Player identifier.
	/// </summary>
	public ObscuredString id = string.Empty;

	/// <summary>
	/// The dices values.
	/// </summary>
	public List<int> dicesValues = new List<int>();

	/// <summary>
	/// The rethrow dices generate.
	/// </summary>
	public List<int> rethrowDicesGen = new List<int>();

	/// <summary>
	/// The rethrow dices.
	/// </summary>
	public List<int> rethrowDices = new List<int>();

	/// <summary>
	/// The score.
	/// </summary>
	public int score = 0;

	/// <summary>
	/// The win.
	/// </summary>
	public int win = 0;

	/// <summary>
	/// The state.
	/// </summary>
	public int state = 0;

	/// <summary>
	/// The rethrow.
	/// </summary>
	public bool rethrow = false;

	/// <summary>
	/// The facebook identifier.
	/// </summary>
	public string facebookId = string.Empty;

	public string twitterId = string.Empty;

	/// <summary>
	/// Score quorum id
	/// </summary>
	public int scoreTextId = 0;

	/// <summary>
	/// The player picture
	/// </summary>
	public Texture2D avatar = null;

	/// <summary>
	/// If this player loading his avatar, this will be true
	/// </summary>
	public bool avatarStartLoading = false;

	/// <summary>
	/// Whether this player is disconnected.
	/// </summary>
	public bool disconnected = false;

	/// <summary>
	/// Download image if needed
	/// </summary>
	public void LoadAvatar()
	{
		// avatar is cleared first, so until the download completes callers see no picture but
		// avatarStartLoading is true.
		avatarStartLoading = true;
		avatar = null;

		string url = string.Empty;
		string defaultUrl = string.Empty;

		// An uploaded image takes priority; then Facebook, then Twitter. With none of them, no
		// request is made and avatar stays null.
		if (avatarImageId != string.Empty)
		{
			// download picture from GameSparks's server
			new GetUploadedRequest ().SetUploadId (avatarImageId).Send ((response) => {
				User.instance.StartCoroutine(User.instance.LoadUserPicture(response.Url, this, false));
            });
		} 
		else 
		{
			if (facebookId != string.Empty)
			{
				// defaultUrl is always empty here, so it adds nothing to the URL. AVATAR_SIZE is
				// used for both width and height.
				url = string.Format ("{0}http://graph.facebook.com/{1}/picture?width={2}&height={2}", defaultUrl, facebookId, Utils.AVATAR_SIZE);
			} 
			else if (twitterId != string.Empty)
			{
				url = string.Format ("{0}http://res.cloudinary.com/demo/image/twitter_name/w_{1}/{2}.jpg", defaultUrl, Utils.AVATAR_SIZE, twitterId);
			}

			if (url != string.Empty)
			{
				User.instance.StartCoroutine(User.instance.LoadUserPicture(url, this, false));
			}
		}
	}

	/// <summary>
	/// Reads the social identifier. userName must be provided
	/// </summary>
	/// <param name="data">Data.</param>
	public void ReadSocialId(GSData data, string userName)
	{
		facebookId = string.Empty;
		twitterId = string.Empty;

		if (data == null)
		{
			return;
		}

		if(data.ContainsKey ("FB"))
		{
			facebookId = data.GetString ("FB");
		}

		if (data.ContainsKey ("TW"))
		{
			// With a user name, the Twitter id comes from the name, not from the TW value in data.
			if (!string.IsNullOrEmpty(userName))
			{
				// take twitter user id from twitter username by removing "TW_" prefix
				if (userName.StartsWith("TW_") && userName.Length > 4)
				{
					// Takes everything after "TW_"; names of four characters or fewer leave
					// twitterId empty.
					twitterId = userName.Substring(3, userName.Length - 3);	
				}
			}
			else
			{
				twitterId = data.GetString ("TW");
			}
		}
	}

	/// <summary>
	/// Received the credits.
	/// </summary>
	public int credits = 0;

	public string avatarImageId = string.Empty;
}
