/*
 * Plays each job as a coroutine. Every public method is an iterator whose yielded numbers are game
 * seconds for Driver.Update to wait before calling MoveNext again, so a 0 resumes on the next
 * update. Helpers such as ToTitle, StartGame and Until are spliced in by forwarding each of their
 * values with foreach. Game state is read and written by field name through Driver's reflection
 * helpers, and input goes through the static pads array, which ToTitle fills before any pad is
 * used. Where a job needs other GameLevelScreen statics it sets them before ToTitle, and each
 * passing Check prints the "ok:" line that JobTests and RuleTests look for.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using static RighteousAxe.Tests.Driver;

namespace RighteousAxe.Tests
{
	/// <summary>
	/// What a player does for each job, played through the stand-in pad; each yields the game
	/// seconds to wait before it goes on.
	/// </summary>
	public static class Scenarios
	{
		/// <summary>
		/// Driver.Main stores the game in Driver.Game1 before Game.Run, so every step sees the
		/// running game.
		/// </summary>
		static MyGame Game1 { get { return Driver.Game1; } }
		/// <summary>
		/// Each read goes through reflection again, so these follow whatever object the game holds
		/// now; Start checks that Level is non-null only once the intro is over.
		/// </summary>
		static StartScreen Title { get { return Get<StartScreen>(Game1, "startScreen"); } }
		static GameLevelScreen Level { get { return Get<GameLevelScreen>(Game1, "gameLevelScreen"); } }
		/// <summary>
		/// Slot i drives PlayerIndex i, because each new Pad takes the next index from a static
		/// count.
		/// </summary>
		static Pad[] pads;

		static Sprite Player { get { return Get<Sprite>(Level, "player"); } }
		static List<AnimatedSprite> Bullets { get { return Get<List<AnimatedSprite>>(Level, "bullets"); } }
		static List<AnimatedSprite> Enemies { get { return Get<List<AnimatedSprite>>(Level, "enemies"); } }
		static List<AnimatedSprite> Shooters { get { return Get<List<AnimatedSprite>>(Level, "shooters"); } }
		/// <summary>
		/// The title screen keeps its state in "mode" and the other screens in "gameMode"; the enum
		/// value is compared by name, as in "Normal", "Playing", "Died" or "GameOver".
		/// </summary>
		static string Mode(object screen) { return Get<object>(screen, screen is StartScreen ? "mode" : "gameMode").ToString(); }
		/// <summary>
		/// LivesAndGameOver sets NUM_INITIAL_LIVES to 2 and then expects 1 here, beside the life in
		/// play.
		/// </summary>
		static int Lives { get { return Get<int>(Level, "lives"); } }
		static int Score { get { return Level.Score; } }

		/// <summary>
		/// Points the left stick so that the player aims at the given angle (screen y grows
		/// downward), undoing MonoGame's dead zone on the stick.
		/// </summary>
		static void Aim(Pad pad, double rotation)
		{
			// The dead zone as a fraction of full stick travel. The next lines add it back, so
			// that the value MonoGame reports once it has taken the dead zone off comes out as
			// |y|.
			const float deadZone = 7849 / 32767f;
			// Screen y grows downward while the stick's Y grows upward, so a negative rotation (up
			// the screen) needs a positive stick Y.
			double y = -Math.Sin(rotation);
			// Aims within 0.001 of level send exactly 0 so the stick rests; otherwise the size is
			// lifted past the dead zone. For rotation -0.5, y = 0.479 and raw = 0.2395 + 0.7605 ×
			// 0.479 ≈ 0.604.
			double raw = Math.Abs(y) < 0.001 ? 0 : Math.Sign(y) * (deadZone + (1 - deadZone) * Math.Abs(y));
			// The raw axis is negative for up, the opposite of the Y that GamePad.GetState reports
			// (Rules reads -32768 as up), so the sign flips. Rotation -0.5 becomes about -19795,
			// and the clamp keeps the value inside a short.
			pad.Axis(Pad.LeftY, (short)Math.Clamp(-raw * 32767, -32768, 32767));
		}

		static void AimAt(Pad pad, Vector2 target)
		{
			// The angle is measured from the guitar sprite's position; since Aim sets only the
			// stick's Y axis, what reaches the game is the sine of that angle.
			Vector2 from = Get<Sprite>(Level, "guitar").Position;
			Aim(pad, Math.Atan2(target.Y - from.Y, target.X - from.X));
		}

		/// <summary>
		/// Starts a one-player game from the title with player one's Start.
		/// </summary>
		static IEnumerable<float> StartGame()
		{
			// Player one's Start on the title begins a one-player game.
			foreach (var w in pads[0].Tap(Buttons.Start)) yield return w;
			// Level.Enabled turns true once the level screen takes over; the second after it gives
			// the level a moment of play before the caller acts.
			foreach (var w in Until(() => Level.Enabled, 5, "the level to start")) yield return w;
			yield return 1;
		}

		/// <summary>
		/// Fires green notes at the enemies in reach until one is hit and scores.
		/// </summary>
		static IEnumerable<float> ScoreAHit(Pad pad)
		{
			// The first update with a score above zero counts as the hit, so this must run while
			// the score is still 0.
			return FireUntil(pad, Buttons.A, () => Score > 0, 60, "a green note to score");
		}

		static IEnumerable<float> FireUntil(Pad pad, Buttons button, Func<bool> done, double seconds, string what)
		{
			// A per-frame bound, so on a slow machine it also waits for 60 drawn frames per second
			// of limit before it times out.
			Func<bool> late = Deadline(seconds);
			while (!done())
			{
				if (late())
					throw new Exception("timed out firing for " + what);
				// Picks the leftmost enemy that is visible, fully opaque and already left of the
				// screen's right edge.
				AnimatedSprite target = null;
				foreach (AnimatedSprite enemy in Enemies)
					if (enemy.Visible && enemy.Alpha == 1 && enemy.Position.X < ScreenDimensions.MaxX && (target == null || enemy.Position.X < target.Position.X))
						target = enemy;
				// With no target the stick is levelled and notes fly at rotation 0.
				if (target != null)
					AimAt(pad, target.Position);
				else
					Aim(pad, 0);
				// Tap waits until the game has seen the button go down and then up, so each pass
				// fires and takes at least two updates.
				foreach (var w in pad.Tap(button)) yield return w;
			}
			// Leaves the stick level so the steps that follow do not inherit the aim.
			Aim(pad, 0);
		}

		/// <summary>
		/// Attaches the stand-in pads and waits through the intro until the title screen opens.
		/// </summary>
		static IEnumerable<float> ToTitle(int numPads = 1)
		{
			// Pad numbers come from a static count that never resets, so a second call in one
			// session would number its pads after the first ones.
			pads = new Pad[numPads];
			for (int i = 0; i < numPads; i++)
				pads[i] = new Pad();
			// The intro runs for over a minute (Start checks 60 s) and loads content meanwhile,
			// hence the long per-frame bound.
			foreach (var w in Until(() => Title.Enabled, 90, "the title screen", loading: true)) yield return w;
			// The session must not end while the ending still loads; see EndingFramesIn.
			foreach (var w in EndingFramesIn()) yield return w;
			yield return 0.5f;
		}

		/// <summary>
		/// The ending's frames load on the pool after DelayLoad, for some 16 s after the title
		/// opens; a game that ends before they are in can crash as it is disposed.
		/// </summary>
		static IEnumerable<float> EndingFramesIn()
		{
			// The list is fetched once, and the wait watches its count fall to zero as the frames
			// load.
			List<AnimatedSprite> endingFrames = Get<List<AnimatedSprite>>(Get<EndingScreen>(Game1, "endingScreen"), "componentsToBackgroundInitialize");
			return Until(() => endingFrames.Count == 0, 30, "the ending's frames", loading: true);
		}

		/// <summary>
		/// A level's queued sprites load on the pool once it starts; a game that ends before they
		/// are in can crash as it is disposed.
		/// </summary>
		static IEnumerable<float> LevelLoaded(int level)
		{
			var queues = Get<Dictionary<int, List<AnimatedSprite>>>(Level, "componentsToBackgroundInitialize");
			// A level with no queue has nothing to load and counts as done.
			return Until(() => !queues.ContainsKey(level) || queues[level].Count == 0, 30, "the level's background load", loading: true);
		}

		// =========================  job 1  ===========================//

		public static IEnumerable<float> Start()
		{
			// Runs from the first update with no pads attached, so it times the whole intro.
			IntroScreen intro = Get<IntroScreen>(Game1, "introScreen");
			// One update lets the intro set its labels before they are read.
			yield return 0;
			TextHelper copyright = Get<TextHelper>(intro, "centerLabel");
			Check(copyright.Visible && copyright.FontText.StartsWith("Copyright"), "the intro opens on the copyright line");
			// sceneIndex 5 is where the first instructions caption shows and 11 the multiplayer
			// one, as the captions checked after each wait confirm.
			foreach (var w in Until(() => Get<int>(intro, "sceneIndex") == 5, 20, "the instructions scene")) yield return w;
			Check(Get<TextHelper>(intro, "loadingLabel").Visible, "the loading label shows");
			Check(Get<TextHelper>(intro, "titleLabel").FontText.StartsWith("RIGHTEOUS CONTROLS"), "the first instructions caption");
			foreach (var w in Until(() => Get<int>(intro, "sceneIndex") == 11, 40, "the multiplayer scene")) yield return w;
			Check(Get<TextHelper>(intro, "titleLabel").FontText == "RIGHTEOUS MULTIPLAYER", "the multiplayer caption");
			// A per-frame bound, because this wait spans the loading whose results the next checks
			// read.
			foreach (var w in Until(() => !intro.Enabled, 40, "the end of the intro", loading: true)) yield return w;
			// Now is game time since Run began, so this is the intro's whole length.
			Check(Now >= 60, "the intro lasted 60 s");
			Check(Level != null && Get<EndingScreen>(Game1, "endingScreen") != null, "DelayLoad built the level and ending screens");
			// The title is checked one update after the intro ends.
			yield return 0;
			Check(Title.Enabled && Title.Visible, "the title screen opened");
			// Without this wait the session could end, and the game be disposed, while the ending
			// is still loading.
			foreach (var w in EndingFramesIn()) yield return w;
		}

		// =========================  job 2  ===========================//

		public static IEnumerable<float> TitleScreen()
		{
			// Two pads, so pressing Start on the second one can show which pad becomes player one.
			foreach (var w in ToTitle(2)) yield return w;
			Check(Get<Sprite>(Title, "buyButton").Visible, "the buy button shows in trial");
			// Pad two is PlayerIndex.Two; its Start must make that pad the one behind logical
			// player one.
			foreach (var w in pads[1].Tap(Buttons.Start)) yield return w;
			foreach (var w in Until(() => Level.Enabled, 5, "the level to start")) yield return w;
			Check(!Title.Visible && LogicalGamer.NumPlayers == 1, "a one-player game began");
			Check(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One) == PlayerIndex.Two, "the pad that pressed Start is player one");
		}

		// =========================  job 3  ===========================//

		public static IEnumerable<float> ExitDialog()
		{
			foreach (var w in ToTitle()) yield return w;
			Pad pad = pads[0];
			StartScreenExitDialog dialog = Get<StartScreenExitDialog>(Title, "startScreenExitDialog");
			// B on the title opens the exit dialog.
			foreach (var w in pad.Tap(Buttons.B)) yield return w;
			Check(dialog.Visible && Get<TextHelper>(dialog, "titleLabel").FontText == "EXIT THE GAME?", "B opens the exit dialog");
			// Index 0 is Yes and index 1 is No; with only two entries, both Up and Down wrap.
			Check(dialog.SelectedIndex == 1, "the dialog starts on No");
			foreach (var w in pad.Tap(Buttons.DPadDown)) yield return w;
			Check(dialog.SelectedIndex == 0, "Down from No wraps to Yes");
			foreach (var w in pad.Tap(Buttons.DPadUp)) yield return w;
			Check(dialog.SelectedIndex == 1, "Up from Yes wraps to No");
			foreach (var w in pad.Tap(Buttons.A)) yield return w;
			// One more update so the dialog has closed before the title's state is read.
			yield return 0;
			Check(!dialog.Visible && Mode(Title) == "Normal" && Title.Enabled, "A on No returns to the title");
			foreach (var w in pad.Tap(Buttons.B)) yield return w;
			Check(dialog.Visible, "B opens the dialog again");
			foreach (var w in pad.Tap(Buttons.B)) yield return w;
			yield return 0;
			Check(!dialog.Visible && Mode(Title) == "Normal", "B in the dialog returns to the title");
			// The dialog opens again on No, so a single Up reaches Yes.
			foreach (var w in pad.Tap(Buttons.B)) yield return w;
			foreach (var w in pad.Tap(Buttons.DPadUp)) yield return w;
			Check(dialog.SelectedIndex == 0, "Up selects Yes");
			// Set before A, so Driver.Main returns 0 when the game ends without the scenario
			// finishing.
			ExpectExit = true;
			// Printed by hand, because no Check can run once the program has ended.
			Console.WriteLine("ok: A on Yes is pressed");
			foreach (var w in pad.Tap(Buttons.A)) yield return w;
			// If the game is still running a second later, the exception leaves Driver.Update
			// through MoveNext and the run fails.
			yield return 1;
			throw new Exception("A on Yes did not end the program");
		}

		// =========================  job 4  ===========================//

		public static IEnumerable<float> Buy()
		{
			foreach (var w in ToTitle()) yield return w;
			// X on the title goes to the marketplace; Guide.ShowMarketplace throws
			// GamerPrivilegeException on every call, and JobTests also expects the sign-in line.
			foreach (var w in pads[0].Tap(Buttons.X)) yield return w;
			// 0.2 s for the title to get over the refusal before its mode is read.
			yield return 0.2f;
			Check(Title.Enabled && Title.Visible && Mode(Title) == "Normal", "the title comes back after the marketplace");
		}

		// =========================  job 5  ===========================//

		public static IEnumerable<float> PlayLevel()
		{
			foreach (var w in ToTitle()) yield return w;
			Pad pad = pads[0];
			foreach (var w in StartGame()) yield return w;
			TextHelper levelLabel = Get<TextHelper>(Level, "levelLabel");
			Check(levelLabel.Visible && levelLabel.FontText == "LEVEL 1", "the level label shows");
			Check(Get<TextHelper>(Level, "levelLabel2").FontText == "shoot green!", "the level name shows");
			// Kept to show that the level name label moves left during the next half second.
			float labelX = levelLabel.fontPosition.X;
			// -0.5 rad aims up the screen; the rotation check below leaves 0.05 rad of slack.
			Aim(pad, -0.5);
			yield return 0.5f;
			Check(Player.Rotation < -0.45f, "the left stick aims up");
			Check(levelLabel.fontPosition.X < labelX, "the level name scrolls in");
			// Levelled again so the colour shots below fly straight.
			Aim(pad, 0);
			yield return 0.5f;
			// Each face button with the colour of the note it fires.
			var colours = new[] { (Buttons.A, Color.Lime), (Buttons.B, Color.Red), (Buttons.X, Color.MediumBlue), (Buttons.Y, Color.Yellow) };
			foreach (var (button, colour) in colours)
			{
				// the spring that holds her in place changes her speed by far less than a shot a frame
				float pushedBack = 0, speed = Player.Velocity.X;
				// Held rather than tapped, so that shots come out on several updates in a row.
				pad.Hold(button, true);
				// seen counts the updates on which MonoGame reports the button down, so the hold
				// lasts at least three of them however slow the machine is.
				for (int seen = 0; seen < 3; seen += GamePad.GetState(PlayerIndex.One).IsButtonDown(button) ? 1 : 0)
				{
					yield return 0;
					// pushedBack keeps the largest drop in horizontal velocity over a single
					// update; speed carries the previous update's value.
					pushedBack = Math.Min(pushedBack, Player.Velocity.X - speed);
					speed = Player.Velocity.X;
				}
				foreach (var w in pad.Release(button)) yield return w;
				Check(Bullets.Exists(b => b.Enabled && b.Color == colour), button + " fires a " + colour + " note");
				// A single-update drop below -60 counts as the recoil of a shot.
				Check(pushedBack < -60, "firing " + button + " pushes the player back");
			}
			Check(Get<List<Sprite>>(Level, "stars").Exists(s => s.Visible), "stars stream by");
			// Score and best are shown after the first hit, so both labels hold non-trivial
			// numbers.
			foreach (var w in ScoreAHit(pad)) yield return w;
			yield return 0;
			Check(Get<TextHelper>(Level, "scoreLabel").FontText == Score.ToString(), "the score label shows the score");
			Check(Get<TextHelper>(Level, "highScoreLabel").FontText == "HI " + Level.HighScore, "the HI label shows the best score");
			// A bounced red note is one whose X velocity has turned negative.
			foreach (var w in FireUntil(pad, Buttons.B, () => Bullets.Exists(b => b.Enabled && b.Color == Color.Red && b.Velocity.X < 0), 60, "a red note to bounce")) yield return w;
			// Reached only if FireUntil returned, since it throws on timeout; this just prints the
			// ok line.
			Check(true, "a wrong colour bounces off");
		}

		// =========================  job 6  ===========================//

		public static IEnumerable<float> LivesAndGameOver()
		{
			// Statics are set before the game starts so the level picks them up; JobTests runs
			// this job fresh, so no earlier best score is stored.
			Set(typeof(GameLevelScreen), "NUM_INITIAL_LIVES", 2);
			foreach (var w in ToTitle()) yield return w;
			Pad pad = pads[0];
			foreach (var w in StartGame()) yield return w;
			List<Sprite> icons = Get<List<Sprite>>(Level, "guitarIcons");
			// With two initial lives the counter reads 1, without the life in play, and one icon
			// shows.
			Check(Lives == 1 && icons.FindAll(i => i.Visible).Count == 1, "one life icon is left beside the life in play");
			foreach (var w in ScoreAHit(pad)) yield return w;
			// The hit comes first so there is a best score to store; the first death then brings
			// lives to 0.
			foreach (var w in Until(() => Lives == 0, 90, "an enemy to kill the player")) yield return w;
			yield return 1;
			// A second later she is back in play and no icon is left.
			Check(icons.FindAll(i => i.Visible).Count == 0 && Mode(Level) == "Playing", "she comes back and the spent life's icon goes");
			foreach (var w in Until(() => Mode(Level) == "GameOver", 90, "the last life to be lost")) yield return w;
			TextHelper label = Get<TextHelper>(Level, "pauseLabel");
			Check(label.Visible && label.FontText == "GAME OVER", "GAME OVER shows");
			// A face button in the first 3 s of GAME OVER is ignored.
			foreach (var w in pad.Tap(Buttons.A)) yield return w;
			Check(Level.Enabled, "a face button does nothing in the first 3 s");
			// After 3 s a face button leaves for the title.
			yield return 3;
			foreach (var w in pad.Tap(Buttons.A)) yield return w;
			foreach (var w in Until(() => Title.Enabled, 2, "the title")) yield return w;
			// Index 0 of HighScoreForLevel is the entry compared with Level.HighScore in every
			// job.
			Check(Level.HighScore > 0 && HighScoreData.LoadHighScores().HighScoreForLevel[0] == Level.HighScore, "the new best score is stored");
		}

		// =========================  job 7  ===========================//

		public static IEnumerable<float> LevelProgression()
		{
			// Plenty of lives, so deaths cannot end the game before level 1 runs out.
			Set(typeof(GameLevelScreen), "NUM_INITIAL_LIVES", 15);
			foreach (var w in ToTitle()) yield return w;
			foreach (var w in StartGame()) yield return w;
			AnimatedSprite girl = Get<AnimatedSprite>(Level, "girl");
			// MinFrameIndex differs from int.MinValue while the girl's gesture runs and is back to
			// int.MinValue when it ends; the 150 s bound allows for the whole of level 1.
			foreach (var w in Until(() => girl.MinFrameIndex != int.MinValue && Mode(Level) == "Playing", 150, "the level-end gesture")) yield return w;
			Check(Get<int>(Level, "level") == 1 && girl.FrameIndexVelocity > 0, "the girl gestures when level 1 is over");
			// The level counter turns to 2 while the gesture plays.
			foreach (var w in Until(() => Get<int>(Level, "level") == 2, 30, "level 2")) yield return w;
			Check(Get<TextHelper>(Level, "levelLabel").FontText == "LEVEL 2" && Get<TextHelper>(Level, "levelLabel").Visible, "LEVEL 2 scrolls in");
			Check(Get<TextHelper>(Level, "levelLabel2").FontText == "red bullets kill red bad guys!", "the next level's name scrolls in");
			foreach (var w in Until(() => girl.MinFrameIndex == int.MinValue, 30, "the gesture to end")) yield return w;
			// Level 2 uses two colours and still has more than 55 s to run.
			Check(Get<int>(Level, "difficulty_num_colors") == 2 && Get<TimeSpan>(Level, "timeUntilNextLevel") > TimeSpan.FromSeconds(55), "level 2's settings apply");
			// Waits for level 2's queued sprites; see LevelLoaded.
			foreach (var w in LevelLoaded(2)) yield return w;
		}

		// =========================  job 8  ===========================//

		public static IEnumerable<float> PowerUpsAndExtraLife()
		{
			// Starts on level 5, which the Rules scenario shows has extra lives; 15 lives keep the
			// game going.
			Set(typeof(GameLevelScreen), "CONFIG_START_LEVEL", 5);
			Set(typeof(GameLevelScreen), "NUM_INITIAL_LIVES", 15);
			foreach (var w in ToTitle()) yield return w;
			Pad pad = pads[0];
			foreach (var w in StartGame()) yield return w;
			List<AnimatedSprite> powerups = Get<List<AnimatedSprite>>(Level, "powerups");
			Sprite extraLife = Get<Sprite>(Level, "extraLife");
			bool gotGuitar = false, gotLife = false;
			// One bound covers both pickups, since either may be slow to appear.
			Func<bool> late = Deadline(240);
			while (!gotGuitar || !gotLife)
			{
				if (late())
					throw new Exception("timed out picking up a guitar and a 1up");
				// The 1up is the target while it shows and has not yet been taken.
				Sprite target = gotLife || !extraLife.Visible ? null : extraLife;
				// Until a guitar is collected, any visible guitar on screen takes over as the
				// target; the last one in the list wins.
				if (!gotGuitar)
					foreach (AnimatedSprite powerup in powerups)
						if (powerup.Visible && powerup.Position.X < ScreenDimensions.MaxX)
							target = powerup;
				// Lives and the level's 1up allowance before this pass, so a pickup shows as a
				// change in them.
				int livesBefore = Lives;
				int allowanceBefore = Get<int>(Level, "extraLifeCountForLevel");
				// Within 20 px vertically she is level with the target, and the stick is only
				// levelled.
				if (target != null && Math.Abs(target.Position.Y - Player.Position.Y) > 20)
				{
					// firing pushes her against the aim: aim away from the target to move toward it
					Aim(pad, target.Position.Y < Player.Position.Y ? 1.0 : -1.0);
					foreach (var w in pad.Tap(Buttons.A)) yield return w;
				}
				else
				{
					Aim(pad, 0);
				}
				// One update for a pickup to land before the counters are read.
				yield return 0;
				int wide = Get<int>(Level, "powerupShotsRemainingWide"), rainbow = Get<int>(Level, "powerupShotsRemainingRainbow"), thru = Get<int>(Level, "powerupShotsRemainingThru");
				// Any shot counter above 0 means a guitar was collected.
				if (!gotGuitar && wide + rainbow + thru > 0)
				{
					gotGuitar = true;
					int frame = (int)Get<AnimatedSprite>(Level, "guitar").FrameIndex;
					// 98 leaves room for up to two shots, fired after the pickup, each spending
					// one; frame 1 is wide, 2 rainbow and 3 thru, as in the Rules table.
					Check(wide + rainbow + thru >= 98 && frame == (wide > 0 ? 1 : rainbow > 0 ? 2 : 3), "a guitar gives 100 shots of its kind");
					// Only one kind is held, so the first label shows the total of the three
					// counters.
					Check(Get<List<AnimatedSprite>>(Level, "powerupIcons")[0].Visible && Get<List<TextHelper>>(Level, "powerupLabels")[0].FontText == (wide + rainbow + thru).ToString(), "the icon counts the shots");
				}
				// A taken 1up lowers the level's allowance of extra lives, and the life count must
				// then be one higher.
				if (!gotLife && Get<int>(Level, "extraLifeCountForLevel") < allowanceBefore)
				{
					gotLife = true;
					Check(Lives == livesBefore + 1, "a 1up adds a life");
				}
			}
			Aim(pad, 0);
		}

		// =========================  job 9  ===========================//

		public static IEnumerable<float> ShootersOnBoards()
		{
			// Level 3 has shooters, as the Rules scenario's level table shows.
			Set(typeof(GameLevelScreen), "CONFIG_START_LEVEL", 3);
			Set(typeof(GameLevelScreen), "NUM_INITIAL_LIVES", 15);
			foreach (var w in ToTitle()) yield return w;
			Pad pad = pads[0];
			foreach (var w in StartGame()) yield return w;
			ShooterSprite shooter = null;
			// The assignment inside the lambda keeps the shooter that was found; it must be opaque
			// and at least 50 px inside the right edge.
			foreach (var w in Until(() => (shooter = (ShooterSprite)Shooters.Find(s => s.Enabled && s.Alpha == 1 && s.Position.X < ScreenDimensions.MaxX - 50)) != null, 30, "a shooter")) yield return w;
			// Notes are enemies with FrameIndex 4, tied to a shooter by ShotColor.
			foreach (var w in Until(() => Enemies.Exists(e => e.Visible && e.FrameIndex == 4 && Shooters.Exists(s => s.Enabled && ((ShooterSprite)s).ShotColor == e.Color)), 30, "a shooter's note")) yield return w;
			Check(true, "a shooter fires notes at the player");
			int scoreBefore = Score;
			Func<bool> late = Deadline(90);
			// Green notes at the shooter until IsDead; a shooter that gets disabled while still
			// alive fails the job.
			while (!shooter.IsDead)
			{
				if (late() || !shooter.Enabled)
					throw new Exception("the shooter was not killed (strength " + shooter.Strength + ")");
				AimAt(pad, shooter.Position);
				foreach (var w in pad.Tap(Buttons.A)) yield return w;
			}
			// Strength runs from 20 down to 0, and those hits must be worth at least 10000
			// together.
			Check(shooter.Strength == 0 && Score >= scoreBefore + 10000, "20 hits kill a shooter");
			// The drop is a power-up whose frame equals the shooter's GuitarFrameIndex.
			Check(Get<List<AnimatedSprite>>(Level, "powerups").Exists(p => p.Enabled && (int)p.FrameIndex == shooter.GuitarFrameIndex), "it drops its guitar power-up");
		}

		// =========================  job 10  ===========================//

		public static IEnumerable<float> Tunnel()
		{
			// Level 4 has tunnel walls.
			Set(typeof(GameLevelScreen), "CONFIG_START_LEVEL", 4);
			Set(typeof(GameLevelScreen), "NUM_INITIAL_LIVES", 15);
			foreach (var w in ToTitle()) yield return w;
			Pad pad = pads[0];
			foreach (var w in StartGame()) yield return w;
			// wallProxyBottom marks the floor line the wall segments follow.
			Sprite floor = Get<Sprite>(Level, "wallProxyBottom");
			// Wall segments are enemies drawn with frame 3 and stretched 64 wide.
			Predicate<AnimatedSprite> isWall = e => e.Enabled && e.FrameIndex == 3 && e.ScaleX == 64;
			foreach (var w in Until(() => Enemies.FindAll(isWall).Count > 3, 10, "wall segments")) yield return w;
			AnimatedSprite wall = Enemies.FindLast(isWall);
			// A segment sits either 180 px below the floor proxy or above it.
			Check(wall.Position.Y == floor.Position.Y + 180 || wall.Position.Y < floor.Position.Y, "wall segments follow the floor");
			// GetVisualizationData clears the spectrum to zeros, so walls stay 0.75 × 360 = 270
			// high and black.
			Check(wall.ScaleY == 0.75f * 360 && wall.Color == Color.Black, "the walls pulse with the visualization (silent here)");
			// a yellow note aimed into the floor: walls swallow it where it lands
			AnimatedSprite note = null;
			Vector2 last = Vector2.Zero;
			float lastAlpha = 0;
			Func<bool> late = Deadline(60);
			while (note == null || note.Enabled)
			{
				if (late())
					throw new Exception("no note was swallowed by a wall");
				if (note == null || !note.Enabled)
				{
					// Picks a wall between x 500 and 100 px before the right edge, with its top at
					// least 20 px above the bottom; with none, the loop waits an update.
					AnimatedSprite target = Enemies.Find(e => isWall(e) && e.Position.X < ScreenDimensions.MaxX - 100 && e.Position.X > 500 && e.BoundingBox.Min.Y < ScreenDimensions.MaxY - 20);
					if (target == null) { yield return 0; continue; }
					// Aims at a point 200 px left of the wall's centre and 10 px below its top.
					AimAt(pad, new Vector2(target.Position.X - 200, target.BoundingBox.Min.Y + 10));
					// 0.3 s for her rotation to follow the stick before the shot.
					yield return 0.3f;
					// The notes enabled before the shot, so the new one can be picked out
					// afterwards.
					List<AnimatedSprite> before = Bullets.FindAll(b => b.Enabled);
					foreach (var w in pad.Tap(Buttons.Y)) yield return w;
					note = Bullets.Find(b => b.Enabled && !before.Contains(b));
					// If no new note appeared, the loop fires again.
					if (note == null) continue;
				}
				// Position and alpha before the update, because a vanished note's last state
				// decides what happened to it.
				last = note.Position;
				lastAlpha = note.Alpha;
				yield return 0;
				// A note that vanished while fully opaque, above the bottom 10 px and left of the
				// right edge, counts as swallowed and ends the loop; otherwise it is dropped and
				// another is fired.
				if (!note.Enabled && !(lastAlpha == 1 && last.Y < ScreenDimensions.MaxY - 10 && last.X < ScreenDimensions.MaxX))
					note = null;
			}
			Check(true, "a wall swallows a wrong-coloured note");
			// notes fired upward push her down onto the floor; a death elsewhere is tried again
			late = Deadline(90);
			bool killedByWall = false;
			while (!killedByWall)
			{
				if (late())
					throw new Exception("the player never died on a wall");
				// -1.4 rad points nearly straight up.
				Aim(pad, -1.4);
				// Y toggles on every update, so each down is a fresh press.
				pad.Hold(Buttons.Y, !GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.Y));
				yield return 0;
				// A death counts only if a wall segment overlaps her at that moment; otherwise the
				// loop waits for her next life and tries again.
				if (Mode(Level) == "Died")
				{
					killedByWall = Enemies.Exists(e => e.Visible && e.FrameIndex == 3 && e.BoundingBox.Intersects(Player.BoundingBox));
					foreach (var w in Until(() => Mode(Level) == "Playing", 10, "her next life")) yield return w;
				}
			}
			Check(killedByWall, "touching a wall kills");
			Aim(pad, 0);
		}

		// =========================  jobs 11 and 12  ===========================//

		/// <summary>
		/// Plays the boss level from its start, firing at the T-rex once it has entered.
		/// </summary>
		static IEnumerable<float> KillTheBoss(bool checkBoss)
		{
			// Level 11 is the boss level. The boss gets strength 20 when its behaviour is checked
			// and 3 when only the ending matters.
			Set(typeof(GameLevelScreen), "CONFIG_START_LEVEL", 11);
			Set(typeof(GameLevelScreen), "NUM_INITIAL_LIVES", 15);
			Set(typeof(GameLevelScreen), "BOSS_MAX_STRENGTH", checkBoss ? 20f : 3f);
			foreach (var w in ToTitle()) yield return w;
			Pad pad = pads[0];
			foreach (var w in StartGame()) yield return w;
			TRexSprite trex = Get<TRexSprite>(Level, "trex");
			if (checkBoss)
			{
				// At the start the T-rex is already enabled but its strength bar is hidden.
				Check(trex.Enabled && !Get<Sprite>(Level, "bossStrengthBar").Visible, "the T-rex enters");
				Check(Shooters.Exists(s => s.Enabled && ((ShooterSprite)s).IsTrexShooter), "the T-rex carries a shooter");
				// trexDidAppear marks the end of its entrance, expected within 12 s.
				foreach (var w in Until(() => Get<bool>(Level, "trexDidAppear"), 12, "the T-rex to appear")) yield return w;
				Check(trex.FrameIndexVelocity > 0 && Get<Sprite>(Level, "bossStrengthBar").Visible && Get<Sprite>(Level, "bossIcon").Visible, "it roars and shows its health bar");
				// A non-note enemy within 30 px of a point 100 px below HeadPosition counts as
				// spawned from the head.
				foreach (var w in Until(() => Enemies.Exists(e => e.Visible && e.FrameIndex != 4 && (e.Position - trex.HeadPosition - new Vector2(0, 100)).Length() < 30), 60, "an enemy from its head")) yield return w;
				Check(true, "it spawns enemies from its head");
			}
			else
			{
				foreach (var w in Until(() => Get<bool>(Level, "trexDidAppear"), 12, "the T-rex to appear")) yield return w;
			}
			foreach (var w in FireAtTheBoss(pad)) yield return w;
		}

		static IEnumerable<float> FireAtTheBoss(Pad pad)
		{
			// Also used by SecondPlayer, with whichever pad is passed.
			TRexSprite trex = Get<TRexSprite>(Level, "trex");
			Func<bool> late = Deadline(120);
			while (!trex.IsDead)
			{
				if (late())
					throw new Exception("the T-rex was not killed (strength " + trex.Strength + ")");
				BoundingBox box = trex.BoundingBox;
				// Aims at the centre of its bounding box, worked out again for each shot.
				AimAt(pad, new Vector2((box.Min.X + box.Max.X) / 2, (box.Min.Y + box.Max.Y) / 2));
				foreach (var w in pad.Tap(Buttons.A)) yield return w;
			}
			Aim(pad, 0);
		}

		public static IEnumerable<float> Boss()
		{
			foreach (var w in KillTheBoss(true)) yield return w;
			// One update for its death to clear the screen.
			yield return 0;
			Check(!Enemies.Exists(e => e.Visible) && !Get<Sprite>(Level, "bossStrengthBar").Visible, "its death clears the screen");
			// Up to 60 s for the ending screen to open.
			foreach (var w in Until(() => Get<EndingScreen>(Game1, "endingScreen").Enabled, 60, "the ending")) yield return w;
			Check(Level.DidReachEnding && !Level.Enabled, "the game ends with the ending");
		}

		public static IEnumerable<float> Ending()
		{
			foreach (var w in KillTheBoss(false)) yield return w;
			EndingScreen ending = Get<EndingScreen>(Game1, "endingScreen");
			foreach (var w in Until(() => ending.Enabled, 60, "the ending")) yield return w;
			// After a second the credits' Y is taken, and a second later it must be smaller.
			yield return 1;
			TextHelper credits = Get<TextHelper>(ending, "creditsLabel"), shadow = Get<TextHelper>(ending, "creditsLabelShadow");
			float creditsY = credits.fontPosition.Y;
			yield return 1;
			Check(credits.Visible && credits.FontText.StartsWith("RIGHTEOUS AXE") && credits.fontPosition.Y < creditsY, "the credits roll up");
			// The shadow sits 2 px right of and below the credits.
			Check(shadow.Visible && shadow.fontPosition == credits.fontPosition + new Vector2(2, 2), "with a shadow");
			Check(Get<TextHelper>(ending, "scoreLabel").FontText == Level.Score.ToString() && Get<TextHelper>(ending, "highScoreLabel").FontText == "HI " + Level.HighScore, "the score and HI show");
			Check(Get<List<Sprite>>(ending, "stars").Exists(s => s.Visible), "stars fly out");
			Check(!Get<Sprite>(ending, "player2").Visible, "player two's picture is hidden in a one-player game");
			// A face button about 2 s into the ending is ignored.
			foreach (var w in pads[0].Tap(Buttons.A)) yield return w;
			Check(ending.Enabled, "a face button does nothing in the first 5 s");
			// 3 s more passes the 5 s mark, after which B returns to the title.
			yield return 3;
			foreach (var w in pads[0].Tap(Buttons.B)) yield return w;
			foreach (var w in Until(() => Title.Enabled, 2, "the title")) yield return w;
			Check(!ending.Enabled, "after 5 s a face button returns to the title");
		}

		// =========================  job 13  ===========================//

		public static IEnumerable<float> Pause()
		{
			foreach (var w in ToTitle()) yield return w;
			Pad pad = pads[0];
			foreach (var w in StartGame()) yield return w;
			// A hit first, so the quit at the end has a best score to store.
			foreach (var w in ScoreAHit(pad)) yield return w;
			PauseDialog dialog = Get<PauseDialog>(Level, "pauseDialog");
			foreach (var w in pad.Tap(Buttons.Start)) yield return w;
			Check(Get<bool>(Level, "isPaused") && dialog.Visible && Get<TextHelper>(dialog, "titleLabel").FontText == "PAUSED" && dialog.SelectedIndex == 0, "Start pauses on Resume");
			// Game time since the level started, which must not move while paused.
			float time = (float)Get<TimeSpan>(Level, "timeSinceLevelStart").TotalSeconds;
			foreach (var w in pad.Tap(Buttons.DPadDown)) yield return w;
			Check(dialog.SelectedIndex == 1, "Down selects Quit");
			foreach (var w in pad.Tap(Buttons.DPadDown)) yield return w;
			Check(dialog.SelectedIndex == 0, "Down from Quit wraps to Resume");
			foreach (var w in pad.Tap(Buttons.DPadUp)) yield return w;
			Check(dialog.SelectedIndex == 1, "Up from Resume wraps to Quit");
			Check((float)Get<TimeSpan>(Level, "timeSinceLevelStart").TotalSeconds == time, "the level stands still while paused");
			// Up from Quit goes back to Resume for the A that follows.
			foreach (var w in pad.Tap(Buttons.DPadUp)) yield return w;
			foreach (var w in pad.Tap(Buttons.A)) yield return w;
			Check(!Get<bool>(Level, "isPaused") && !dialog.Visible, "A on Resume resumes");
			// Start pauses again, and B then closes the dialog as Resume does.
			foreach (var w in pad.Tap(Buttons.Start)) yield return w;
			foreach (var w in pad.Tap(Buttons.B)) yield return w;
			Check(!Get<bool>(Level, "isPaused"), "B resumes");
			// Pushes the window's focus-lost event through SDL.
			Pad.LoseFocus(Game1);
			// 0.2 s for the event to be handled.
			yield return 0.2f;
			Check(Get<bool>(Level, "isPaused") && dialog.Visible, "losing focus pauses the game");
			// The score at quitting must become the stored best, since this job runs fresh.
			int score = Score;
			foreach (var w in pad.Tap(Buttons.DPadDown)) yield return w;
			foreach (var w in pad.Tap(Buttons.A)) yield return w;
			foreach (var w in Until(() => Title.Enabled, 2, "the title")) yield return w;
			Check(!Level.Enabled && HighScoreData.LoadHighScores().HighScoreForLevel[0] == score, "A on Quit returns to the title and stores the new best score");
		}

		// =========================  job 14  ===========================//

		public static IEnumerable<float> SecondPlayer()
		{
			// played on the boss level, so that the two players also reach the ending
			Set(typeof(GameLevelScreen), "CONFIG_START_LEVEL", 11);
			Set(typeof(GameLevelScreen), "BOSS_MAX_STRENGTH", 3f);
			Set(typeof(GameLevelScreen), "NUM_INITIAL_LIVES", 15);
			// Two pads; the second is PlayerIndex.Two.
			foreach (var w in ToTitle(2)) yield return w;
			Pad one = pads[0], two = pads[1];
			foreach (var w in StartGame()) yield return w;
			UpgradeDialog dialog = Get<UpgradeDialog>(Level, "upgradeDialog");
			// Three rounds of the upgrade dialog: No, then B, then Yes, which leaves the level.
			foreach (string answer in new[] { "No", "B", "Yes" })
			{
				// Start is held until the dialog shows and only then released, so the game reads a
				// single press.
				foreach (var w in two.Press(Buttons.Start)) yield return w;
				foreach (var w in Until(() => dialog.Visible, 2, "the upgrade dialog")) yield return w;
				foreach (var w in two.Release(Buttons.Start)) yield return w;
				Check(Get<TextHelper>(dialog, "titleLabel").FontText == "JOIN IN THE ACTION?" && dialog.SelectedIndex == 0 && LogicalGamer.NumPlayers == 1, "in trial Start on a second pad opens the upgrade dialog");
				if (answer == "No")
				{
					// Down moves to No at index 1, and A confirms it.
					foreach (var w in two.Tap(Buttons.DPadDown)) yield return w;
					foreach (var w in one.Tap(Buttons.A)) yield return w;
				}
				else
				{
					foreach (var w in one.Tap(answer == "B" ? Buttons.B : Buttons.A)) yield return w;
				}
				// One update for the answer to take effect.
				yield return 0;
				if (answer != "Yes")
					Check(Level.Enabled && !dialog.Visible && !Get<bool>(Level, "isShowingUpgradeDialog"), answer + " resumes the game");
			}
			foreach (var w in Until(() => Title.Enabled, 2, "the title")) yield return w;
			yield return 0.2f;
			// After Yes, the title has cleared its upgrade request and, with the marketplace
			// refused, is back to Normal.
			Check(!Level.Enabled && !Title.ShouldUpgrade && Mode(Title) == "Normal", "Yes leaves the level and the title opens the marketplace");

			// From here on the game is the full version.
			Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode = false;
			// One update for the title to hide the buy button.
			yield return 0;
			Check(!Get<Sprite>(Title, "buyButton").Visible, "the full version hides the buy button");
			foreach (var w in StartGame()) yield return w;
			Player2 player2 = Get<Player2>(Level, "player2");
			foreach (var w in Join(two, player2)) yield return w;
			Check(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two) == PlayerIndex.Two, "the second pad mounts as player two");
			// The notes enabled before the shot, so the new red one can be picked out.
			List<AnimatedSprite> before = Bullets.FindAll(b => b.Enabled);
			foreach (var w in two.Tap(Buttons.B)) yield return w;
			Check(Bullets.Exists(b => b.Enabled && !before.Contains(b) && b.Color == Color.Red), "player two fires her own notes");
			// Back on pad two dismounts her, with an animation.
			foreach (var w in two.Tap(Buttons.Back)) yield return w;
			Check(LogicalGamer.NumPlayers == 1 && player2.IsAnimating, "Back dismounts player two");
			foreach (var w in Until(() => !player2.Enabled, 5, "player two to leave")) yield return w;
			// She joins again so that player one's leaving can be shown.
			foreach (var w in Join(two, player2)) yield return w;
			foreach (var w in one.Tap(Buttons.Back)) yield return w;
			Check(LogicalGamer.NumPlayers == 1 && LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One) == PlayerIndex.Two, "when player one leaves, player two's pad becomes player one");
			foreach (var w in Until(() => !player2.Enabled, 5, "the second player to leave")) yield return w;
			// Pad one now joins as the second player.
			foreach (var w in Join(one, player2)) yield return w;
			// A death of either player is a death of both.
			foreach (var w in Until(() => Mode(Level) == "Died", 90, "an enemy to reach the players")) yield return w;
			Check(player2.IsDead, "both fall together");
			// Both must be back in play before the firing starts.
			foreach (var w in Until(() => Mode(Level) == "Playing" && !player2.IsAnimating, 10, "both to come back")) yield return w;
			// Pad two, now player one, shoots the boss, whose strength is 3.
			foreach (var w in FireAtTheBoss(two)) yield return w;
			EndingScreen ending = Get<EndingScreen>(Game1, "endingScreen");
			foreach (var w in Until(() => ending.Enabled, 60, "the ending")) yield return w;
			Check(LogicalGamer.NumPlayers == 2 && Get<Sprite>(ending, "player2").Visible, "player two's picture shows in the ending of a two-player game");
		}

		static IEnumerable<float> Join(Pad pad, Player2 player2)
		{
			// A join waits for player one in play, with her arm shown and no gesture running.
			foreach (var w in Until(() => Mode(Level) == "Playing" && Get<AnimatedSprite>(Level, "girl_arm").Visible && Get<AnimatedSprite>(Level, "girl").MinFrameIndex == int.MinValue, 60, "player one in play")) yield return w;
			// Start is held until player two has mounted and NumPlayers is 2, then released, and
			// the mount animation is waited out.
			foreach (var w in pad.Press(Buttons.Start)) yield return w;
			foreach (var w in Until(() => player2.Enabled && LogicalGamer.NumPlayers == 2, 2, "player two to mount")) yield return w;
			foreach (var w in pad.Release(Buttons.Start)) yield return w;
			foreach (var w in Until(() => !player2.IsAnimating, 5, "the mount")) yield return w;
		}

		// =========================  job 15  ===========================//

		public static IEnumerable<float> BestScore()
		{
			// Runs on the first update, before any yield; with the file deleted by "fresh", the
			// game must already have written a zero best.
			Check(HighScoreData.LoadHighScores().HighScoreForLevel[0] == 0, "the score file is created at the first start");
			foreach (var w in ToTitle()) yield return w;
			Pad pad = pads[0];
			foreach (var w in StartGame()) yield return w;
			Check(Get<TextHelper>(Level, "highScoreLabel").FontText == "HI 0", "the HI label starts at the stored 0");
			foreach (var w in ScoreAHit(pad)) yield return w;
			// Quitting through the pause dialog stores the beaten best.
			foreach (var w in Quit(pad)) yield return w;
			int best = Level.HighScore;
			Check(best > 0 && HighScoreData.LoadHighScores().HighScoreForLevel[0] == best, "a beaten best score is written");
			foreach (var w in StartGame()) yield return w;
			Check(Get<TextHelper>(Level, "highScoreLabel").FontText == "HI " + best, "the best score is read when a game starts");
			IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
			// The file's last write time, so the next quit can be shown not to write it.
			DateTimeOffset written = store.GetLastWriteTime(HighScoreData.FILENAME);
			foreach (var w in Quit(pad)) yield return w;
			// The second game scores nothing, so the stored best and its file must stay as they
			// were.
			Check(store.GetLastWriteTime(HighScoreData.FILENAME) == written && HighScoreData.LoadHighScores().HighScoreForLevel[0] == best, "a lower score is not written");
		}

		/// <summary>
		/// Pauses, moves Down to Quit, confirms with A, waits for the title and then half a second
		/// more.
		/// </summary>
		static IEnumerable<float> Quit(Pad pad)
		{
			foreach (var w in pad.Tap(Buttons.Start)) yield return w;
			foreach (var w in pad.Tap(Buttons.DPadDown)) yield return w;
			foreach (var w in pad.Tap(Buttons.A)) yield return w;
			foreach (var w in Until(() => Title.Enabled, 2, "the title")) yield return w;
			yield return 0.5f;
		}

		// =========================  the rules the jobs rest on  ===========================//

		public static IEnumerable<float> Rules()
		{
			foreach (var w in ToTitle()) yield return w;
			Pad pad = pads[0];

			// A real font from the content, so MeasureString gives real sizes.
			SpriteFont font = Game1.Content.Load<SpriteFont>("ScoreFont");
			foreach (TextAlignment alignment in Enum.GetValues<TextAlignment>())
			{
				// Built with one text and then given another, so the origin must come from the
				// FontText setter's recalculation.
				TextHelper label = new TextHelper(font, "Ag", new Vector2(100, 100), alignment, 1, Color.White);
				label.FontText = "a longer line\nand a second";
				Vector2 size = font.MeasureString(label.FontText);
				string name = alignment.ToString();
				// Column from the end of the name, row from its start: MiddleRight gives (size.X,
				// size.Y / 2).
				Vector2 expected = new Vector2(name.EndsWith("Left") ? 0 : name.EndsWith("Center") ? size.X / 2 : size.X,
					name.StartsWith("Top") ? 0 : name.StartsWith("Middle") ? size.Y / 2 : size.Y);
				Check(Get<Vector2>(label, "origin") == expected, "text placement " + name);
			}

			// The game's own manager, checked on the update where MonoGame first reports A down.
			InputManager input = Game1.InputManager;
			pad.Hold(Buttons.A, true);
			foreach (var w in Until(() => GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.A), 2, "A down")) yield return w;
			Check(input.DidPressButton(PlayerIndex.One, Buttons.A) && !input.DidReleaseButton(PlayerIndex.One, Buttons.A), "input: a press counts on the frame it goes down");
			// A newly made manager already reports the held A as a press after one Update.
			InputManager fresh = new InputManager(Game1);
			fresh.Update(new GameTime());
			Check(fresh.DidPressButton(PlayerIndex.One, Buttons.A), "input: a press counts after the first update");
			// One update later the same hold no longer counts as a press.
			yield return 0;
			Check(!input.DidPressButton(PlayerIndex.One, Buttons.A), "input: a held button is no new press");
			pad.Hold(Buttons.A, false);
			foreach (var w in Until(() => GamePad.GetState(PlayerIndex.One).IsButtonUp(Buttons.A), 2, "A up")) yield return w;
			Check(input.DidReleaseButton(PlayerIndex.One, Buttons.A) && !input.DidPressButton(PlayerIndex.One, Buttons.A), "input: a release counts on the frame it goes up");
			// On the raw axis, -32768 is full up and 32767 full down.
			foreach (var (value, up) in new[] { ((short)-32768, true), ((short)32767, false) })
			{
				pad.Axis(Pad.LeftY, value);
				// Waits for the stick to read past half way, where the manager reports a move.
				foreach (var w in Until(() => Math.Abs(GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.Y) > 0.5f, 2, "the stick")) yield return w;
				Check(up ? input.DidMoveUp(PlayerIndex.One) && !input.DidMoveDown(PlayerIndex.One) : input.DidMoveDown(PlayerIndex.One) && !input.DidMoveUp(PlayerIndex.One), "input: the stick crossing half way moves " + (up ? "up" : "down"));
				yield return 0;
				// On the next update, with the stick still held, no move is reported.
				Check(!input.DidMoveUp(PlayerIndex.One) && !input.DidMoveDown(PlayerIndex.One), "input: a held stick does not repeat");
				pad.Axis(Pad.LeftY, 0);
				// Centred again before the other direction is tried.
				foreach (var w in Until(() => GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.Y == 0, 2, "the stick back")) yield return w;
			}

			// the level's first 3 s, before anything spawns
			foreach (var w in pad.Tap(Buttons.Start)) yield return w;
			foreach (var w in Until(() => Level.Enabled, 5, "the level to start")) yield return w;
			AnimatedSprite guitar = Get<AnimatedSprite>(Level, "guitar");
			// In the same order as the columns of frames: wide, rainbow, thru.
			string[] counters = { "powerupShotsRemainingWide", "powerupShotsRemainingRainbow", "powerupShotsRemainingThru" };
			// frame -> which of wide, rainbow, thru it uses
			bool[][] frames = { new[] { false, false, false }, new[] { true, false, false }, new[] { false, true, false }, new[] { false, false, true },
				new[] { true, false, true }, new[] { true, true, false }, new[] { false, true, true }, new[] { true, true, true } };
			for (int frame = 0; frame < 8; frame++)
			{
				// Each counter in use gets its own value (11, 22 or 33) so the labels can be told
				// apart; frame 4 (wide and thru) sets 11, 0, 33.
				for (int i = 0; i < 3; i++)
					Set(Level, counters[i], frames[frame][i] ? 11 * (i + 1) : 0);
				// Works out the guitar frame and icons from the counters.
				Call(Level, "UpdateGuitarPowerups");
				List<string> labels = Get<List<TextHelper>>(Level, "powerupLabels").FindAll(l => l.Visible).ConvertAll(l => l.FontText);
				List<string> expected = new List<string>();
				// Icons list wide, then thru, then rainbow, so frame 4 expects "11,33" and frame 7
				// "11,33,22".
				foreach (int i in new[] { 0, 2, 1 })
					if (frames[frame][i])
						expected.Add((11 * (i + 1)).ToString());
				Check((int)guitar.FrameIndex == frame && string.Join(",", labels) == string.Join(",", expected), "power-ups: guitar frame " + frame + " and its icons");
				// The enabled notes before the shot, to count how many it adds.
				int bulletsBefore = Bullets.FindAll(b => b.Enabled).Count;
				foreach (var w in pad.Tap(Buttons.A)) yield return w;
				// A shot spends one from each counter in use: 11 becomes 10 and 33 becomes 32.
				for (int i = 0; i < 3; i++)
					Check(Get<int>(Level, counters[i]) == (frames[frame][i] ? 11 * (i + 1) - 1 : 0), "power-ups: a shot on frame " + frame + " spends " + counters[i]);
				// Frame 0 (none) and frame 3 (thru only) fire one note; every other frame fires
				// two.
				Check(Bullets.FindAll(b => b.Enabled).Count - bulletsBefore == (frame == 0 || frame == 3 ? 1 : 2), "power-ups: notes fired on frame " + frame);
			}
			// Counters cleared so the later shots are plain.
			for (int i = 0; i < 3; i++)
				Set(Level, counters[i], 0);

			// a note meets an enemy: (enemy colour, scale, frame, note frame) -> what follows
			foreach (var (colour, scale, frame, noteFrame, y) in new[] { (Color.Lime, 0.5f, 0, 0, 100f), (Color.Lime, 0.2f, 0, 0, 250f), (Color.Red, 0.5f, 0, 0, 400f), (Color.White, 1f, 3, 0, 550f), (Color.Lime, 0.5f, 0, 1, 650f) })
			{
				AnimatedSprite enemy = (AnimatedSprite)Call(Level, "nextAnimatedSpriteFromArray", Enemies);
				enemy.Color = colour;
				enemy.FrameIndex = frame;
				// Each case has its own row y, so pieces from earlier cases stay apart from this
				// note.
				enemy.Position = new Vector2(1000, y);
				enemy.Scale = scale;
				// Pieces are found below by a ScaleMin of 0.75 × scale, so ScaleMin has to match
				// the scale here.
				enemy.ScaleMin = scale;
				// The wall case takes the shape the Tunnel job's wall test looks for: frame 3, 64
				// wide.
				if (frame == 3)
				{
					enemy.ScaleX = 64;
					enemy.ScaleY = 360;
				}
				AnimatedSprite note = (AnimatedSprite)Call(Level, "nextAnimatedSpriteFromArray", Bullets);
				note.Color = Color.Lime;
				note.FrameIndex = noteFrame;
				// The note starts on the enemy and moves right at 500.
				note.Position = enemy.Position;
				note.Velocity = new Vector2(500, 0);
				int score = Score;
				// Two updates for the hit to resolve.
				yield return 0;
				yield return 0;
				// Pieces are other enabled enemies with three quarters of the scale, within 50 px
				// of the hit.
				List<AnimatedSprite> halves = Enemies.FindAll(e => e.Enabled && e != enemy && e.ScaleMin == scale * 0.75f && (e.Position - new Vector2(1000, y)).Length() < 50);
				// Green on a green enemy larger than 0.25 splits it. Green on a 0.2 one fades it
				// for 5000, a wall swallows the note, and a red enemy sends it back.
				if (colour == Color.Lime && scale > 0.25f)
				{
					// A scale of 0.5 scores 10 × (500 - 200) = 3000.
					Check(!enemy.Enabled && halves.Count == 2 && Score == score + 10 * (500 - (int)(scale * 400)), "a matching note splits a large enemy and scores by its scale");
					// A thru note (frame 1) stays alive and is listed in each piece's
					// AssociatedSprites, which is how it hits each piece only once.
					Check(noteFrame == 1 ? note.Enabled && halves.TrueForAll(h => h.AssociatedSprites.Contains(note)) : !note.Enabled, noteFrame == 1 ? "a thru note passes through and hits each piece once" : "a matching note is spent");
				}
				else if (colour == Color.Lime)
					Check(enemy.Alpha < 1 && halves.Count == 0 && Score == score + 5000 && !note.Enabled, "a matching note destroys a small enemy for 5000");
				else if (frame == 3)
					Check(!note.Enabled && enemy.Enabled && Score == score, "a wall swallows a wrong-coloured note");
				else
					Check(note.Enabled && note.Velocity.X < 0 && note.Alpha < 1 && enemy.Enabled && enemy.Alpha == 1 && Score == score, "a wrong-coloured note bounces off");
				// Hidden so that one case cannot meet the next.
				enemy.Enabled = enemy.Visible = false;
				foreach (AnimatedSprite half in halves)
					half.Enabled = half.Visible = false;
			}

			// each level's settings
			TRexSprite trex = Get<TRexSprite>(Level, "trex");
			for (int level = 1; level <= 11; level++)
			{
				// Sets the level number directly and starts that level.
				Set(Level, "level", level);
				Call(Level, "startLevel");
				foreach (var w in LevelLoaded(level)) yield return w;
				// Shooters on level 3 and on levels 6 to 10.
				Check((Get<int>(Level, "difficulty_shooters_max") > 0) == (level >= 3 && level <= 10 && level != 4 && level != 5), "level " + level + ": shooters");
				// Walls on levels 4, 7 and 10, with the visualization switched on exactly then.
				Check(Get<Sprite>(Level, "wallProxyBottom").Enabled == (level == 4 || level == 7 || level == 10) && MediaPlayer.IsVisualizationEnabled == Get<Sprite>(Level, "wallProxyBottom").Enabled, "level " + level + ": tunnel walls");
				// Extra lives on levels 5, 6 and 9.
				Check((Get<int>(Level, "extraLifeCountForLevel") > 0) == (level == 5 || level == 6 || level == 9), "level " + level + ": extra lives");
				Check(trex.Enabled == (level == 11), "level " + level + ": the boss");
				yield return 0;
				if (level == 3)
				{
					// a shooter that fires on every frame: the first rider one note, the second a fan of five
					foreach (var w in Until(() => Mode(Level) == "Playing", 10, "the player in play")) yield return w;
					Set(Level, "difficulty_shooters_shot_frequency", 1);
					ShooterSprite shooter = (ShooterSprite)Call(Level, "nextAnimatedSpriteFromArray", Shooters);
					// The shooter gets a sprite from the level's enemyProxies pool, placed at its
					// own position.
					shooter.ProxySprite = (Sprite)Call(Level, "nextSpriteFromArray", Get<List<Sprite>>(Level, "enemyProxies"));
					shooter.Position = shooter.ProxySprite.Position = new Vector2(1000, 300);
					shooter.ShotColor = Color.Red;
					shooter.Strength = 20;
					foreach (int girl in new[] { 1, 2 })
					{
						shooter.GirlIndex = girl;
						// The notes start at the shooter's position; one update later, the red
						// ones within 20 px are counted.
						Vector2 from = shooter.Position;
						yield return 0;
						int notes = Enemies.FindAll(e => e.Enabled && e.FrameIndex == 4 && e.Color == Color.Red && (e.Position - from).Length() < 20).Count;
						Check(notes == (girl == 1 ? 1 : 5), "shooter " + girl + " fires " + notes + " notes at once");
						// Notes are cleared before the next rider's turn.
						foreach (AnimatedSprite e in Enemies)
							if (e.FrameIndex == 4)
								e.Enabled = e.Visible = false;
					}
					// Hidden so that the later levels start without it.
					shooter.Enabled = shooter.Visible = false;
				}
			}
		}
	}
}
