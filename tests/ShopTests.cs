// The magazine, the bank, store purchases, free credits, the workshop and the chatter
// workshop, through the host's menu scene, the store and ads stand-ins and the game server stand-in.
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
	public class ShopTests
	{
		/// <summary>
		/// Creates a game, signs up a new login and waits until the main menu shows the 100
		/// starting credits that the sums below build on. The caller owns the returned Play and
		/// must dispose it.
		/// </summary>
		static Play SignedUp(out string login, string prefix)
		{
			Play p = new Play();
			login = p.SignUp(Play.NewLogin(prefix));
			p.WaitFor("mainMenu/credits \"Credits: | 100\"");
			return p;
		}

		static string OpenMagazine(Play p)
		{
			p.Do("send mainMenu/Magazine OnClick");
			// The Bone dice cell is the last one on the first page. Waiting for it means the page
			// is filled before the extra second and the screen capture.
			p.WaitFor("\"Bone dice / 750 Cr\"");
			p.Do("wait 1");
			return p.Screen();
		}

		[Fact]
		public void MagazineSellsForCreditsAndTheWorkshopSelectsTheBoughtDice()
		{
			string login;
			using (Play p = SignedUp(out login, "shop"))
			{
				string screen = OpenMagazine(p);
				// A cell name without a suffix is the first cell, here Ruby at 100 Cr. The first
				// page ends at #6, and the two page dots show that a second page exists.
				Assert.Contains("Page(Clone)/Cell(Clone) \"Ruby dice / 100 Cr\"", screen);
				Assert.Contains("Cell(Clone)#6 \"Bone dice / 750 Cr\"", screen);
				Assert.DoesNotContain("Obsidian", screen);
				Assert.Contains("page PageDots/PageDot(Clone) (current)", screen);
				Assert.Contains("page PageDots/PageDot(Clone)#2", screen);

				// Opens the buy box for the first cell, Ruby.
				p.Do("send Cell(Clone) OnClick", "wait 1");
				Assert.Contains("buyItem/Message \"Buy Ruby dice for 100 credits?\"", p.Screen());
				// A buy box opened over one that is shown (both above the lock) takes its place.
				UIMessageBoxController.instance.ShowBuyItem("DICE_2");
				p.WaitFor("buyItem/Message \"Buy Sapphire dice for 200 credits?\"", 5);
				// Switches the box back to Ruby, so the Buy click spends exactly the 100 credits
				// that SignedUp guarantees.
				UIMessageBoxController.instance.ShowBuyItem("DICE_1");
				p.WaitFor("buyItem/Message \"Buy Ruby dice for 100 credits?\"", 5);
				p.Do("send buyItem/Buy OnClick");
				// After the purchase the workshop shows Ruby selected, as its second cell.
				p.WaitFor("Cell(Clone)#2 \"Ruby dice\" (selected)");
				// The server now holds 100 - 100 = 0 credits for this login.
				Assert.Contains(login + " (" + login + ") credits 0", Play.Server.Operator("players"));

				p.Do("send shopMenu/Magazine OnClick");
				screen = p.WaitFor("magazine/credits \"Credits: | 0\"");
				// Back in the magazine the balance is 0, and Ruby is gone because it is now owned.
				Assert.DoesNotContain("Ruby", screen);
			}
		}

		[Fact]
		public void ADragBringsTheSecondPageWhoseGoldenDiceTheUnpaidStoreDoesNotSell()
		{
			string login;
			using (Play p = SignedUp(out login, "gold"))
			{
				OpenMagazine(p);
				// A drag to the left brings the second page into view.
				p.Do("tap 900 400 200 400", "wait 0.5");
				string screen = p.Screen();
				// The second page mixes a USD item at #8 with a credit item at #9.
				Assert.Contains("Cell(Clone)#8 \"Golden dice / 1.99 USD\"", screen);
				Assert.Contains("Cell(Clone)#9 \"Colored dice / 1500 Cr\"", screen);
				Assert.DoesNotContain("Ruby", screen);

				p.Do("send Cell(Clone)#8 OnClick", "wait 1", "send buyItem/Buy OnClick", "wait 0.2");
				// While the purchase is pending, Buy is disabled. It becomes interactable again
				// once the error box appears.
				Assert.Contains("button buyItem/Buy \"Buy\" (disabled)", p.Screen());
				p.WaitFor("normal/Message \"Purchase error: The payment was declined\"");
				Assert.True(((UIBuyItemMessageBox)UIMessageBoxController.instance.buyItem).buyButton.interactable);
				Assert.False(User.instance.IsUserHaveItem("GOLDEN_DICE"));
			}
		}

		[Fact]
		public void PaidGoldenDiceGoesThroughTheServerToTheWorkshop()
		{
			string login;
			using (Play p = SignedUp(out login, "paid"))
			{
				OpenMagazine(p);
				// NextScreen moves to the second page directly, without the drag used in the
				// previous test.
				p.Do("send magazine/Pages NextScreen", "wait 0.5", "send Cell(Clone)#8 OnClick", "wait 1");
				StandInStore.PayNextPurchase();
				p.Do("send buyItem/Buy OnClick");
				string screen = p.WaitFor("\"Golden dice\" (selected)");
				Assert.Contains("workshop/Title", screen);
				Assert.True(User.instance.IsUserHaveItem("GOLDEN_DICE"));
				// The balance stays at 100 because the golden dice are paid in USD, not credits.
				Assert.Contains(login + " (" + login + ") credits 100", Play.Server.Operator("players"));
			}
		}

		[Fact]
		public void PaidCreditPackIsAddedByTheServerAndShownInTheBank()
		{
			string login;
			using (Play p = SignedUp(out login, "pack"))
			{
				p.Do("send mainMenu/Bank OnClick");
				p.WaitFor("bank/Buy5000 \"Buy 5000 Cr for 3.99 USD\"");
				StandInStore.PayNextPurchase();
				// An empty result means none of the commands printed anything.
				Assert.Equal("", p.Do("wait 1", "send bank/Buy5000 OnClick", "wait 3"));
				Assert.DoesNotContain("bank/", p.Screen());
				// The pack is added by the server: 100 + 5000 = 5100.
				Assert.Contains(login + " (" + login + ") credits 5100", Play.Server.Operator("players"));
				p.Do("send mainMenu/Bank OnClick");
				p.WaitFor("bank/credits \"Credits: 5100\"");
			}
		}

		[Fact]
		public void FreeCreditsForVideosUpToTheDailyLimit()
		{
			string login;
			using (Play p = SignedUp(out login, "ads"))
			{
				p.Do("send mainMenu/Bank OnClick", "wait 1", "send bank/FreeCredits OnClick", "wait 0.5");
				Assert.Contains("loadVideo/Message \"Loading the video...\"", p.Screen());
				// Each video adds 25 credits, so the first one gives 100 + 25 = 125.
				p.WaitFor("bank/credits \"Credits: 125\"");
				p.Do("send bank/Close OnClick");
				p.WaitFor("mainMenu/credits \"Credits: | 125\"");

				p.Do("send mainMenu/Bank OnClick", "wait 1");
				// Videos two to five give 150, 175, 200 and 225 credits in turn.
				for (int i = 2; i <= 5; i++)
				{
					p.Do("send bank/FreeCredits OnClick");
					p.WaitFor("bank/credits \"Credits: " + (100 + 25 * i) + "\"");
				}
				// A sixth video is refused, which puts the daily limit at five.
				p.Do("send bank/FreeCredits OnClick", "wait 1");
				Assert.Contains("normal/Message \"You have watched all the videos for today. Come back tomorrow!\"", p.Screen());
				// The server agrees with the total: 100 + 5 × 25 = 225.
				Assert.Contains(login + " (" + login + ") credits 225", Play.Server.Operator("players"));
			}
		}

		[Fact]
		public void WorkshopChoiceIsSavedOnLeavingTheTab()
		{
			string login, data;
			using (Play p = SignedUp(out login, "dice"))
			{
				data = p.Data;
				OpenMagazine(p);
				p.Do("send Cell(Clone) OnClick", "wait 1", "send buyItem/Buy OnClick");
				p.WaitFor("\"Ruby dice\" (selected)");
				// After buying Ruby, clicks the first workshop cell, Classic dice, to select it
				// again.
				p.Do("wait 1", "send Cell(Clone) OnClick", "wait 0.5");
				Assert.Contains("Page(Clone)/Cell(Clone) \"Classic dice\" (selected)", p.Screen());
				// Leaving the tab is the step that saves the choice, and the second game below
				// checks this.
				p.Do("send shopMenu/Back OnClick", "wait 2");
			}
			// A new game on the same data path reads back whatever the first game saved.
			using (Play p = new Play(data))
			{
				p.WaitFor("mainMenu/credits");
				Assert.Equal("CLASSIC_DICE", User.instance.GetDiceType());
				p.Do("send mainMenu/Workshop OnClick");
				p.WaitFor("Page(Clone)/Cell(Clone) \"Classic dice\" (selected)");
			}
		}

		[Fact]
		public void ChatterWorkshopTakesUpToTheLimitAndSavesOnLeaving()
		{
			string login, data;
			using (Play p = SignedUp(out login, "chat"))
			{
				data = p.Data;
				p.Do("send mainMenu/Options OnClick", "wait 2", "send settingsMenu/Chatter OnClick");
				p.WaitFor("ChatterRow(Clone)#24");
				// Clicks three rows in one go, then takes the screen once.
				p.Do("send ChatterRow(Clone) OnClick", "send ChatterRow(Clone)#6 OnClick", "send ChatterRow(Clone)#7 OnClick", "wait 0.5");
				string screen = p.Screen();
				Assert.Contains("ChatterRow(Clone)#7 \"Greetings!\" (selected)", screen);
				Assert.Contains("ChatterRow(Clone) \"Hello!\" (greyed)", screen);
				// After these clicks the list holds exactly CHAT_INGAME_COUNT entries.
				Assert.Equal(Utils.CHAT_INGAME_COUNT, User.instance.GetChatterList().Count);

				p.Do("send ChatterRow(Clone)#8 OnClick", "wait 0.5");
				// With the list full, another row is not taken and stays greyed.
				Assert.Contains("ChatterRow(Clone)#8 \"Well played!\" (greyed)", p.Screen());
				p.Do("send settingsMenu/Back OnClick", "wait 2");
			}
			using (Play p = new Play(data))
			{
				p.WaitFor("mainMenu/credits");
				// The saved chatter list, read back in the new game.
				Assert.Equal(new[] { 2, 3, 4, 12, 6, 7 }, User.instance.GetChatterList());
			}
		}

		[Fact]
		public void ServerReportsInsufficientFundsWhenTheShownCreditsAreStale()
		{
			string login;
			using (Play p = SignedUp(out login, "poor"))
			{
				OpenMagazine(p);
				// Sapphire costs 200, more than the 100 shown, so the game refuses before asking
				// the server.
				p.Do("send Cell(Clone)#2 OnClick", "wait 1");
				Assert.Contains("outOfMoney/Message \"You don't have enough credits to buy this.", p.Screen());
				p.Do("send outOfMoney/OK OnClick", "wait 1");

				// Lowers the server's balance to 50 while the game still shows 100.
				Play.Server.Operator("credits " + login + " 50");
				// Ruby at 100 passes the game's own check, but the server refuses it, so the same
				// message appears and no item is granted.
				p.Do("send Cell(Clone) OnClick", "wait 1", "send buyItem/Buy OnClick");
				p.WaitFor("outOfMoney/Message \"You don't have enough credits to buy this.");
				Assert.False(User.instance.IsUserHaveItem("DICE_1"));
			}
		}
	}
}
