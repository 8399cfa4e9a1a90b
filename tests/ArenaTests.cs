// Dice physics (BulletSharp stand-in, EasyPhysics recordings), the arena's extras
// (camera, FPS text, music and sounds, shadows, table texture) and the debug components, in the
// arena of a fast match.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BulletSharp;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Drives a signed-up player through the menu into the arena of a fast match and checks what
	/// the arena shows and does. Arena builds each test's session and hands it back once the throw
	/// button is on screen. Side, AssertFaces and ScreenPoint then find a player's dice, compare
	/// each die's face up with the server's values held in User.instance, and turn a die's world
	/// position into the screen point that the tap command takes. Some tests change static state:
	/// the physics flag, the current culture, the resources path and the music instance. Each sets
	/// it before the steps that read it, and the physics and culture test puts its values back in
	/// finally.
	/// </summary>
	public class ArenaTests
	{
		/// <summary>A new player in the arena of a fast match (the bot joins after the search time).</summary>
		static Play Arena(bool easyPhysics = false, bool showFps = false, params string[] menu)
		{
			// The two flags are fixed when the session is created. Tests that need EasyPhysics or
			// the FPS text must ask for them here, because they are not switched on later.
			Play p = new Play(easyPhysics: easyPhysics, showFps: showFps);
			p.SignUp(Play.NewLogin("arena"));
			p.WaitFor("button mainMenu/Play");
			// The extra menu steps run in the main menu before Play is pressed. This lets a test
			// change options, such as details, that the arena reads when it loads.
			p.Do(menu);
			p.Do("send mainMenu/Play OnClick", "wait 1", "send play/Play OnClick");
			// The arena can take up to 60 seconds to appear because the bot only joins after the
			// search time. The returned session is already in the arena with the throw button
			// live.
			p.WaitFor("button ArenaUI/Throw", 60);
			return p;
		}

		static Player Side(bool owner)
		{
			// Enumerable.First throws if no Player with that ownership exists yet, so this is only
			// called once the arena has spawned both sides.
			return UnityEngine.Object.FindObjectsOfType<Player>().First(pl => pl.IsOwner() == owner);
		}

		/// <summary>Each die's face up as the host's screen reads it, against the server's values.</summary>
		static void AssertFaces(Player pl, Func<int, int> expected)
		{
			// Dice are compared by index, so the expected function is called once for each die and
			// must cover every index the player's list holds.
			List<Dice> dice = pl.GetDices();
			for (int i = 0; i < dice.Count; i++)
			{
				// FaceUp reads the face from the die's model as it lies on screen, so a mismatch
				// means the replayed motion ended on the wrong face, not that the stored values
				// differ.
				Assert.Equal(expected(i), Game.FaceUp(dice[i].model));
			}
		}

		static Vector3 ScreenPoint(Dice d)
		{
			// The x and y of the result are pixel coordinates that tap accepts. The z part is the
			// depth and is ignored by the tap string.
			return Camera.main.WorldToScreenPoint(d.transform.position);
		}

		[Fact]
		public void ThrowAndRethrowShowTheServersValuesOnTheFacesUp()
		{
			using (Play p = Arena())
			{
				Assert.False(GameController.instance.EasyPhysics);
				Assert.DoesNotContain("ArenaUI/Fps", p.Screen());
				p.Do("send ArenaUI/Throw OnClick");
				// The first replayed frame, dice in the air: each starts turned at random, not only about its spin's axis (x).
				List<Dice> thrown = Side(true).GetDices();
				// Waits at most 300 frames for the first die to come within 0.3 units of the
				// spawner, which is where the first replayed frame places it. If that never
				// happens, the loop just stops and the rotation check below runs on whatever pose
				// the die has.
				for (int i = 0; i < 300 && Vector3.Distance(thrown[0].transform.position, LevelController.instance.player1DiceSpawner.position) > 0.3f; i++)
				{
					p.Game.Wait(Game.FrameTime);
				}
				// Rotating a die's local right axis gives its x axis in the world. A die turned
				// only about x keeps that axis at (1,0,0) or its negative, so |x| stays 1.
				// Requiring one die below 0.99 shows that at least one die was also tilted about
				// another axis.
				Assert.Contains(thrown, d => Mathf.Abs((d.transform.rotation * Vector3.right).x) < 0.99f);
				p.WaitFor("Select the dice to rethrow", 60);
				PlayerData me = User.instance.owner, bot = User.instance.opponent;
				AssertFaces(Side(true), i => me.dicesValues[i]);
				AssertFaces(Side(false), i => bot.dicesValues[i]);

				List<Dice> dice = Side(true).GetDices();
				foreach (Dice d in dice.Take(2))
				{
					Vector3 s = ScreenPoint(d);
					// InvariantCulture keeps the decimal point a '.', so the tap command parses
					// the same on any machine locale.
					p.Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "tap {0} {1}", s.x, s.y));
				}
				// Only the two tapped dice may be selected. The third check shows that a tap
				// selects the die under it and not a neighbour.
				Assert.True(dice[0].IsSelected() && dice[1].IsSelected() && !dice[2].IsSelected());
				p.Do("wait 1", "send ArenaUI/Throw OnClick", "wait 12");
				// The two selected dice now show the rethrow values, and the others keep their
				// first throw.
				AssertFaces(Side(true), i => i < 2 ? me.rethrowDicesGen[i] : me.dicesValues[i]);
				p.WaitFor("roundResult/Continue", 40);
				// The bot marks the dice it rethrew with a value above zero in rethrowDices. Any
				// other die must still show its first value.
				AssertFaces(Side(false), i => bot.rethrowDices[i] > 0 ? bot.rethrowDices[i] : bot.dicesValues[i]);
			}
		}

		[Theory]
		[InlineData(true, false)]
		[InlineData(false, true)]
		public void EasyPhysicsReplaysARecordingWithTheServersValues(bool useEasyPhysics, bool bulletFails)
		{
			// With the flag set, the physics backend reports its native part as missing. In the
			// (false, true) row, EasyPhysics was not asked for, yet it is asserted on, so the game
			// switches to recordings when the backend fails.
			DefaultCollisionConfiguration.StandInNativeMissing = bulletFails;
			// A device whose locale writes decimals with a comma reads the recordings ('.') all the same.
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			// de-DE writes decimals with a comma, so any recording parse that used the current
			// culture would misread '.' values here.
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				using (Play p = Arena(easyPhysics: useEasyPhysics))
				{
					Assert.True(GameController.instance.EasyPhysics);
					p.Do("send ArenaUI/Throw OnClick", "wait 2");
					Assert.True(Side(true).IsReplay());
					// Two seconds after the throw the replay is running, and every die's x must
					// stay inside -1.5..1.5, within the table's width.
					Assert.All(Side(true).GetDices(), d => Assert.InRange(d.transform.position.x, -1.5f, 1.5f));
					p.Do("wait 7");
					AssertFaces(Side(true), i => User.instance.owner.dicesValues[i]);
				}
			}
			finally
			{
				// Both the physics flag and the culture are process-wide, so they are put back
				// even when an assert fails. Otherwise later tests would inherit them.
				DefaultCollisionConfiguration.StandInNativeMissing = false;
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void AMissingRecordingLogsTheErrorAndExitsToTheMenu()
		{
			// A fresh folder name from a Guid keeps parallel or repeated runs from sharing or
			// clashing over the copied files.
			string resources = Path.Combine(Path.GetTempPath(), "dice-tests", "NoPhysics" + Guid.NewGuid().ToString("N"));
			foreach (string f in Directory.GetFiles(EngineHost.ResourcesPath, "*", SearchOption.AllDirectories))
			{
				string rel = Path.GetRelativePath(EngineHost.ResourcesPath, f);
				// Every resource is copied except those under Physics, so the copy lacks only the
				// recordings.
				if (!rel.StartsWith("Physics"))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(resources, rel)));
					File.Copy(f, Path.Combine(resources, rel));
				}
			}
			List<string> errors = new List<string>();
			// Only errors are collected. Warnings and info lines from the same run do not count
			// toward the assert.
			Application.LogCallback log = (text, stack, type) => { if (type == LogType.Error) errors.Add(text); };
			using (Play p = Arena(easyPhysics: true))
			{
				Application.logMessageReceived += log;
				// The path is switched after the arena has loaded from the full resources, so only
				// the recording lookup made by the throw hits the copy without Physics.
				EngineHost.ResourcesPath = resources;
				p.Do("send ArenaUI/Throw OnClick");
				// Waiting for the menu's credits text shows that the failed lookup ended the match
				// and returned to the main menu, rather than leaving the arena stuck.
				p.WaitFor("mainMenu/credits");
				// The handler is removed before the assert so that later logging cannot add to the
				// list.
				Application.logMessageReceived -= log;
				Assert.Contains(errors, e => e.StartsWith("Invalid physics asset name: Physics/Tavern/player1"));
			}
			Directory.Delete(resources, true);
		}

		[Fact]
		public void CameraOrbitsByDragZoomsByPinchAndIgnoresButtonsAndDice()
		{
			using (Play p = Arena())
			{
				Transform cam = Camera.main.transform, rig = cam.parent;
				Vector3 start = cam.position, rigStart = rig.position;
				Dice die = Side(true).GetDices()[0];
				Vector3 s = ScreenPoint(die);
				// A tap right on a die before any throw must not select it. The camera test checks
				// that die taps are not taken as drags either.
				p.Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "tap {0} {1}", s.x, s.y));
				Assert.False(die.IsSelected());
				// Both drags start on UI, one of them at 70 640, the player's avatar. Drags that
				// begin on a button must leave the camera where it was.
				p.Do("tap 1080 80 880 120", "tap 70 640 340 560");
				Assert.Equal(start, cam.position);
				p.Do("tap 300 300 500 300");
				Assert.NotEqual(start, cam.position);
				// Orbiting moves the camera around its parent rig but keeps it within 0.1 units of
				// it. The 1e-4 allows for float rounding.
				Assert.True(Vector3.Distance(cam.position, rig.position) <= 0.1f + 1e-4f);
				for (int i = 0; i < 4; i++)
				{
					// Reading the numbers as each finger's start and end, the fingers go from 280
					// px apart (500 to 780) to 680 px apart (300 to 980). This spreads the
					// fingers, and four such pinches move the rig down by no more than 0.95 units
					// in all.
					p.Do("tap 500 360 300 360 780 360 980 360");
				}
				Assert.True(Vector3.Distance(rig.position, rigStart) <= 0.95f + 1e-4f);
				Assert.True(rig.position.y < rigStart.y);
				Vector3 zoomed = rig.position;
				// The same points with start and end swapped bring the fingers together, from 680
				// to 280 px, which raises the rig again.
				p.Do("tap 300 360 500 360 980 360 780 360");
				Assert.True(rig.position.y > zoomed.y);
			}
		}

		[Fact]
		public void FpsTextShowsWithShowFps()
		{
			using (Play p = Arena(showFps: true))
			{
				Assert.Contains("text ArenaUI/Fps \"FPS: ", p.WaitFor("FPS"));
			}
		}

		[Fact]
		public void MusicPlaysTrackZeroThenTheOthersShuffledSoundsPlayAndMusicFadesOut()
		{
			using (Play p = Arena())
			{
				AudioSource music = MusicController.instance.GetComponent<AudioSource>();
				Assert.False(music.isPlaying);
				// The first track starts about a second into the arena, so music must still be
				// silent before this wait.
				p.Do("wait 1.1");
				List<string> order = new List<string>();
				for (int i = 0; i < 3; i++)
				{
					Assert.True(music.isPlaying);
					order.Add(music.clip.name);
					// Stopping the source stands in for the track ending. A tenth of a second
					// later the controller must have started the next one.
					music.Stop();
					p.Do("wait 0.1");
				}
				Assert.Equal("BattleTrack1", order[0]);
				// The later tracks are shuffled, so they are sorted before comparing. Only the
				// first track's position is fixed.
				Assert.Equal(new[] { "BattleTrack2", "BattleTrack3" }, order.Skip(1).OrderBy(n => n));

				// A battle with a single track plays it, and again once it ends.
				MusicController battle = MusicController.instance;
				GameObject one = new GameObject("OneTrackMusic");
				// Unity defers Awake and OnEnable on an inactive object. Keeping it inactive until
				// tracks is set means the controller starts with its one-track list in place.
				one.SetActive(false);
				AudioSource oneSource = one.AddComponent<AudioSource>();
				one.AddComponent<MusicController>().tracks = new[] { music.clip };
				one.SetActive(true);
				p.Do("wait 1.1");
				Assert.True(oneSource.isPlaying);
				oneSource.Stop();
				p.Do("wait 0.1");
				Assert.True(oneSource.isPlaying);
				UnityEngine.Object.Destroy(one);
				// The new controller took over the static instance. Restoring it lets the exit at
				// the end fade the battle music that this test checks.
				MusicController.instance = battle;

				AudioSource table = LevelController.instance.GetComponent<AudioSource>();
				p.Do("send ArenaUI/Throw OnClick", "wait 1.6");
				Assert.True(table.isPlaying);
				// The table's source and the player's own source both play during the throw, for
				// the dice hitting the table and their own sound.
				Assert.True(Side(true).GetComponent<AudioSource>().isPlaying);

				// An empty reply shows that none of the exit steps failed or were refused. After
				// the exit, the battle music has faded to silence.
				Assert.Equal(string.Empty, p.Do("key Escape", "wait 1", "send matchExit/Yes OnClick", "wait 0.5"));
				Assert.Equal(0f, music.volume);
			}
		}

		[Fact]
		public void DiceShadowsFollowTheDice()
		{
			using (Play p = Arena())
			{
				SimpleShadow shadows = LevelController.instance.GetComponent<SimpleShadow>();
				// Shadows are found among the scene's root objects by name, and the test assumes
				// their order matches ShadowCasters index by index.
				List<Transform> shades = EngineHost.RootObjects().Where(g => g.name.StartsWith("Shadow")).Select(g => g.transform).ToList();
				Assert.Equal(shadows.ShadowCasters.Count, shades.Count);
				Vector3 before = shades[0].position;
				p.Do("send ArenaUI/Throw OnClick", "wait 2");
				Assert.NotEqual(before, shades[0].position);
				for (int i = 0; i < shades.Count; i++)
				{
					Vector3 die = shadows.ShadowCasters[i].transform.position;
					// Each shadow sits at its die's x and z but on the shadow plane's height,
					// within 0.1 units.
					Assert.True(Vector3.Distance(new Vector3(die.x, shadows.PlaneYCoord, die.z), shades[i].position) < 0.1f);
				}
			}
		}

		[Theory]
		[InlineData(false, 4)]
		[InlineData(true, 2)]
		public void TableTextureLoadsBeforeTheCoverFadesOut(bool lowDetails, int size)
		{
			// Low details are reached by turning HighDetails off in the options, since the switch
			// is on by default. The second row of data expects the smaller texture.
			string[] menu = lowDetails ? new[] { "send mainMenu/Options OnClick", "wait 1", "send options/HighDetails OnClick", "send settingsMenu/Back OnClick", "wait 1" } : new string[0];
			using (Play p = Arena(false, false, menu))
			{
				TableTextureLoader table = UnityEngine.Object.FindObjectOfType<TableTextureLoader>();
				UnityEngine.UI.Image cover = LevelController.instance.menuBackgroundImage.GetComponent<UnityEngine.UI.Image>();
				Assert.Equal(1f, cover.color.a);
				// The cover starts fully opaque. The loop waits up to 150 frames for its alpha to
				// drop, so the texture state is checked at the first frame of the fade.
				for (int i = 0; i < 150 && cover.color.a >= 1f; i++)
				{
					p.Game.Wait(Game.FrameTime);
				}
				Assert.True(cover.color.a < 1f && table.IsLoaded());
				// The loaded texture's width tells which detail level was used: 4 with high
				// details, 2 with low.
				Assert.Equal(size, table.GetComponent<Renderer>().material.mainTexture.width);
			}
		}

		[Fact]
		public void MenuDebugComponentsRunInTheMenu()
		{
			List<string> logs = new List<string>();
			// Every log line is kept, whatever its type, because the printed value may not come as
			// an error.
			Application.LogCallback log = (text, stack, type) => logs.Add(text);
			using (Play p = new Play(showConsole: true))
			{
				p.SignUp(Play.NewLogin("debug"));
				p.WaitFor("button mainMenu/Console");
				p.Do("send mainMenu/Rules OnClick", "wait 1");
				// UIAutoScrollUp: the rules open scrolled to the top.
				UnityEngine.UI.ScrollRect scroll = p.Game.Find("rules").GetComponentInChildren<UnityEngine.UI.ScrollRect>();
				Vector3[] view = new Vector3[4], content = new Vector3[4];
				scroll.GetComponent<RectTransform>().GetWorldCorners(view);
				scroll.content.GetWorldCorners(content);
				// GetWorldCorners index 1 is the top-left corner. Matching the two tops to two
				// decimals shows the content starts at the top of the view.
				Assert.Equal(view[1].y, content[1].y, 2);
				p.Do("send playMenu/Back OnClick", "wait 1");
				Application.logMessageReceived += log;
				p.Do("send mainMenu/Console OnClick", "wait 1", "send TestRandomize/Button OnClick", "send console/Close OnClick", "wait 1");
				Application.logMessageReceived -= log;
				int balance;
				// A line that parses as an int is taken as the value the randomize button printed.
				Assert.Contains(logs, l => int.TryParse(l, out balance));

				// ScrollResize fades the cells outside the page view: only the first page's six show.
				p.Do("send mainMenu/Magazine OnClick", "wait 2");
				// More than six cells exist, yet only six are listed as buttons. The others are
				// faded out and so are not offered on screen.
				Assert.True(UnityEngine.Object.FindObjectsOfType<ScrollResize>().Length > 6);
				Assert.Equal(6, p.Screen().Split('\n').Count(l => l.StartsWith("button Page(Clone)/Cell")));
			}
		}

		[Fact]
		public void ClosedPhraseSelectorTakesNoTaps()
		{
			using (Play p = Arena())
			{
				// A list longer than the selector's slots: the first CHAT_INGAME_COUNT phrases are offered.
				List<int> chatter = User.instance.GetChatterList();
				// The list is changed in place, so the selector built from it sees the two extra
				// entries.
				chatter.AddRange(new[] { 5, 6 });
				p.Do("tap 70 640", "wait 1");
				// Phrase6 shows the sixth entry (index 5), one of the added ids. The selector
				// takes the list's entries in order up to its slot count.
				Assert.Contains("ChatSelector/Phrase6 \"" + LocalizationController.GetText("Chatter." + chatter[5]) + "\"", p.Screen());
				// 482 320 is the selector's shade. Tapping it closes the selector, as the debug
				// test shows.
				p.Do("tap 482 320", "wait 1");
				// A tap where a phrase was must reach nothing. It must neither reopen the selector
				// nor send a phrase, so no Chat1 bubble appears.
				Assert.DoesNotContain("ChatSelector", p.Do("tap 300 297", "wait 0.5"));
				Assert.DoesNotContain("Chat1/Text", p.Screen());

				p.Do("send ArenaUI/Throw OnClick");
				p.WaitFor("Select the dice to rethrow", 60);
				List<Dice> dice = Side(true).GetDices();
				Vector3 s = ScreenPoint(dice[0]);
				// After the selector has been opened and closed, a tap on a die must still reach
				// the die and not the closed selector.
				Assert.DoesNotContain("ChatSelector", p.Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "tap {0} {1}", s.x, s.y), "wait 0.5"));
				Assert.True(dice[0].IsSelected());
				Assert.DoesNotContain("Chat1/Text", p.Screen());
			}
		}

		[Fact]
		public void ArenaDebugComponentsRunInTheArena()
		{
			using (Play p = Arena())
			{
				Transform orbiter = p.Game.Find("MouseTest").transform, target = p.Game.Find("Table").transform;
				Vector3 start = orbiter.position;
				float d = Vector3.Distance(start, target.position);
				p.Do("tap 400 400 600 500");
				Assert.NotEqual(start, orbiter.position);
				// The orbiter circles the table at a constant radius: its distance to the table
				// must match the starting one to three decimals.
				Assert.Equal(d, Vector3.Distance(orbiter.position, target.position), 3);

				Transform obsidian = LevelController.instance.SpawnDiceWithType(7, true, 0);
				p.Do("wait 0.1");
				Material m = obsidian.GetComponent<Dice>().model.GetComponent<Renderer>().material;
				// The spawned die's material has its time offset and time scale set at random
				// within these ranges, checked a tenth of a second after spawning.
				Assert.InRange(m.GetFloat("_TimeOffset"), 0f, 100f);
				Assert.InRange(m.GetFloat("_TimeScale"), 0.9f, 1.1f);

				// UIPressHandler: a press on the phrase selector's shade closes it.
				Assert.Contains("tapped Player1/Avatar", p.Do("tap 70 640", "wait 1"));
				Assert.Contains("ChatSelector/Phrase1", p.Screen());
				Assert.Contains("tapped ChatSelector/Shade", p.Do("tap 482 320", "wait 1"));
				Assert.DoesNotContain("ChatSelector/Phrase1", p.Screen());
			}
		}
	}
}
