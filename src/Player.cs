/*
 * Produces one player's dice throw as recorded frames and plays it back. CreateDiceWithType spawns
 * the dice. ProcessPhysics fills dicePos and diceRot either from a text resource (EasyPhysics) or
 * by stepping a BulletSharp world until the dice sleep, and sets fpsSmoothTime 1.35 s ahead.
 * Update starts Replay when that time passes, moves through the frames in 1/60 s steps, and on the
 * last frame reports the score and clears dicePos. Both lists store frames back to back, with one
 * entry per used die in dice order, and Unload resets the layer counter and frees the Bullet
 * bodies.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Globalization;

using BulletSharp;
using CodeStage.AntiCheat.ObscuredTypes;

public class Player : MonoBehaviour
{
	public PlayerData data;

	/// <summary>
	/// Static counter: every CreateDiceWithType call takes the current value as the dice layer and
	/// then increments it, so each player's dice get their own layer; Unload sets it back for the
	/// next game.
	/// </summary>
	static int	playerLayer = 8; // сдвиг в каждой игре

// private technical
	bool		record = false;
	bool		replay = false;
	/// <summary>
	/// Start of the current frame in dicePos and diceRot; it moves in steps of dicesInReplay.
	/// </summary>
	int			replayIndex;			// индекс в точке проигрывания бросков для обоих игроков
	/// <summary>
	/// Entries per recorded frame, counted by Replay from the dice flagged used.
	/// </summary>
	int			dicesInReplay;			// для этой игры сколько костей участвует
	/// <summary>
	/// Time at which Update starts Replay; 0 means no playback is pending.
	/// </summary>
	float		fpsSmoothTime = 0.0f;

	AudioSource audio;

	List<Dice> dices = new List<Dice>();
	List<Vector3> dicePos = new List<Vector3>(); // точки в которых были кости при бросках
	List<Quaternion> diceRot = new List<Quaternion>(); // поворот костей

	/// <summary>
	/// One body per die when Bullet physics is active, index-aligned with dices and sized by
	/// GetDiceCount.
	/// </summary>
	List<RigidBody> fallRigidBodies;
	CollisionShape collisionShape;

	/// <summary>
	/// Time left over below one 1/60 s step, carried to the next frame so playback speed follows
	/// real time.
	/// </summary>
	float timeLeftFromLastUpdate;

// --------------------------------------------------------------------------------------------------------------
// public
// --------------------------------------------------------------------------------------------------------------

	public void Init(PlayerData newData)
	{
		// With EasyPhysics the frames come from resources, so no bodies are built, and
		// DisablePhysics and Unload return early.
		if (!GameController.instance.EasyPhysics)
		{
			InitPhysics();
		}

		audio = GetComponent<AudioSource>();
		data = newData;
	}

	public bool IsOwner()
	{
		return User.instance.owner == data;
	}

	// создание костей с назначением спавнера

	public void CreateDiceWithType(ObscuredInt type)
	{
		bool owner = IsOwner();

		dices.Clear();
		for(int i = 0; i < LevelController.instance.GetDiceCount(); i++)			
		{
			Transform tr = LevelController.instance.SpawnDiceWithType(type, owner, i);

			Dice dice = tr.GetComponent<Dice>();

			dice.gameObject.layer = playerLayer; // сдвиг слоев для игроков один и два
			// The layer is appended to the name, e.g. the first call after a reset gives the
			// suffix 8.
			dice.gameObject.name = string.Format("{0} {1}", dice.gameObject.name, playerLayer);

			dice.Init(owner);
			dice.relaxPos = LevelController.instance.GetDiceRelaxPosByIndex(i, owner);
			dice.Show(false);

			dices.Add(dice);

			LevelController.instance.AddShadowForDice(dice.gameObject);
		}

		// Raised once per call, not once per die: the first call after a reset puts all its dice
		// on layer 8 and the next call uses 9.
		playerLayer++;
	}

	// Отобразить кости взависимости от того были они испхользованны в броске ранее

	public void ShowDices(bool state)
	{
		for(int i = 0; i < dices.Count; i++)
		{
			// Showing only affects dice flagged used by the last throw, while hiding (state false)
			// applies to every die.
			if (state && !dices[i].used) continue;
			dices[i].Show(state);
		}
	}

	public void HideDices()
	{
		for(int i = 0; i < dices.Count; i++)
		{
			// Goes by the current round state through IsDiceUsed rather than by the used flag.
			if (IsDiceUsed(i)) dices[i].Hide();
		}
	}

	void StopDices()
	{
		for(int i = 0; i < dices.Count; i++)
		{
			dices[i].Stop();
		}
	}

	void Update()
	{	
		// Fires once, because the time is cleared before Replay runs.
		if (fpsSmoothTime != 0.0f && fpsSmoothTime < Time.time)
		{
			fpsSmoothTime = 0.0f;
			Replay ();
		}

		if (replay) // проигрывание заранее созданной анимации
		{
			bool ended = false;

			// Whole 1/60 s steps elapsed, counting carried time; e.g. deltaTime 0.04 with no carry
			// gives 2 steps and leaves about 0.0067 s for the next frame.
			int deltaUpdates = (int)((Time.deltaTime + timeLeftFromLastUpdate) / 0.016666668f);

			timeLeftFromLastUpdate = Time.deltaTime + timeLeftFromLastUpdate - 0.016666668f * deltaUpdates;

			if (deltaUpdates > 0)
			{
				// Jumps as many frames as steps elapsed, so a slow frame skips ahead instead of
				// slowing the throw.
				replayIndex += dicesInReplay * deltaUpdates;

				if (replayIndex >= dicePos.Count)
				{
					// Clamps to the last frame; e.g. 300 entries with 3 dice in replay end at
					// index 297.
					replayIndex = dicePos.Count - dicesInReplay;
					ended = true;
				}

				int index = 0;

				for(int i = 0; i < dices.Count; i++)
				{
					// Only used dice have entries, so index counts them apart from i to read the
					// right slot of the frame.
					if (!dices[i].used) continue;

					dices[i].transform.position = dicePos[replayIndex + index];
					dices[i].transform.rotation = diceRot[replayIndex + index];

					index++;
				}
			}

			if (ended)
			{
				replay = false;

				CalculateScore();

				// Clearing the positions makes IsNeedCalculatePhysics true again and keeps Replay
				// from restarting; diceRot is cleared by the next ProcessPhysics.
				dicePos.Clear();
			}
		}
	}
	
	public bool IsNeedCalculatePhysics()
	{
		// A new throw is computed only when nothing is being recorded and no frames are stored.
		return !record && dicePos.Count == 0;
	}

	private void CalculateScore()
	{
		if (IsOwner())
		{
			// The local player's score is recomputed, while the opponent's comes from User data,
			// labelled by the localization key "Round.Dice.Category" followed by scoreTextId.
			LevelController.instance.RecalculatePlayerScores();
		}
		else if (User.instance.opponent.scoreTextId > 0)
		{
			LevelController.instance.UpdatePlayerScore(false, User.instance.opponent.score, 
							LocalizationController.GetText(string.Format("{0}{1}", "Round.Dice.Category", User.instance.opponent.scoreTextId)));
		}
		else
		{
			// A scoreTextId of 0 or less shows the score without a label.
			LevelController.instance.UpdatePlayerScore(false, User.instance.opponent.score, string.Empty);
		}

		LevelController.instance.ThrowFinished(IsOwner());
	}

	// заново запустить проигрывание созданной анимации
	public void Replay()
	{
		// Does nothing if no frames are stored or if playback or recording is already running.
		if (dicePos.Count <= 0 || replay || record) return;

		bool owner = IsOwner();

		dicesInReplay = 0;
		for(int i = 0; i < dices.Count; i++)
		{
			dices[i].SetSelected(false);

			if (!dices[i].used) continue;

			dices[i].gameObject.SetActive(true);
			dicesInReplay ++;			

			// перемещение в точку спавна кости

			dices[i].transform.position = GetDiceSpawner().position;

			dices[i].Show(true);
			
			
			// The value passed to RotateToScore depends on the round state, indexed by die. State
			// 2, and the opponent in state 3, use dicesValues. The owner in state 3 uses
			// rethrowDicesGen, and states 4 and 5 use rethrowDices.
			if (data.state == 2 || (data.state == 3 && !owner))
			{
				dices[i].RotateToScore(data.dicesValues[i]);
			}
			else if (data.state == 3 && owner)                      
			{
				dices[i].RotateToScore(data.rethrowDicesGen[i]);
			}
			else if (data.state == 4 || data.state == 5)
			{
				dices[i].RotateToScore(data.rethrowDices[i]);
			}
		}

		replay = true;

		replayIndex = 0;
		timeLeftFromLastUpdate = 0.0f;
		
		LevelController.instance.PlayThrowSound();
		PlayDiceDropSound(dicesInReplay);
		// Integer division gives the frame count before it becomes seconds; e.g. 300 entries and 3
		// dice give 100 frames, about 1.67 s, so the fade starts after about 0.42 s.
		float time = dicePos.Count / dicesInReplay * 0.016666668f;
		FadeDiceDropSound(time / 4);
		
		StopDices();
	}
	
	public void PlayDiceDropSound(int diceCount)
	{
		if (LevelController.instance != null && LevelController.instance.rollSoundsArray != null)
		{
			StartCoroutine(PlayDropSound(diceCount));
		}
	}
	
	private IEnumerator PlayDropSound(int diceCount)
	{
		yield return new WaitForSeconds(0.18f);
		
		audio.volume = User.instance.GetSoundVolume();

		List<DiceSoundPlayElement> sndList = new List<DiceSoundPlayElement>();
		List<int> indexList = new List<int>();
		
		for (int i = 0; i < LevelController.instance.rollSoundsArray.Length; i++)
		{
			indexList.Add(i);
		}
		
		for (int i = 0; i < diceCount; i++)
		{
			// Draws indexes without repetition, so each die gets a different roll sound and
			// diceCount must not exceed the number of sounds.
			int rnd = UnityEngine.Random.Range(0, indexList.Count);
			int randomIndex = indexList[rnd];
			indexList.RemoveAt(rnd);
			
			DiceSoundPlayElement el;
			el.Index = randomIndex;
			el.Delay = 0.0f;
			
			// Only the first sound has no extra wait; each later one waits 0 to 0.1 s after the
			// previous one.
			if (i >= 1)
			{
				el.Delay = UnityEngine.Random.Range(0.0f, 0.1f);
			}
			
			sndList.Add(el);
		}
		
		for (int i = 0; i < sndList.Count; i++)
		{
			if (sndList[i].Delay != 0.0f)
			{
				yield return new WaitForSeconds(sndList[i].Delay);
			}
			
			audio.PlayOneShot(LevelController.instance.rollSoundsArray[sndList[i].Index]);
		}
		
		sndList.Clear();
		indexList.Clear();
	}
	
	public void FadeDiceDropSound(float startFadeTime)
	{
		if (LevelController.instance != null && LevelController.instance.rollSoundsArray != null)
		{
			StartCoroutine(FadeDropSound(startFadeTime));
		}
	}
	
	private IEnumerator FadeDropSound(float startFadeTime)
	{
		yield return new WaitForSeconds(startFadeTime);
		
		// iTween fades the AudioSource volume to 0 over 0.4 s, keeping pitch at 1; PlayDropSound
		// sets the volume again on the next throw.
		iTween.AudioTo(gameObject, 0.0f, 1.0f, 0.4f);
	}

	bool IsDiceUsed(int index)
	{
		bool owner = IsOwner();
		bool fastMatch = User.instance.IsFastMatch();

		// States which dice take part in the throw. State 2 uses all dice. State 3 uses the
		// opponent's dice outside fast matches, plus the owner's selected dice. States 4 and 5 use
		// the opponent's dice with a positive rethrowDices value, so none of the owner's dice take
		// part.
		return 
			// первый раунд, оба игрока
			data.state == 2 || 
			// второй раунд, кости соперника
			(data.state == 3 && !owner && !fastMatch) ||
			// второй раунд, выбранные кости своего игрока
			(data.state == 3 && owner && dices[index].IsSelected()) ||
			// переброс соперника, кость есть в ответе сервера
			((data.state == 4 || data.state == 5) && !owner && data.rethrowDices[index] > 0);
	}

	public bool IsRecord()
	{
		return record;
	}

	public bool IsReplay()
	{
		// Also true during the delay between ProcessPhysics and the start of playback.
		return replay || fpsSmoothTime >= Time.time;
	}

	// ------------------------------------------------------------------------------------------------------------
	// private technical
	// ------------------------------------------------------------------------------------------------------------

	// инициализация физики через BulletSharp для этого игрока

	void InitPhysics()
	{
		fallRigidBodies = new List<RigidBody>();

		DiscreteDynamicsWorld scene = LevelController.instance.GetPhysicsWorld();

		float		f = 2f;
		// BoxShape takes half extents, so each body is a cube of side 4 in Bullet units; this one
		// shape is shared by every body and disposed in Unload.
		collisionShape = new BoxShape(f, f, f);
		
		BulletSharp.Math.Matrix startMatrix;
		
		RigidBody sharedShpereRigidBody;
		{
			// Mass 1.5, with the inertia computed for that mass; one construction info serves
			// every body and is disposed after the loop.
			RigidBodyConstructionInfo ballRigidBodyConstructionInfo =
					new RigidBodyConstructionInfo(1.5f, /*motionState*/null, collisionShape,
					collisionShape.CalculateLocalInertia(1.5f));

			for (int loop = 0; loop < LevelController.instance.GetDiceCount(); loop++)
			{
				sharedShpereRigidBody = new RigidBody(ballRigidBodyConstructionInfo);
				startMatrix = BulletSharp.Math.Matrix.Translation(Utils.UVec3ToBVec3(GetDiceSpawner().position));
				// Sleeping thresholds get the same scale factor as positions, and ProcessPhysics
				// ends its simulation when the bodies sleep.
				sharedShpereRigidBody.SetSleepingThresholds(sharedShpereRigidBody.LinearSleepingThreshold * Utils.BULLET_SCALE_FACTOR,
						sharedShpereRigidBody.AngularSleepingThreshold * Utils.BULLET_SCALE_FACTOR);
				sharedShpereRigidBody.WorldTransform = startMatrix;

				scene.AddRigidBody(sharedShpereRigidBody);

				fallRigidBodies.Add(sharedShpereRigidBody);

				sharedShpereRigidBody.Friction = 1.0f;
				sharedShpereRigidBody.RollingFriction = 0.1f;
			}

			ballRigidBodyConstructionInfo.Dispose();
		}
	}

	public void DisablePhysics()
	{
		if (GameController.instance.EasyPhysics) return;

		BulletSharp.Math.Vector3 pos = Utils.UVec3ToBVec3(GetDiceSpawner().position);

		for(int i = 0; i < LevelController.instance.GetDiceCount(); i++)			
		{
			BulletSharp.Math.Matrix pos2 = BulletSharp.Math.Matrix.Identity;

			// Parks every body at the unscaled spawner position with no rotation.
			pos2.Origin = pos;
			fallRigidBodies[i].WorldTransform = pos2;
		}
	}

	public void ProcessPhysics()
	{
		fpsSmoothTime = Time.time + 1.35f;

		dicePos.Clear();
		diceRot.Clear();

		int count = LevelController.instance.GetDiceCount();
		string str = IsOwner() ? "player1" : "player2";

		if (GameController.instance.EasyPhysics)
		{
	
			// Picks one of EASY_PHYSICS_STEP_COUNT prerecorded throws for this side, numbered from
			// 0 to that count minus one.
			string path = string.Format("Physics/{0}/{1}{2}",
					GameController.instance.GetLoadScene(),
					str, UnityEngine.Random.Range(0, Utils.EASY_PHYSICS_STEP_COUNT));
			
			TextAsset file = Resources.Load(path) as TextAsset;
			
			if (file == null || string.IsNullOrEmpty(file.text))
			{
				Debug.LogError("Invalid physics asset name: " + path);
				// A missing or empty asset ends the match by leaving to the menu.
				LevelController.instance.ExitToMenu();
				return;
			}
			
			string text = file.text;
			string[] lines = text.Split('\n');

			bool odd = false;
			int index = 0;

			foreach(string line in lines)
			{
				if (string.IsNullOrEmpty(line)) continue;

				string[] parts = line.Split('#');

				// A line with five fields holds the final values of dice 0 to 4; the other lines
				// alternate a position (x, y, z) and a rotation (x, y, z, w) for die index.
				if (parts.Length == 5)
				{
					for(int i = 0; i < parts.Length; i++)
					{
						if (!IsDiceUsed(i)) continue;

						dices[i].physicsScore = Convert.ToInt32(parts[i]);
					}
				}
				else
				{
					// кости

					if (IsDiceUsed(index))
					{
						// Lines of unused dice are skipped but still advance the toggle and index,
						// so the kept entries match the Bullet layout; e.g. with 5 dice of which 1
						// and 3 are used, each 10-line frame keeps 2 positions and 2 rotations.
						if (odd)
						{
							diceRot.Add
								(
									new Quaternion(Convert.ToSingle(parts[0], CultureInfo.InvariantCulture), 
									               Convert.ToSingle(parts[1], CultureInfo.InvariantCulture),
									               Convert.ToSingle(parts[2], CultureInfo.InvariantCulture),
									               Convert.ToSingle(parts[3], CultureInfo.InvariantCulture))
								);
						}
						else
						{
							dicePos.Add
								(
									new Vector3(Convert.ToSingle(parts[0], CultureInfo.InvariantCulture), 
									            Convert.ToSingle(parts[1], CultureInfo.InvariantCulture),
									            Convert.ToSingle(parts[2], CultureInfo.InvariantCulture))
								);
						}
					}

					odd = !odd;

					if (!odd)
					{
						index++;
						// index cycles over all dice, so each frame in the file lists every die.
						if (index >= count) index = 0;
					}
				}
			}

			// выбранные кости

			for(int i = 0; i < count; i++)
			{
				// The flags are set after parsing, so Update sees the same set that chose the
				// entries.
				if (IsDiceUsed(i))
				{
					dices[i].used = true;
				}
				else
				{
					dices[i].used = false;
				}
			}

			Resources.UnloadAsset(file);
			
			return;
		}
		

		BulletSharp.Math.Vector3 beginPos = Utils.UVec3ToBVec3(GetDiceSpawner().position);
		BulletSharp.Math.Vector3 forward = Utils.UVec3ToBVec3(GetDiceSpawner().forward);

		// scale factor

		beginPos *= Utils.BULLET_SCALE_FACTOR;

		for(int i = 0; i < count; i++)			
		{
			if (IsDiceUsed(i))
			{
				dices[i].used = true;

				BulletSharp.Math.Matrix pos = BulletSharp.Math.Matrix.Identity;
				
				pos.Origin = beginPos;
				fallRigidBodies[i].WorldTransform = pos;

				// The two sides spin their dice in opposite directions about X.
				float sign = IsOwner() ? -1.0f : 1.0f;
				
				fallRigidBodies[i].ApplyTorqueImpulse(new BulletSharp.Math.Vector3(sign * UnityEngine.Random.Range(100f, 300f), 0.0f, 0.0f));


				BulletSharp.Math.Quaternion orientation = fallRigidBodies[i].Orientation;
				orientation.Rotate(Utils.UVec3ToBVec3(UnityEngine.Random.insideUnitSphere * 360.0f));
				fallRigidBodies[i].WorldTransform = BulletSharp.Math.Matrix.RotationQuaternion(orientation) * BulletSharp.Math.Matrix.Translation(beginPos);
				
				// Launch speed is a random 2.8 to 2.9 along the spawner's forward, scaled like
				// positions; ActiveTag wakes the body so the sleep test holds from the first step.
				fallRigidBodies[i].LinearVelocity = forward * UnityEngine.Random.Range(2.8F, 2.9F) * Utils.BULLET_SCALE_FACTOR;
				fallRigidBodies[i].ActivationState = ActivationState.ActiveTag;
				
				// Each further used die starts shifted by -0.11 in X and -0.05 in Z (before
				// scaling) from the previous one, so the bodies do not start overlapping.
				beginPos.X -= 0.11f * Utils.BULLET_SCALE_FACTOR; // DICES DISTANCE
				beginPos.Z -= 0.05f * Utils.BULLET_SCALE_FACTOR;
			}
			else
			{
				dices[i].used = false;
			}
		}


		BulletSharp.Math.Matrix zeroMatrix = new BulletSharp.Math.Matrix();
		DiscreteDynamicsWorld scene = LevelController.instance.GetPhysicsWorld();

		bool done = true;

		int totalTime = 0;

		BulletSharp.Math.Matrix scaleMatrix = BulletSharp.Math.Matrix.Scaling(0.026f);

		while(done)
		{
			// One 1/60 s step with up to 10 substeps, the same rate at which Update plays frames.
			scene.StepSimulation(0.016666668f, 10);

			done = false;

			for (int j = 0; j < count; j++)
			{
				if (!dices[j].used) continue;

				fallRigidBodies[j].GetWorldTransform(ref zeroMatrix);

				// Stored positions are the body origin multiplied by scaleMatrix, while rotations
				// are copied unscaled.
				Vector3 convertedPos = Utils.BVec3ToUVec3(BulletSharp.Math.Vector3.TransformCoordinate(zeroMatrix.Origin, scaleMatrix));
				
				dicePos.Add(convertedPos);

				Quaternion convertedRot =	Utils.BQuaternionToUQuaternion(fallRigidBodies[j].Orientation);

				diceRot.Add(convertedRot);

				// The loop runs while any used die is active. From step 600 on the stop test is
				// skipped, so done stays false and the loop ends after at most 601 frames.
				if (totalTime < 600)
				{
					if (!TestDiceStop(fallRigidBodies[j])) done = true;
				}
			}

			totalTime ++;
		}

		for(int i = 0; i < count; i++)
		{
			if (!dices[i].used) continue;

			dices[i].physicsScore = GetDiceValue(fallRigidBodies[i]);		
		}
	}

	bool TestDiceStop(RigidBody diceBody)
	{
		// Only the activation state counts, so a body Bullet has put to sleep is treated as
		// stopped.
		if (diceBody.IsActive) return false;

		return true;
	}
	
	// поворот 

	int GetDiceValue(RigidBody diceBody)
	{
		int x;
		BulletSharp.Math.Matrix zeroMatrix = new BulletSharp.Math.Matrix();

		diceBody.GetWorldTransform(ref zeroMatrix);

		// Six local axes, one per face, with the value being the slot plus one: +Y is 6, -Y 1, +X
		// 3, -X 4, +Z 2 and -Z 5, so opposite faces add up to 7.
		BulletSharp.Math.Vector3[]	vec = new BulletSharp.Math.Vector3[6];

		vec[5] = new BulletSharp.Math.Vector3(0.0f, 1.0f, 0.0f);
		vec[0] = new BulletSharp.Math.Vector3(0.0f, -1.0f, 0.0f);
		
		vec[2] = new BulletSharp.Math.Vector3(1.0f, 0.0f, 0.0f);
		vec[3] = new BulletSharp.Math.Vector3(-1.0f, 0.0f, 0.0f);
		
		vec[1] = new BulletSharp.Math.Vector3(0.0f, 0.0f, 1.0f);
		vec[4] = new BulletSharp.Math.Vector3(0.0f, 0.0f, -1.0f);
		
		for(x = 0; x < 6; x++)
		{
			// TransformCoordinate also adds the translation, but it is equal for all six, so
			// comparing Y still picks the axis that points most upward.
			vec[x] = BulletSharp.Math.Vector3.TransformCoordinate(vec[x], zeroMatrix);
		}
		
		// A later axis replaces the current one only when strictly higher, so ties keep the lower
		// slot.
		float maxy = vec[0].Y;
		int index = 0;
		
		for(x = 0; x < 6; x++)
		{
			if (vec[x].Y > maxy)
			{
				index = x;
				maxy = vec[x].Y;
			}
		}
		
		return (index + 1);
	}

	// переместить в ту часть поля, где нужно

	Transform GetDiceSpawner()
	{
		if (IsOwner())
		{
			// The owner throws from player1's spawner and the other player from player2's.
			return LevelController.instance.player1DiceSpawner.transform;
		}
		else
		{
			return LevelController.instance.player2DiceSpawner.transform;
		}
	}

	public void Unload()
	{
		// The next game's dice start again from the first player layer.
		playerLayer = 8;

		if (GameController.instance.EasyPhysics) return;

		DiscreteDynamicsWorld scene = LevelController.instance.GetPhysicsWorld();
		
		//Clean up behind ourselves like good little programmers
		for (int loop = 0; loop < LevelController.instance.GetDiceCount(); loop++)
		{
			scene.RemoveRigidBody(fallRigidBodies[loop]);
			fallRigidBodies[loop].Dispose();
		}
		collisionShape.Dispose();
	}

	public List<Dice> GetDices()
	{
		return dices;
	}

	public void UnSelectAllDices()
	{
		for(int i = 0; i < dices.Count; i++)
		{
			if (dices[i].IsSelected()) dices[i].Select();
		}
	}	

	public bool IsDiceSelected()
	{
		for(int i = 0; i < dices.Count; i++)
		{
			if (dices[i].IsSelected()) return true;
		}

		return false;
	}

	public int snd_GetUsedDiceCount()
	{
		int sum = 0;
		
		for(int i = 0; i < dices.Count; i++)
		{
			// Counts from the current round state, not from the used flags of the last throw.
			if (IsDiceUsed(i)) sum ++;
		}
		
		return sum;
	}
		
}
