// Sign up, log in, Facebook and Twitter sign-in, the profile, the avatar and the
// account-data failure, through the boxes of the host's Boot scene and the game server stand-in.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class AccountTests
	{
		/// <summary>
		/// The main menu line with the 100 credits a new account starts with; tests wait for it to
		/// know sign-in has finished.
		/// </summary>
		const string Menu = "text mainMenu/credits \"Credits: | 100\"";

		/// <summary>Waits for the error box, closes it and returns what it said.</summary>
		static string Error(Play p)
		{
			string screen = Ready(p, "text normal/Message");
			p.Do("send normal/OK OnClick", "wait 1");
			// The line is taken from the screen captured before OK was pressed, so the message is
			// still there after the box has closed.
			return screen.Split('\n').First(l => l.StartsWith("text normal/Message"));
		}

		/// <summary>Waits for the text and for input to be unlocked (a box fading in takes no input).</summary>
		static string Ready(Play p, string text, float limit = 30)
		{
			p.WaitFor(text, limit);
			// At most 40 waits of 0.25 s, so a box still fading in gets about 10 s of game time to
			// unlock input.
			for (int i = 0; i < 40 && p.Screen().StartsWith("(input locked)"); i++)
			{
				p.Game.Wait(0.25f);
			}
			// A limit of 0 checks the text once more after the lock wait, so the returned screen
			// is the unlocked one.
			return p.WaitFor(text, 0);
		}

		/// <summary>Signs a new account up in this game and waits for the main menu.</summary>
		static string SignUp(Play p, string login, string email = "")
		{
			Ready(p, "button welcome/SignUp");
			p.SignUp(login, email);
			return Ready(p, Menu);
		}

		/// <summary>Signs a new account up in a game of its own; returns that game's data folder (the kept session).</summary>
		static string Account(string login, string email = "")
		{
			using (Play p = new Play())
			{
				SignUp(p, login, email);
				// Data is read before the using block disposes the game; the folder keeps the
				// session for a later Play(data).
				return p.Data;
			}
		}

		static string Avatar(string screen, string obj)
		{
			// Returns the text after the last "avatar " on the first line that contains obj,
			// quotes trimmed. For a line `avatar profile/avatar "x"` the split gives "",
			// "profile/" and "\"x\"", so the result is x.
			return screen.Split('\n').First(l => l.Contains(obj)).Split(new[] { "avatar " }, StringSplitOptions.None).Last().Trim('"');
		}

		static string Photo(string name)
		{
			return "http://127.0.0.1:" + Play.Server.Port + "/photo/" + name;
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void SignUpSignsInWithTheNewAccount(bool withEmail)
		{
			using (Play p = new Play())
			{
				string login = Play.NewLogin("signup");
				// An empty email signs up without one; the profile field must then read "".
				string email = withEmail ? login + "@example.com" : "";
				SignUp(p, login, email);
				p.Do("send mainMenu/Avatar OnClick");
				string screen = Ready(p, "text profile/login \"" + login + "\"");
				Assert.Contains("field profile/email \"" + email + "\"", screen);
				Assert.True(User.instance.IsAuthorized());
			}
		}

		[Theory]
		[InlineData("", "a", "p", "p", "", "Enter a nickname.")]
		[InlineData("A", " ", "p", "p", "", "Enter a login.")]
		[InlineData("A", "a", " ", " ", "", "Enter a password.")]
		[InlineData("A", "a", "p", "q", "", "The passwords do not match.")]
		[InlineData("A", "a", "p", "p", "a@b", "The email address is not valid.")]
		public void SignUpChecksEachField(string nick, string login, string password, string confirm, string email, string message)
		{
			using (Play p = new Play())
			{
				Ready(p, "welcome/SignUp");
				p.Do("send welcome/SignUp OnClick", "wait 1", "type signup/nickName \"" + nick + "\"", "type signup/userName \"" + login + "\"",
					"type signup/password \"" + password + "\"", "type signup/confirmPassword \"" + confirm + "\"", "type signup/email " + email,
					"send signup/SignUp OnClick");
				Assert.Contains(message, Error(p));
				// After the box closes the sign-up form is still shown, so the player can correct
				// the field.
				Ready(p, "field signup/nickName");
			}
		}

		[Fact]
		public void SignUpWithATakenLoginSaysSo()
		{
			string login = Play.NewLogin("taken");
			// The login is taken by an account made in another game, so this game starts at the
			// welcome screen.
			Account(login);
			using (Play p = new Play())
			{
				Ready(p, "button welcome/SignUp");
				p.SignUp(login);
				Assert.Contains("This login is already taken.", Error(p));
				Ready(p, "button signup/SignUp \"Sign up\"");
			}
		}

		[Fact]
		public void LogInChecksTheFieldsAndTheServersAnswerThenSignsIn()
		{
			string login = Play.NewLogin("login");
			Account(login);
			using (Play p = new Play())
			{
				Ready(p, "welcome/LogIn");
				// The first LogIn press is sent with both fields empty.
				p.Do("send welcome/LogIn OnClick", "wait 1", "send login/LogIn OnClick");
				Assert.Contains("Enter a login.", Error(p));
				p.Do("type login/login " + login, "send login/LogIn OnClick");
				Assert.Contains("Enter a password.", Error(p));
				// An unknown login gives the same message as a wrong password.
				p.Do("type login/login nobody" + login, "type login/password x", "send login/LogIn OnClick");
				Assert.Contains("Wrong login or password.", Error(p));
				// "pw" followed by the login is the password this test expects Play.SignUp to have
				// set.
				p.Do("type login/login " + login, "type login/password pw" + login, "send login/LogIn OnClick");
				Ready(p, Menu);
			}
		}

		[Fact]
		public void RepeatedWrongPasswordsLockTheAccount()
		{
			string login = Play.NewLogin("lock");
			Account(login);
			using (Play p = new Play())
			{
				Ready(p, "welcome/LogIn");
				p.Do("send welcome/LogIn OnClick", "wait 1", "type login/login " + login);
				// Four wrong passwords get the plain message; the fifth reports the lock, and
				// after it even the right password is refused.
				for (int i = 0; i < 4; i++)
				{
					p.Do("type login/password wrong", "send login/LogIn OnClick");
					Assert.Contains("Wrong login or password.", Error(p));
				}
				p.Do("type login/password wrong", "send login/LogIn OnClick");
				Assert.Contains("locked", Error(p));
				p.Do("type login/password pw" + login, "send login/LogIn OnClick");
				Assert.Contains("locked", Error(p));
			}
		}

		[Fact]
		public void FacebookSignInLinksTheFacebookId()
		{
			string name = Play.NewLogin("fb");
			using (Play p = new Play())
			{
				string before = Facebook.Unity.FB.StandInUser;
				Facebook.Unity.FB.StandInUser = name;
				try
				{
					Ready(p, "welcome/Facebook");
					p.Do("send welcome/Facebook OnClick");
					Ready(p, Menu);
				}
				finally
				{
					Facebook.Unity.FB.StandInUser = before;
				}
				Assert.Equal(name, User.instance.owner.facebookId);
				// A Facebook account's user name is "FB_" followed by its id.
				Assert.Equal("FB_" + name, User.instance.GetUserName());
			}
		}

		[Theory]
		[InlineData("1234")]
		[InlineData("")]
		public void TwitterSignInTakesThePin(string pin)
		{
			string name = Play.NewLogin("tw");
			using (Play p = new Play())
			{
				string before = Twitter.API.StandInUser;
				Twitter.API.StandInUser = name;
				try
				{
					Ready(p, "welcome/Twitter");
					p.Do("send welcome/Twitter OnClick");
					Ready(p, "field twitterPIN/pin");
					p.Do("type twitterPIN/pin " + pin, "send twitterPIN/OK OnClick");
					// An empty PIN must fail; the early return still runs the finally block.
					if (pin.Length == 0)
					{
						Assert.Contains("Could not sign in with the social network.", Error(p));
						return;
					}
					Ready(p, Menu);
				}
				finally
				{
					Twitter.API.StandInUser = before;
				}
				Assert.Equal(name, User.instance.owner.twitterId);
			}
		}

		[Fact]
		public void ProfileShowsTheAccountSavesEditsAndLogsOut()
		{
			string login = Play.NewLogin("profile");
			string data;
			using (Play p = new Play())
			{
				string menu = SignUp(p, login);
				p.Do("send mainMenu/Avatar OnClick");
				string screen = Ready(p, "text profile/login \"" + login + "\"");
				// A new account starts with 0 games, 0 wins and 100 credits.
				Assert.Contains("text profile/played \"0\"", screen);
				Assert.Contains("text profile/wins \"0\"", screen);
				Assert.Contains("text profile/credits \"100\"", screen);
				// The main menu and the profile must show the same avatar.
				Assert.Equal(Avatar(menu, "mainMenu/Avatar"), Avatar(screen, "avatar profile/avatar"));
				// Closing the profile saves the edits; the wait comes before Data is read, and the
				// second game checks the edits were kept.
				p.Do("type profile/nickName Renamed", "type profile/email " + login + "@example.com", "send profile/Close OnClick", "wait 2");
				data = p.Data;
			}
			// Same folder, so the kept session goes straight to the menu.
			using (Play p = new Play(data))
			{
				Ready(p, Menu);
				p.Do("send mainMenu/Avatar OnClick");
				string screen = Ready(p, "field profile/nickName \"Renamed\"");
				Assert.Contains("field profile/email \"" + login + "@example.com\"", screen);
				p.Do("send profile/LogOut OnClick");
				Ready(p, "button welcome/SignUp");
				Assert.False(User.instance.IsAuthorized());
				// Logging out clears the authorization and leaves an empty user name.
				Assert.Equal("", User.instance.GetUserName());
			}
		}

		[Theory]
		[InlineData("  ", "", "Enter a nickname.")]
		[InlineData("Name", "a@b", "The email address is not valid.")]
		[InlineData("Name", "taken", "This email is already used by another account.")]
		public void ProfileRefusesABadNicknameOrEmail(string nick, string email, string message)
		{
			// The "taken" row is replaced by a fresh email that another account registers first.
			if (email == "taken")
			{
				email = Play.NewLogin("taken") + "@example.com";
				Account(Play.NewLogin("owner"), email);
			}
			using (Play p = new Play())
			{
				SignUp(p, Play.NewLogin("edit"));
				p.Do("send mainMenu/Avatar OnClick");
				Ready(p, "field profile/nickName");
				p.Do("type profile/nickName \"" + nick + "\"", "type profile/email " + email, "send profile/Close OnClick");
				Assert.Contains(message, Error(p));
			}
		}

		[Fact]
		public void APhotoIsMaskedUploadedAndDownloadedAgainFromTheServer()
		{
			string login = Play.NewLogin("photo");
			using (Play p = new Play())
			{
				// The avatar of an account with no photo, kept to show the photo account looks
				// different.
				string plain = Avatar(SignUp(p, Play.NewLogin("plain")), "mainMenu/Avatar");
				p.Do("send mainMenu/Avatar OnClick", "wait 1", "send profile/LogOut OnClick");
				Ready(p, "button welcome/SignUp");
				// An unknown login signs up with the photo.
				User.instance.UserVkLogin(login, "pw", "Pic", Photo(login));
				Ready(p, Menu);
				// Up to 20 half-second waits for the upload to give the account an image id.
				for (int i = 0; i < 20 && User.instance.owner.avatarImageId == ""; i++)
				{
					p.Do("wait 0.5");
				}
				Assert.NotEqual("", User.instance.owner.avatarImageId);
				Assert.NotEqual(plain, Avatar(p.Screen(), "mainMenu/Avatar"));
				p.Do("send mainMenu/Avatar OnClick", "wait 1", "send profile/LogOut OnClick");
				Ready(p, "button welcome/SignUp");
				// After logout no avatar is held, so a non-null avatar after the next sign-in can
				// only come from a download.
				Assert.Null(User.instance.owner.avatar);
				// A known login signs in; the account names the upload, which is downloaded.
				User.instance.UserVkLogin(login, "pw", "Pic", Photo(login));
				Ready(p, Menu);
				for (int i = 0; i < 20 && User.instance.owner.avatar == null; i++)
				{
					p.Do("wait 0.5");
				}
				Assert.NotNull(User.instance.owner.avatar);
				Assert.NotEqual(plain, Avatar(p.Screen(), "mainMenu/Avatar"));
			}
		}

		[Fact]
		public void AnOpponentSeesTheUploadedAvatarInTheArena()
		{
			string data;
			using (Play p = new Play())
			{
				Ready(p, "button welcome/SignUp");
				User.instance.RegisterUser("Pic", Play.NewLogin("pic"), "pw", "", Photo("pic"));
				for (int i = 0; i < 20 && User.instance.owner.avatarImageId == ""; i++)
				{
					p.Do("wait 0.5");
				}
				data = p.Data;
			}
			// The player with the photo plays from a second game (the host program) on the same server.
			ProcessStartInfo start = new ProcessStartInfo("dotnet", string.Format("\"{0}\" --data \"{1}\" --server 127.0.0.1:{2} --speed {3}",
				Path.Combine(AppContext.BaseDirectory, "Host.dll"), data, Play.Server.Port, Play.Speed));
			start.RedirectStandardInput = start.RedirectStandardOutput = true;
			using (Process other = Process.Start(start))
			using (Play p = new Play())
			{
				other.BeginOutputReadLine();
				// The second game goes to the arena and stays 60 s, long enough for this game to
				// join the same match.
				other.StandardInput.WriteLine("wait 3\nsend mainMenu/Play OnClick\nwait 1\nsend play/Play OnClick\nwait 60\nquit");
				SignUp(p, Play.NewLogin("rival"));
				p.Do("send mainMenu/Play OnClick", "wait 1", "send play/Play OnClick");
				string screen = Ready(p, "text Player2/Name \"Pic\"", 60);
				// The opponent's avatar may arrive after the name; up to 20 half-second waits for
				// it to differ from Player1's.
				for (int i = 0; i < 20 && Avatar(screen, "Player2/Avatar") == Avatar(screen, "Player1/Avatar"); i++)
				{
					p.Do("wait 0.5");
					screen = p.Screen();
				}
				Assert.NotEqual(Avatar(screen, "Player1/Avatar"), Avatar(screen, "Player2/Avatar"));
				// A real image must be shown for the opponent, not "none".
				Assert.NotEqual("none", Avatar(screen, "Player2/Avatar"));
				other.Kill();
			}
		}

		[Theory]
		[InlineData("send getuserdata/Retry OnClick", Menu)]
		[InlineData("send getuserdata/LogOut OnClick", "button welcome/SignUp")]
		public void FourFailedAccountLoadsShowTheGetUserDataBox(string press, string then)
		{
			string login = Play.NewLogin("fail");
			string data = Account(login);
			// The operator's reply must name the login; the count 4 matches the four failed loads
			// in the test's name.
			Assert.Contains(login, Play.Server.Operator("failaccount " + login + " 4"));
			using (Play p = new Play(data))
			{
				Ready(p, "button getuserdata/Retry");
				p.Do(press);
				Assert.DoesNotContain("getuserdata/", Ready(p, then));
				// Retry leaves the player signed in, LogOut signed out.
				Assert.Equal(press.Contains("Retry"), User.instance.IsAuthorized());
			}
		}
	}
}
