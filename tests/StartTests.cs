// The start, through the host's Boot scene and the game server stand-in.
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		[Fact]
		public void SignedOutStartShowsTheWelcomeBoxOverTheMainMenu()
		{
			using (Play p = new Play())
			{
				// The Boot scene hands over to MainMenu, and the welcome box is shown over it.
				string screen = p.WaitFor("welcome/Header \"Welcome!\"");
				Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
				Assert.Contains("button welcome/SignUp \"Sign up\"", screen);
				Assert.NotNull(GameController.instance);
				Assert.NotNull(User.instance);
			}
		}

		[Fact]
		public void KeptSessionStartGoesStraightToTheMainMenu()
		{
			string login = Play.NewLogin("start");
			string data;
			using (Play p = new Play())
			{
				p.SignUp(login);
				p.WaitFor("mainMenu/credits");
				data = p.Data;
			}
			// Starting from the kept data resumes the session without the welcome box.
			using (Play p = new Play(data))
			{
				string screen = p.WaitFor("mainMenu/credits");
				Assert.DoesNotContain("welcome/", screen);
				Assert.True(User.instance.IsAuthorized());
			}
		}
	}
}
