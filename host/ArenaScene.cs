// The start (host): an arena scene built in code: LevelController with its table, blocks, spawners, relax points,
// camera rig, dice and player prefabs, shadows, music, and the match UI (players, chat, help, throw/skip).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	/// <summary>
	/// The table lies across the camera's view: the camera looks along +x, down 50 degrees, so the
	/// owner's dice (relaxed in a row along -z) read left to right. LevelController's zoomed camera
	/// position (-1.106, -1.269, -5.547) is 1.5 units ahead of the rig's start, over the owner's row.
	/// </summary>
	internal static class ArenaScene
	{
		/// <summary>
		/// The table box is 0.1 thick around y = -2.05, so its top face sits at -2.05 + 0.05 = -2,
		/// which is TableTop. Changing one of these values means changing the other.
		/// </summary>
		static readonly Vector3 TableCenter = new Vector3(0f, -2.05f, -5.547f);
		static readonly Vector3 TableSize = new Vector3(3f, 0.1f, 3f);
		static readonly Vector3 CameraStart = new Vector3(-2.07f, -0.12f, -5.547f);
		static readonly Vector3 CameraEuler = new Vector3(50f, 90f, 0f);
		/// <summary>
		/// The edge length of every die's box collider. It also sets how high a resting die's
		/// centre sits and how large its shadow is.
		/// </summary>
		const float DiceSize = 0.104f;
		const float TableTop = -2f;

		/// <summary>The arenas a match can name (GameController.DEFAULT_ARENA is the one made).</summary>
		public static readonly string[] Names = { GameController.DEFAULT_ARENA };

		public static void Build(string arena)
		{
			// Clears the row cursors from an earlier build, so that stacked UI in this scene
			// starts again from each parent's top.
			B.Reset();
			GameObject table = B.Go("Table", null, TableCenter, Vector3.zero, typeof(MeshRenderer), typeof(TableTextureLoader));
			table.tag = "Table";
			table.transform.localScale = TableSize;
			table.GetComponent<MeshRenderer>().material = NewMaterial("Table");
			table.GetComponent<TableTextureLoader>().textureName = TableTexture(arena);

			// Walls round the table (static boxes in the physics world); LevelController hides them.
			float h = 1f, edge = TableSize.x / 2f + 0.05f;
			// Each wall stands 1 unit tall with its centre at -2 + 0.5 = -1.5, so its base rests
			// on the tabletop. With edge = 1.5 + 0.05 = 1.55, the walls sit just outside the
			// table. Their 3.2 length overlaps the crossing walls at the corners.
			Block("BlockLeft", new Vector3(-edge, TableTop + h / 2f, TableCenter.z), new Vector3(0.1f, h, TableSize.z + 0.2f));
			Block("BlockRight", new Vector3(edge, TableTop + h / 2f, TableCenter.z), new Vector3(0.1f, h, TableSize.z + 0.2f));
			Block("BlockNear", new Vector3(0f, TableTop + h / 2f, TableCenter.z - edge), new Vector3(TableSize.x + 0.2f, h, 0.1f));
			Block("BlockFar", new Vector3(0f, TableTop + h / 2f, TableCenter.z + edge), new Vector3(TableSize.x + 0.2f, h, 0.1f));

			// Yaw 90 turns the rig to look along +x and pitch 50 tilts it down onto the table. The
			// camera is a child with zero local offset, so it takes the rig's pose.
			GameObject rig = B.Go("CameraRig", null, CameraStart, CameraEuler);
			GameObject cam = B.Go("Main Camera", rig.transform, typeof(Camera), typeof(CameraControl));
			cam.tag = "MainCamera";
			cam.transform.localPosition = Vector3.zero;
			cam.transform.localRotation = Quaternion.identity;

			// The two spawners face each other across x: player 1 at x = -1 faces +x (yaw 90) and
			// player 2 at x = 1 faces -x (yaw -90). Their z values of -5.3 and -5.8 lie on either
			// side of the table centre at z -5.547.
			Transform spawner1 = B.Go("Player1DiceSpawner", null, new Vector3(-1f, -1.6f, -5.3f), new Vector3(0f, 90f, 0f)).transform;
			Transform spawner2 = B.Go("Player2DiceSpawner", null, new Vector3(1f, -1.6f, -5.8f), new Vector3(0f, -90f, 0f)).transform;
			// A resting die's centre sits half an edge above the top: -2 + 0.104 / 2 = -1.948.
			float relaxY = TableTop + DiceSize / 2f;
			// The owner's row, at x -0.53, is on the camera's side of the table; the opponent's
			// row, at x +0.53, is on the far side.
			Transform relax1 = B.Go("OwnerDiceRelaxPos", null, new Vector3(-0.53f, relaxY, -5.267f), Vector3.zero).transform;
			Transform relax2 = B.Go("OpponentDiceRelaxPos", null, new Vector3(0.53f, relaxY, -5.827f), Vector3.zero).transform;

			GameObject music = B.Go("Music", null, typeof(AudioSource), typeof(MusicController));
			// B.Clips numbers its clips from 1, giving BattleTrack1 to BattleTrack3, each 90
			// seconds long.
			music.GetComponent<MusicController>().tracks = B.Clips("BattleTrack", 3, 90f);

			// The debug orbiter: it circles the table as the mouse moves.
			B.Go("MouseTest", null, new Vector3(0f, -1f, -4f), Vector3.zero, typeof(MouseTest)).GetComponent<MouseTest>().target = table.transform;

			GameObject lc = B.Go("LevelController", null, typeof(AudioSource), typeof(SimpleShadow), typeof(LevelController));
			SimpleShadow shadows = lc.GetComponent<SimpleShadow>();
			shadows.ShadowPrefab = ShadowPrefab();
			// The shadow plane lies 0.001 above the tabletop (-1.999), so shadows draw just over
			// the table surface and not inside it.
			shadows.PlaneYCoord = TableTop + 0.001f;
			LevelController l = lc.GetComponent<LevelController>();
			l.motionCamera = cam.transform;
			l.player1DiceSpawner = spawner1;
			l.player2DiceSpawner = spawner2;
			l.ownerDiceRelaxPos = relax1;
			l.opponentDiceRelaxPos = relax2;
			// Ten prefabs named Dice0 to Dice9. Only index 7 gets the ObsidianDiceAnimation on its
			// model.
			l.dicePrefab = new Transform[10];
			for (int i = 0; i < l.dicePrefab.Length; i++)
			{
				l.dicePrefab[i] = DicePrefab("Dice" + i, i == 7);
			}
			// Five colored prefabs named ColoredDice0 to ColoredDice4. None of them is obsidian.
			l.coloredDicePrefab = new Transform[5];
			for (int i = 0; i < l.coloredDicePrefab.Length; i++)
			{
				l.coloredDicePrefab[i] = DicePrefab("ColoredDice" + i, false);
			}
			GameObject player = EngineHost.NewPrefab("Player");
			player.AddComponent<AudioSource>();
			player.AddComponent<Player>();
			l.playerPrefab = player.transform;
			// The sprites must be set before BuildUI runs, because BuildUI gives the win markers
			// l.winEmpty.
			l.winFull = B.Sprite("WinFull");
			l.winEmpty = B.Sprite("WinEmpty");
			l.bulletRenderMaterial = NewMaterial("BulletRender");
			// Each array holds two short clips, for example Shuffle1_1 and Shuffle1_2.
			l.shuffle1SoundsArray = B.Clips("Shuffle1_", 2, 0.8f);
			l.shuffle2SoundsArray = B.Clips("Shuffle2_", 2, 0.8f);
			l.shuffle3SoundsArray = B.Clips("Shuffle3_", 2, 0.8f);
			l.shuffle4SoundsArray = B.Clips("Shuffle4_", 2, 0.8f);
			l.shuffle5SoundsArray = B.Clips("Shuffle5_", 2, 0.8f);
			l.throwSound = B.Clip("Throw", 0.5f);
			l.DiceSelectSoundsArray = B.Clips("DiceSelect", 2, 0.2f);
			l.rollSoundsArray = B.Clips("Roll", 5, 0.6f);
			l.DefeatMessageSound = B.Clip("Defeat", 2f);
			l.VictoryMessageSound = B.Clip("Victory", 2f);
			l.ChatMessageSoundsArray = B.Clips("ChatMessage", 2, 0.3f);

			// BuildUI comes last because it reads sprites from l and wires buttons to l.
			BuildUI(l);
		}

		static void BuildUI(LevelController l)
		{
			RectTransform ui = B.Canvas("ArenaUI");
			// Half the screen size, so that positions taken from the canvas centre reach the
			// edges. On a 1920x1080 screen, w = 960 and h = 540, and player 1's panel lands at
			// (-760, 460).
			float w = Screen.width / 2f, h = Screen.height / 2f;

			// The cover shown while the arena loads; UI above it stays reachable.
			Image cover = B.Img("MenuBackground", ui, 0, 0, Screen.width, Screen.height, B.Sprite("ArenaCover"));
			cover.raycastTarget = false;
			// The cover is the canvas's first child, so every UI element made after it draws over
			// it.
			l.menuBackgroundImage = cover.gameObject.AddComponent<UITransition>();

			RectTransform p1 = B.UI("Player1", ui, -w + 200, h - 80, 380, 140);
			l.player1Avatar = B.Avatar("Avatar", p1, -130, 0, 100);
			// Only the owner's avatar is a button; at 145 it is wired to open the phrase selector.
			// Setting its image makes the avatar itself show the press.
			Button avatarButton = l.player1Avatar.gameObject.AddComponent<Button>();
			avatarButton.image = l.player1Avatar.image;
			l.player1Name = B.Label("Name", p1, null, 70, 40, 240, 40);
			l.player1Score = B.Label("Score", p1, null, 70, 0, 240, 40);
			l.player1Win1 = B.Img("Win1", p1, 20, -45, 30, 30, l.winEmpty);
			l.player1Win2 = B.Img("Win2", p1, 60, -45, 30, 30, l.winEmpty);

			RectTransform p2 = B.UI("Player2", ui, w - 200, h - 80, 380, 140);
			// Player 2's panel mirrors player 1's: the avatar sits on the right and the name,
			// score and win markers use negative x offsets.
			l.player2Avatar = B.Avatar("Avatar", p2, 130, 0, 100);
			l.player2Name = B.Label("Name", p2, null, -70, 40, 240, 40);
			l.player2Score = B.Label("Score", p2, null, -70, 0, 240, 40);
			l.player2Win1 = B.Img("Win1", p2, -20, -45, 30, 30, l.winEmpty);
			l.player2Win2 = B.Img("Win2", p2, -60, -45, 30, 30, l.winEmpty);

			l.player1ChatControl = ChatWindow(ui, "Chat1", -w + 330, h - 210, false);
			l.player2ChatControl = ChatWindow(ui, "Chat2", w - 330, h - 210, true);

			RectTransform help = B.Img("Help", ui, 0, -h + 170, 700, 60).rectTransform;
			l.playerHelp = B.Label("Text", help, null, 0, 0, 680, 56);
			l.fpsText = B.Label("Fps", ui, null, 0, h - 25, 200, 40);

			// These clicks call LevelController methods by name, so if a method is renamed, the
			// string here must change with it.
			l.buttonThrow = B.Btn("Throw", ui, "Round.Throw", w - 200, -h + 80, 300, 90).On(l, "OnThrowDice");
			l.buttonNext = B.Btn("Skip", ui, "Round.Skip", w - 200, -h + 190, 300, 90).On(l, "OnSkip");
			// The message box controller belongs to the Boot scene, so the lambda looks it up only
			// when the button is clicked.
			l.buttonExitToMenu = B.Btn("Exit", ui, "Round.ExitToMenu", -w + 90, -h + 50, 160, 60).OnRun(() => UIMessageBoxController.instance.ShowMatchExit());

			// The phrase selector opens from the owner's avatar; a press on its background (the shade) closes it.
			RectTransform sel = B.UI("ChatSelector", ui, -w + 260, -40, 460, 380, typeof(CanvasGroup), typeof(UIChatSelectorController));
			UIChatSelectorController selector = sel.GetComponent<UIChatSelectorController>();
			selector.chatSelectorObject = sel;
			selector.AvatarButton = avatarButton;
			avatarButton.On(selector, "ShowChatSelector");
			// The shade is made before the phrase buttons, so the buttons draw over it and only
			// presses that land outside them reach the shade.
			Image shade = B.Img("Shade", sel, 0, 0, 460, 380);
			shade.gameObject.AddComponent<UIPressHandler>().OnPress.AddPersistentListener(selector, "OnHide");
			selector.ButtonObjects = new Button[Utils.CHAT_INGAME_COUNT];
			selector.ButtonTexts = new Text[Utils.CHAT_INGAME_COUNT];
			// Sets the stacking start to 170. The first phrase then sits at 170 - max(46, 50) / 2
			// = 145, and each later phrase sits 56 lower.
			B.RowAt(sel, 170);
			for (int i = 0; i < Utils.CHAT_INGAME_COUNT; i++)
			{
				// Each button passes its index i to onButtonClick, while its name counts from 1
				// (Phrase1 and up).
				selector.ButtonObjects[i] = B.Btn("Phrase" + (i + 1), sel, null, 0, float.NaN, 420, 46).On(selector, "onButtonClick", i);
				selector.ButtonTexts[i] = B.LabelOf(selector.ButtonObjects[i]);
			}
			selector.bottomImage = B.Img("Bottom", sel, 0, -180, 460, 20).rectTransform;
			// The selector is hidden only after it is fully built and stays hidden until
			// ShowChatSelector opens it.
			sel.gameObject.SetActive(false);
		}

		static UIChatWindowController ChatWindow(RectTransform ui, string name, float x, float y, bool mirrored)
		{
			RectTransform r = B.UI(name, ui, x, y, 360, 90, typeof(Image), typeof(UIChatWindowController));
			UIChatWindowController c = r.GetComponent<UIChatWindowController>();
			c.chatWindow = r;
			c.chatText = B.Label("Text", r, null, 0, 0, 340, 80);
			// When set, the window is marked as mirrored; the right-hand player's chat window uses
			// this.
			c.isMirrored = mirrored;
			return c;
		}

		static void Block(string name, Vector3 position, Vector3 size)
		{
			GameObject b = B.Go(name, null, position, Vector3.zero, typeof(MeshRenderer));
			b.tag = "Block";
			// The object otherwise has unit scale, so this scale is the wall's full size in world
			// units.
			b.transform.localScale = size;
		}

		/// <summary>A die: the root carries Dice and its tap box; the model child turns to the face.</summary>
		static Transform DicePrefab(string name, bool obsidian)
		{
			GameObject p = EngineHost.NewPrefab(name);
			Dice d = p.AddComponent<Dice>();
			BoxCollider box = p.AddComponent<BoxCollider>();
			// A cube collider whose edge is the die size, on the root together with its Rigidbody.
			box.size = new Vector3(DiceSize, DiceSize, DiceSize);
			d.body = p.AddComponent<Rigidbody>();
			d.box = box;
			// The model child gets its own material, named after the prefab.
			GameObject model = B.Go("model", p.transform, typeof(MeshRenderer));
			model.GetComponent<MeshRenderer>().material = NewMaterial(name);
			if (obsidian)
			{
				model.AddComponent<ObsidianDiceAnimation>();
			}
			d.model = model.transform;
			return p.transform;
		}

		static GameObject ShadowPrefab()
		{
			GameObject p = EngineHost.NewPrefab("Shadow");
			p.AddComponent<MeshRenderer>().material = NewMaterial("Shadow");
			// The shadow quad is 1.4 times the die's edge: 0.104 × 1.4 = 0.1456 on each side.
			p.transform.localScale = new Vector3(DiceSize * 1.4f, DiceSize * 1.4f, 1f);
			return p;
		}

		static Material NewMaterial(string name)
		{
			Material m = new Material(Shader.Find("Standard"));
			m.name = name;
			return m;
		}

		/// <summary>The table texture of an arena (Resources/ArenaTableTextures/[low_]name).</summary>
		static string TableTexture(string arena)
		{
			// The texture name is the arena name exactly as given.
			return arena;
		}
	}
}
