/*
 * Runs one play session of a side-scrolling shooter as a drawable game component. The constructor
 * builds every sprite once into fixed pools (bullets, enemies, proxies, shrapnel, stars, powerups,
 * shooters) and registers them all in one components list, which Initialize, Update and Draw walk
 * in list order. Activate resets the pools and counters, then calls startLife and startLevel;
 * startLevel loads the per-level difficulty fields and background. Update runs a state machine
 * over GameModeType: a pooled sprite is taken by finding the first disabled one and returned by
 * clearing Enabled and Visible, and hidden proxy sprites act as moving targets that circles,
 * shooters and the boss are steered toward. Deactivate saves the high score and leaves
 * DidReachEnding or ShouldUpgrade set for whoever owns the screen.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;

namespace RighteousAxe
{
	public class GameLevelScreen : DrawableGameComponent
	{
		/// <summary>
		/// Enemy frame indices as the code uses them: SQUARE enemies home on the player under
		/// gravity, CIRCLE enemies chase a hidden proxy sprite, ARROW frames are tunnel wall
		/// segments that absorb wrong-colour bullets, QUARTERNOTE frames are shots fired by
		/// shooters, and TRIANGLE is used for level 2 and for every gray enemy.
		/// </summary>
		private const int ENEMY_FRAME_INDEX_SQUARE = 0;
		private const int ENEMY_FRAME_INDEX_TRIANGLE = 1;
		private const int ENEMY_FRAME_INDEX_CIRCLE = 2;
		private const int ENEMY_FRAME_INDEX_ARROW = 3;
		private const int ENEMY_FRAME_INDEX_QUARTERNOTE = 4;
		
		/// <summary>
		/// These tuning values are static but not readonly. Activate starts at CONFIG_START_LEVEL,
		/// and startLevel starts the background song only when the level equals it, so changing it
		/// also changes where the music begins.
		/// </summary>
		private static int CONFIG_START_LEVEL = 1;
		/// <summary>
		/// Lives count spare guitars. Activate sets 5 and startLife decrements before the first
		/// life, leaving 4. Deaths then take it to 3, 2, 1 and 0, and the next decrement to -1
		/// calls GameOver, so the player gets five lives. NUM_MAXIMUM_LIVES sizes the icon row and
		/// caps ExtraLife.
		/// </summary>
		private static int NUM_INITIAL_LIVES = 5;
		private static int NUM_MAXIMUM_LIVES = 15;
		
		/// <summary>
		/// The boss starts with this strength and loses one per bullet hit. At 200 and 100
		/// remaining, and again at 20, the enemy spawn frequency is lowered, which spawns enemies
		/// more often. The bar's ScaleX is 100 * Strength / 400, so 100 remaining gives 25.
		/// </summary>
		private static float BOSS_MAX_STRENGTH = 400;
		/// <summary>
		/// Level 11 is the boss level. Finishing it raises level to 12, which calls GameOverEnd
		/// instead of startLevel. The boss sprite's deferred initialization is queued under level
		/// 10, so it loads while level 10 is being played.
		/// </summary>
		private static int BOSS_LEVEL = 11;
		
		/// <summary>
		/// Layer depths handed to sprites and labels. Only their order relative to each other
		/// matters here; for example the player-one arm (0.097) and guitar (0.098) sit just apart
		/// from the body at 0.1 so the three parts always stack the same way.
		/// </summary>
		private static float DEPTH_PAUSE_DIALOG = 0.04f;
		private static float DEPTH_PAUSE_LABEL = 0.05f;
		private static float DEPTH_PLAYER = 0.1f;
		private static float DEPTH_PLAYER1_GUITAR = 0.098f;
		private static float DEPTH_PLAYER1_ARM = 0.097f;
		public static float DEPTH_PLAYER2_LEFTSIDE = 0.101f;
		public static float DEPTH_PLAYER2_RIGHTSIDE = 0.099f;
		public static float DEPTH_PLAYER2_GUITAR = 0.096f;
		public static float DEPTH_PLAYER2_ARM = 0.095f;
		private static float DEPTH_BULLETS = 0.2f;
		private static float DEPTH_INTROFADER = 0.201f;
		private static float DEPTH_TREX = 0.209f;
		public static float DEPTH_ENEMIES = 0.3f;
		private static float DEPTH_SHRAPNEL = 0.4f;
		public static float DEPTH_LABELS = 0.05f;
		private static float DEPTH_POWERUPLABELS = 0.06f;
		private static float DEPTH_STARS = 0.9f;
		private static float DEPTH_BACKGROUND = 0.95f;
		
		/// <summary>
		/// Layout of the girl's frame list, built in the constructor. Frames 0-29 are leaning,
		/// 30-74 dying, 75-104 and 105-134 the blowing lean forward and back, and each gesture
		/// takes 60 frames from 135 on. For example, gesture 6 starts at 135 + 5 * 60 = 435.
		/// </summary>
		public static int GIRL_NUM_GESTURES = 9;
		private static int GIRL_FRAMES_BLOWING_START = 75;
		private static int GIRL_FRAMES_DIED_START = 30;
		private static int GIRL_FRAMES_DIED_END = 74;
		private static int GIRL_FRAMES_GESTURES_START = 135;
		
		/// <summary>
		/// The x that the player body is pulled back to every frame by the spring in Update, and
		/// the guitar's starting x.
		/// </summary>
		private static float GUITAR_POSITION_X = ScreenDimensions.MinX + 250;
		
		/// <summary>
		/// Pool sizes. Pools never grow: when every entry is in use, nextSpriteFromArray and
		/// nextAnimatedSpriteFromArray return null and the spawn that asked is skipped or undone.
		/// </summary>
		private static int NUM_BULLETS = 50;
		private static int NUM_ENEMIES = 200;
		private static int NUM_POWERUPS = 3;
		private static int NUM_SHOOTERS = 5;
		private static int NUM_SHRAPNELS = 1000;
		private static int NUM_STARS = 200;
		
		/// <summary>
		/// Player bullets. Frame 0 is a normal shot that is used up on a same-colour hit. Frame 1
		/// is a thru shot that passes through targets and is remembered in each target's
		/// AssociatedSprites so that it hits each target only once.
		/// </summary>
		private readonly List<AnimatedSprite> bullets = new List<AnimatedSprite>(NUM_BULLETS);
		private Dictionary<Sprite, AnimatedSprite> bulletsHitSprite = new Dictionary<Sprite, AnimatedSprite>();
		private Sprite background;
		private Song backgroundMusic;
		private Sprite board;
		private Song bossMusic;
		private Sprite bossStrengthBar;
		private Sprite bossStrengthBarBackground;
		private Sprite bossIcon;
		/// <summary>
		/// Edge-detection latches for the face buttons: a shot or a menu action fires only on the
		/// frame a button goes from released to pressed. The same latches are shared by the Playing
		/// and GameOver modes, so a button still held when the game ends does not count as a new
		/// press.
		/// </summary>
		private bool buttonAPressed;
		private bool buttonBPressed;
		private bool buttonXPressed;
		private bool buttonYPressed;
		/// <summary>
		/// Every sprite this screen owns. Insertion order is the order of Initialize, Update and
		/// Draw. The level background is appended by LoadBackground and removed again by
		/// startLevel.
		/// </summary>
		private List<Sprite> components = new List<Sprite>();
		/// <summary>
		/// Maps a level number to sprites whose Initialize is deferred. Shooters are queued under 2
		/// and the boss under 10. startLevel starts the current level's list on a worker thread and
		/// runs the lists of any earlier levels on the spot.
		/// </summary>
		private Dictionary<int, List<AnimatedSprite>> componentsToBackgroundInitialize = new Dictionary<int, List<AnimatedSprite>>();
		/// <summary>
		/// 1.0 with one player and 1.5 with two. Spawn and fire odds are divided by it, so a
		/// frequency of 200 becomes a 1-in-133 chance per frame with two players.
		/// </summary>
		private float difficultyMultiplier;
		/// <summary>
		/// Per-level tuning set in startLevel's switch. Only shooters_max, spawn_enemies and
		/// tunnel_speed are reset before the switch, so other fields keep the previous level's
		/// values when a case leaves them out. For example, shooters_frequency is set only on
		/// levels 3 and 11, so levels 6 to 10 use 300 from level 3.
		/// </summary>
		private int difficulty_num_colors;
		private int difficulty_enemy_frequency;
		private float difficulty_enemy_gravity;
		private float difficulty_enemy_maxspeed;
		private int difficulty_shooters_frequency;
		private int difficulty_shooters_max;
		private int difficulty_shooters_shot_frequency;
		private float difficulty_shooters_shot_speed;
		private bool difficulty_spawn_enemies;
		private float difficulty_stars_minspeed;
		private float difficulty_stars_maxspeed;
		private float difficulty_tunnel_speed;
		private float difficulty_tunnel_minheight;
		private readonly List<AnimatedSprite> enemies = new List<AnimatedSprite>(NUM_ENEMIES);
		private readonly List<Sprite> enemyProxies = new List<Sprite>(NUM_ENEMIES);
		private Sprite extraLife;
		private int extraLifeCountForLevel;
		private readonly List<Sprite> girl_arm_frames = new List<Sprite>(30);
		private readonly List<Sprite> girl_frames = new List<Sprite>();
		private GameModeType gameMode;
		/// <summary>
		/// The visible body. MinFrameIndex == int.MinValue marks normal play. The end-of-level
		/// gesture sets it to the gesture's first frame, and firing and the lean-to-aim mapping are
		/// skipped until it is set back.
		/// </summary>
		private AnimatedSprite girl;
		private AnimatedSprite girl_arm;
		/// <summary>
		/// Counts frames while the player aims level, stepping through the 60 blowing frames; it is
		/// reset whenever the aim changes.
		/// </summary>
		private int girlSkirtFrameCounter;
		/// <summary>
		/// First frame of the gesture now playing. Update's end-of-level script tests frame offsets
		/// from it.
		/// </summary>
		private int girl_gesture_frame_start;
		private AnimatedSprite guitar;
		private readonly List<Sprite> guitarIcons = new List<Sprite>();
		private int guitarFrameIndexPrevious;
		private int highScore;
		private int highScore_previous;
		private TextHelper highScoreLabel;
		private InputManager inputManager;
		private ScreenFader introFader;
		private bool isPaused;
		private bool isShowingUpgradeDialog;
		/// <summary>
		/// The last gesture chosen, so that a random gesture on later levels never repeats the
		/// previous one.
		/// </summary>
		private int lastGestureIndexUsed;
		private int level;
		/// <summary>
		/// A separate ContentManager for level backgrounds, so that startLevel's Unload releases
		/// only the previous background and not the sounds and fonts held by Game.Content.
		/// </summary>
		private ContentManager levelContentManager;
		private TextHelper levelLabel;
		private TextHelper levelLabel2;
		private string levelName;
		/// <summary>
		/// Invisible sprites whose motion carries the two level captions across the screen. Update
		/// copies their positions into the labels' fontPosition each frame.
		/// </summary>
		private Sprite levelTextProxySprite;
		private Sprite levelText2ProxySprite;
		private int lives;
		private PauseDialog pauseDialog;
		private TextHelper pauseLabel;
		private Sprite player;
		private Player2 player2;
		private readonly List<AnimatedSprite> powerups = new List<AnimatedSprite>(NUM_POWERUPS);
		private List<AnimatedSprite> powerupIcons = new List<AnimatedSprite>(3);
		/// <summary>
		/// The HUD slot (0 to 2) given to each powerup on the last UpdateGuitarPowerups call: entry
		/// 0 is wide, 1 is rainbow and 2 is thru.
		/// </summary>
		private int[] powerupIndices = new int[3];
		private List<TextHelper> powerupLabels = new List<TextHelper>(3);
		/// <summary>
		/// Shots left for each powerup. A pickup adds 100, each powered shot takes one, and
		/// startLife clears all three. UpdateGuitarPowerups turns the counters that are above zero
		/// into the guitar frame and the HUD.
		/// </summary>
		private int powerupShotsRemainingWide = 0;
		private int powerupShotsRemainingRainbow = 0;
		private int powerupShotsRemainingThru = 0;
		private readonly List<AnimatedSprite> shooters = new List<AnimatedSprite>(NUM_SHOOTERS);
		private readonly List<Sprite> shrapnels = new List<Sprite>(NUM_SHRAPNELS);
		/// <summary>
		/// The *_previous fields start at Int32.MinValue in Activate, so the first Update always
		/// writes the score and high-score labels.
		/// </summary>
		private int score;
		private int score_previous;
		private TextHelper scoreLabel;
		private ScreenFader screenFader;
		private SoundEffect soundEffectExplode;
		private SoundEffect soundEffectGirlDied;
		private SoundEffect soundEffectLaser;
		private SoundEffect soundEffectPause;
		private SoundEffect soundEffectPowerup;
		private SoundEffect soundEffectShot;
		private SoundEffect soundEffectTrex;
		private readonly List<Sprite> stars = new List<Sprite>(NUM_STARS);
		private bool strumPressed;
		/// <summary>
		/// Counts gameplay frames and advances only while not paused. Tunnel segments, enemy trails
		/// and wall-segment visualization indices are timed by its modulo.
		/// </summary>
		private long tickCounter = 0;
		private TimeSpan timeSinceLevelStart;
		/// <summary>
		/// The countdown to the end of the level. GameOver and GameOverEnd reuse it as a 3-second
		/// delay before input is accepted or the screen exits, and the boss level sets it to
		/// MaxValue until the boss dies.
		/// </summary>
		private TimeSpan timeUntilNextLevel;
		private TRexSprite trex;
		/// <summary>
		/// Becomes true once the boss has finished entering, roared and shown its strength bar; the
		/// boss is steered toward its proxy only after that.
		/// </summary>
		private bool trexDidAppear = false;
		/// <summary>
		/// The hidden point the boss is pulled toward on level 11.
		/// </summary>
		private Sprite trexProxySprite;
		/// <summary>
		/// Frames between tunnel wall segments, set in startLevel as (int)(70 / (tunnel_speed /
		/// 60)). At -400 that is 70 / -6.67 = -10.5, giving -10, so a segment appears every 10
		/// frames. The % test works with the negative value because C#'s remainder takes the
		/// dividend's sign, and spawned segments end up about 70 units apart. Only used while a
		/// wall is enabled, and only the levels with a nonzero tunnel speed enable one.
		/// </summary>
		private int tunnelFramesPerSegment;
		private UpgradeDialog upgradeDialog;
		/// <summary>
		/// Invisible wall lines whose Y marks the tunnel edges. Their Enabled flags are also the
		/// per-level switches that turn the tunnel on.
		/// </summary>
		private Sprite wallProxyTop;
		private Sprite wallProxyBottom;
		
		/// <summary>
		/// Results read after the screen deactivates itself: DidReachEnding is set when the final
		/// level's end timer runs out, and ShouldUpgrade when the trial upgrade dialog is accepted.
		/// </summary>
		public bool DidReachEnding = false;
		public bool ShouldUpgrade = false;
		
		public int HighScore
		{
			get { return highScore; }
		}
		
		/// <summary>
		/// True only while no gesture is playing and the arm is shown, which excludes dying and
		/// level transitions. Drop-in, drop-out and player two's lean offset wait for it.
		/// </summary>
		private bool Player1InNormalMode
		{
			get { return girl.MinFrameIndex == int.MinValue && girl_arm.Visible; }
		}
		
		public int Score
		{
			get { return score; }
		}
		
		//
		// Lifecycle
		//
		public GameLevelScreen(MyGame game) : base(game)
		{
			// The constructor creates every sprite once. Pool members start disabled and
			// invisible; they are later taken from a pool by enabling them and released by
			// disabling them, and nothing is ever added to the pools.
			inputManager = game.InputManager;

			// Invisible physics body for player one. The girl, arm, guitar and board copy its
			// position every frame, and enemy contact and pickups are tested against its bounding
			// box.
			player = new Sprite(Game, "alt_girl_0015");
			player.Depth = DEPTH_PLAYER;
			player.Position = new Vector2(0, ScreenDimensions.MidY);
			player.Scale = 0.25f;
			player.Visible = false;
			components.Add(player);

			// Eight guitar frames, one per powerup combination chosen by UpdateGuitarPowerups: 0
			// none, 1 wide, 2 rainbow, 3 thru, 4 wide+thru, 5 wide+rainbow, 6 rainbow+thru, 7 all
			// three. Firing switches on this frame index.
			guitar = new AnimatedSprite(Game);
			guitar.Depth = DEPTH_PLAYER1_GUITAR;
			guitar.Position = new Vector2(GUITAR_POSITION_X, ScreenDimensions.MidY);
			
			
			guitar.Scale = 0.25f;
			guitar.AddFrame("guitar");
			guitar.AddFrame("guitar1");
			guitar.AddFrame("guitar2");
			guitar.AddFrame("guitar3");
			guitar.AddFrame("guitar4");
			guitar.AddFrame("guitar5");
			guitar.AddFrame("guitar6");
			guitar.AddFrame("guitar7");
			components.Add(guitar);

			board = new Sprite(Game, "board");
			board.Depth = DEPTH_PLAYER + 0.02f;
			board.Scale = 0.25f;
			components.Add(board);

			// The frames are appended in the order set out by the GIRL_ constants, 30 + 45 + 30 +
			// 30 + 9 * 60 = 675 in all, so reordering these loops moves every index the code
			// depends on.
			girl = new AnimatedSprite(Game);
			girl.Depth = DEPTH_PLAYER;

			// 30 frames for leaning back to front
			for (int i = 30; i >= 1; i--)
			{
				girl.AddFrame("alt_girl_" + i.ToString("D4"));
			}
			// 45 frames for dying 
			for (int i = 1; i <= 45; i++)
			{
				girl.AddFrame("alt_girl_died_" + i.ToString("D4"));
			}
			// 30 frames for leaning front to back with gun barrel
			for (int i = 1; i <= 30; i++)
			{
				girl.AddFrame("alt_girl_blow_" + i.ToString("D4"));
			}
			// 30 frames for leaning back to front with gun barrel
			for (int i = 30; i >= 1; i--)
			{
				girl.AddFrame("alt_girl_blow_" + i.ToString("D4"));
			}
			// 60 frames for each gesture, there and back
			for (int i = 1; i <= GIRL_NUM_GESTURES; i++)
			{
				// Each gesture is appended forward and then reversed, so playing its 60 frames
				// moves out and back to the pose it started from.
				for (int j = 1; j <= 30; j++)
				{
					girl.AddFrame("alt_girl_gesture" + i + "_" + j.ToString("D4"));
				}
				for (int j = 30; j >= 1; j--)
				{
					girl.AddFrame("alt_girl_gesture" + i + "_" + j.ToString("D4"));
				}
			}

			components.Add(girl);

			girl_arm = new AnimatedSprite(Game);
			girl_arm.Depth = DEPTH_PLAYER1_ARM;
			// 30 frames for leaning back to front
			for (int i = 30; i >= 1; i--)
			{
				girl_arm.AddFrame("girl_arm_" + i.ToString("D4"));
			}
			components.Add(girl_arm);

			// storage for BULLETS
			for (int b = 0; b < NUM_BULLETS; b++)
			{
				AnimatedSprite bullet = new AnimatedSprite(Game);
				bullet.Depth = DEPTH_BULLETS;
				bullet.Enabled = false;
				bullet.Scale = 1f;
				bullet.Visible = false;
				bullet.AddFrame("quarternote");
				bullet.AddFrame("halfnote");
				components.Add(bullet);
				bullets.Add(bullet);
			}

			// storage for ENEMIES
			for (int e = 0; e < NUM_ENEMIES; e++)
			{
				EnemySprite enemy = new EnemySprite(Game);
				enemy.Enabled = false;
				enemy.Visible = false;
				components.Add(enemy);
				enemies.Add(enemy);
			}

			// storage for ENEMY PROXIES
			for (int p = 0; p < NUM_ENEMIES; p++)
			{
				// Proxies have no texture and are never shown. Each is a moving target: circle
				// enemies and shooters are pulled toward theirs every frame.
				Sprite proxy = new Sprite(Game, null);
				proxy.Depth = DEPTH_ENEMIES;
				proxy.Enabled = false;
				proxy.Visible = false;
				components.Add(proxy);
				enemyProxies.Add(proxy);
			}

			// storage for POWERUPS
			for (int p = 0; p < NUM_POWERUPS; p++)
			{
				// Powerup frames 1 to 3 match the wide, rainbow and thru counters credited on
				// pickup.
				AnimatedSprite powerup = new AnimatedSprite(Game);
				powerup.Depth = DEPTH_PLAYER;
				powerup.Enabled = false;
				powerup.Scale = 0.25f;
				powerup.Visible = false;
				powerup.AddFrame("guitar");
				powerup.AddFrame("guitar1_highlight");
				powerup.AddFrame("guitar2_highlight");
				powerup.AddFrame("guitar3_highlight");
				powerups.Add(powerup);
				components.Add(powerup);
			}

			// storage for SHRAPNELS
			for (int s = 0; s < NUM_SHRAPNELS; s++)
			{
				Sprite shrapnel = new Sprite(Game, "pixel_white");
				// A tiny random depth offset gives each of the thousand particles its own layer
				// instead of all sharing one value.
				shrapnel.Depth = DEPTH_SHRAPNEL + (((float)Randomizer.Instance.NextDouble()) * 0.001f);
				shrapnel.Enabled = false;
				shrapnel.Visible = false;
				shrapnels.Add(shrapnel);
				components.Add(shrapnel);
			}

			// storage for STARS
			for (int s = 0; s < NUM_STARS; s++)
			{
				Sprite star = new Sprite(Game, "star");
				star.Depth = DEPTH_STARS;
				star.Enabled = false;
				star.Visible = false;
				components.Add(star);
				stars.Add(star);
			}

			// Given a texture only so the sprite has a size; it stays invisible and serves only as
			// the moving anchor for a level caption.
			levelTextProxySprite = new Sprite(Game, "guitar");
			levelTextProxySprite.Enabled = false;
			levelTextProxySprite.Visible = false;
			components.Add(levelTextProxySprite);
			
			levelText2ProxySprite = new Sprite(Game, "guitar");
			levelText2ProxySprite.Enabled = false;
			levelText2ProxySprite.Visible = false;
			components.Add(levelText2ProxySprite);
			
			levelContentManager = new ContentManager(Game.Services);
			levelContentManager.RootDirectory = "Content";

			// One icon per possible life, laid out 20 apart by Activate and ExtraLife. startLife
			// flies the icon at index lives off to the right and fades it.
			for (int i = 0; i < NUM_MAXIMUM_LIVES; i++)
			{
				Sprite icon = new Sprite(Game, "guitar_icon");
				icon.Depth = DEPTH_LABELS;
				guitarIcons.Add(icon);
				components.Add(icon);
			}

			// HUD icons for active powerups, 100 apart along the bottom and rotated -0.785398 rad
			// (-45°). The matching labels in LoadContent sit 19 to the right of each icon.
			for (int i = 0; i < 3; i++)
			{
				AnimatedSprite icon = new AnimatedSprite(Game);
				icon.AddFrame("guitar");
				icon.AddFrame("guitar1_highlight");
				icon.AddFrame("guitar2_highlight");
				icon.AddFrame("guitar3_highlight");
				
				icon.Depth = DEPTH_POWERUPLABELS;
				icon.Position = new Vector2(ScreenDimensions.MinX + (ScreenDimensions.Width * 0.1f) + 11 + (i * 100), ScreenDimensions.MaxY - (ScreenDimensions.Height * 0.1f));
				icon.Rotation = -0.785398f;
				icon.Scale = 0.0625f;
				icon.Visible = false;
				components.Add(icon);
				powerupIcons.Add(icon);
			}

			wallProxyTop = new Sprite(Game, null);
			wallProxyTop.Enabled = false;
			wallProxyTop.Visible = false;
			components.Add(wallProxyTop);

			wallProxyBottom = new Sprite(Game, null);
			wallProxyBottom.Enabled = false;
			wallProxyBottom.Visible = false;
			components.Add(wallProxyBottom);

			// Shooters first appear on level 3, so their initialization is queued under level 2
			// and runs on a worker thread while level 2 plays.
			for (int i = 0; i < NUM_SHOOTERS; i++)
			{
				ShooterSprite shooter = new ShooterSprite(Game);
				shooter.Depth = DEPTH_ENEMIES;
				shooter.Enabled = false;
				shooter.Visible = false;
				shooters.Add(shooter);
				components.Add(shooter);
				// InitializeInBackground clears ShouldInitialize here, and
				// StartLevelBackgroundTask sets it back to true just before it calls Initialize.
				InitializeInBackground(shooter, 2);
			}

			trex = new TRexSprite(Game);
			trex.Depth = DEPTH_TREX;
			trex.Enabled = false;
			trex.Visible = false;
			components.Add(trex);
			// Queued under level 10 so the boss is loaded one level before it is needed.
			InitializeInBackground(trex, BOSS_LEVEL - 1);

			trexProxySprite = new Sprite(Game, null);
			trexProxySprite.Enabled = false;
			trexProxySprite.Visible = false;
			components.Add(trexProxySprite);

			screenFader = new ScreenFader(Game);
			components.Add(screenFader);

			bossStrengthBar = new Sprite(Game, "pixel_white");
			bossStrengthBar.Color = Color.Red;
			bossStrengthBar.Depth = DEPTH_LABELS;
			bossStrengthBar.Enabled = false;
			bossStrengthBar.ScaleX = 100;
			bossStrengthBar.ScaleY = 10;
			// The bar's left edge is anchored at MinX + 0.9 * Width - 100 and its position is
			// offset by ScaleX / 2. When the boss is hit, Update recomputes the same formula with
			// a smaller ScaleX, so the bar shrinks toward that fixed left edge.
			bossStrengthBar.Position = new Vector2(ScreenDimensions.MinX + (ScreenDimensions.Width * 0.9f) - 100 + (bossStrengthBar.ScaleX / 2), ScreenDimensions.MinY + (ScreenDimensions.Height * 0.1f) + (bossStrengthBar.ScaleY / 2));
			bossStrengthBar.Visible = false;
			components.Add(bossStrengthBar);

			bossStrengthBarBackground = new Sprite(Game, "pixel_white");
			bossStrengthBarBackground.Color = Color.Gray;
			bossStrengthBarBackground.Depth = bossStrengthBar.Depth + 0.001f;
			bossStrengthBarBackground.Enabled = false;
			bossStrengthBarBackground.ScaleX = 100;
			bossStrengthBarBackground.ScaleY = 10;
			bossStrengthBarBackground.Position = bossStrengthBar.Position;
			bossStrengthBarBackground.Visible = false;
			components.Add(bossStrengthBarBackground);
			
			bossIcon = new Sprite(Game, "trex_icon");
			bossIcon.Depth = DEPTH_LABELS;
			bossIcon.Enabled = false;
			// The icon sits 80 left of the bar's centre, which is 30 left of the bar's left edge
			// while the bar is full.
			bossIcon.Position = new Vector2(bossStrengthBar.Position.X - 50 - 30, bossStrengthBar.Position.Y);
			bossIcon.Visible = false;
			components.Add(bossIcon);

			player2 = new Player2(Game);
			player2.Depth = DEPTH_PLAYER;
			player2.Enabled = false;
			player2.Visible = false;
			components.Add(player2);
			
			pauseDialog = new PauseDialog(game);
			pauseDialog.Depth = DEPTH_PAUSE_DIALOG;
			components.Add(pauseDialog);
			
			upgradeDialog = new UpgradeDialog(game);
			upgradeDialog.Depth = DEPTH_PAUSE_DIALOG;
			components.Add(upgradeDialog);
			
			introFader = new ScreenFader(Game);
			introFader.Depth = DEPTH_INTROFADER;
			components.Add(introFader);
			
			// The extra-life pickup. Update spawns it at random while extraLifeCountForLevel is
			// above zero and calls ExtraLife when the player touches it.
			extraLife = new Sprite(Game, "1up");
			extraLife.Depth = DEPTH_ENEMIES;
			components.Add(extraLife);
		}

		public void Activate()
		{
			// Puts the screen into a fresh session: hides every pooled sprite, lays out the lives
			// row, stops music and starts the fades. Then it loads the saved high score and calls
			// startLife and startLevel in that order. startLife must come first because it takes
			// the first life from the count set here.
			Enabled = true;
			Visible = true;

			girl.Reset();
			girl.Enabled = true;
			girl.Visible = true;

			girl_arm.Reset();
			girl_arm.Enabled = true;
			girl_arm.Visible = true;

			board.Reset();
			board.Enabled = true;
			board.Visible = true;

			// Icons 0 to 4 are shown for the five initial lives; startLife then flies icon 4 away
			// as the life now in use.
			for (int i = 0; i < NUM_MAXIMUM_LIVES; i++)
			{
				guitarIcons[i].Alpha = 1;
				guitarIcons[i].Enabled = true;
				guitarIcons[i].Position = new Vector2(ScreenDimensions.MinX + (ScreenDimensions.Width * 0.1f) + 11 + (i * 20), ScreenDimensions.MinY + (ScreenDimensions.Height * 0.1f) + 30);
				guitarIcons[i].Velocity = Vector2.Zero;
				if (i < NUM_INITIAL_LIVES)
				{
					guitarIcons[i].Visible = true;
				}
				else
				{
					guitarIcons[i].Visible = false;
				}
			}

			// A background left from an earlier session is only hidden here; startLevel removes it
			// from components and unloads its content.
			if (background != null)
			{
				background.Enabled = false;
				background.Visible = false;
			}

			foreach (AnimatedSprite bullet in bullets)
			{
				bullet.Enabled = false;
				bullet.Visible = false;
			}

			extraLife.Enabled = false;
			extraLife.Visible = false;

			foreach (AnimatedSprite powerup in powerups)
			{
				powerup.Enabled = false;
				powerup.Visible = false;
			}

			foreach (Sprite proxy in enemyProxies)
			{
				proxy.Enabled = false;
				proxy.Visible = false;
			}

			foreach (AnimatedSprite shooter in shooters)
			{
				shooter.Enabled = false;
				shooter.Visible = false;
			}

			foreach (Sprite star in stars)
			{
				star.Enabled = false;
				star.Visible = false;
			}

			foreach (AnimatedSprite enemy in enemies)
			{
				enemy.Enabled = false;
				enemy.Visible = false;
			}

			foreach (Sprite shrapnel in shrapnels)
			{
				shrapnel.Enabled = false;
				shrapnel.Visible = false;
			}

			trex.Enabled = false;
			trex.Visible = false;

			guitar.FrameIndex = 0;

			MediaPlayer.Volume = 0.8f;
			MediaPlayer.IsRepeating = true;
			// GameHasControl is false while the user's own music is playing, so every MediaPlayer
			// Stop, Play, Pause and Resume in this class is guarded by it.
			if (MediaPlayer.GameHasControl)
			{
				MediaPlayer.Stop();
			}
			
			screenFader.FadeOut(0.5f);
			
			introFader.FadeOut(2f);

			inputManager.Reset();
			pauseDialog.Reset();
			isShowingUpgradeDialog = false;
			upgradeDialog.Reset();

			// start gameplay
			{
				// Only entry 0 of the stored high-score table is read or written by this screen.
				HighScoreData highScoreData = HighScoreData.LoadHighScores();
				highScore = highScoreData.HighScoreForLevel[0];
				DidReachEnding = false;
				ShouldUpgrade = false;
				highScore_previous = Int32.MinValue;
				level = CONFIG_START_LEVEL;
				levelTextProxySprite.Enabled = false;
				lives = NUM_INITIAL_LIVES;
				score = 0;
				score_previous = Int32.MinValue;
				// Clearing the pause also hides the pause dialog and label left over from the last
				// session.
				setPauseState(false);
				startLife();
				startLevel();
			}
		}

		/// <summary>
		/// Ends the session: disables and hides the screen, writes the high score only when it
		/// beats the stored entry 0, and stops the music. It is reached by quitting from the pause
		/// dialog, accepting the upgrade, pressing a button after game over, or the final timer
		/// expiring.
		/// </summary>
		private void Deactivate()
		{
			Enabled = false;
			Visible = false;

			HighScoreData highScoreData = HighScoreData.LoadHighScores();
			if (highScore > highScoreData.HighScoreForLevel[0])
			{
				highScoreData.HighScoreForLevel[0] = highScore;
				HighScoreData.SaveHighScores(highScoreData);
			}

			if (MediaPlayer.GameHasControl)
			{
				MediaPlayer.Stop();
			}
		}

		/// <summary>
		/// Adds a spare life, capped at 15, and re-lays icons 0 to lives-1. For example, with 4
		/// spares the count becomes 5 and icons 0 to 4 are shown again at full alpha.
		/// </summary>
		private void ExtraLife()
		{
			lives++;

			if (lives >= NUM_MAXIMUM_LIVES)
			{
				lives = NUM_MAXIMUM_LIVES;
			}

			for (int i = 0; i < lives; i++)
			{
				guitarIcons[i].Alpha = 1;
				guitarIcons[i].Enabled = true;
				guitarIcons[i].Position = new Vector2(ScreenDimensions.MinX + (ScreenDimensions.Width * 0.1f) + 11 + (i * 20), ScreenDimensions.MinY + (ScreenDimensions.Height * 0.1f) + 30);
				guitarIcons[i].Velocity = Vector2.Zero;
				guitarIcons[i].Visible = true;
			}
		}

		/// <summary>
		/// Called by startLife when the count goes below zero. The mode changes to GameOver and
		/// input is locked out for 3 seconds. Visible powerups fade, each active shooter's proxy is
		/// moved 200 left of the screen so the shooter flies off, and the background fades over 5
		/// seconds.
		/// </summary>
		private void GameOver()
		{
			gameMode = GameModeType.GameOver;
			timeUntilNextLevel = TimeSpan.FromSeconds(3);
			pauseLabel.FontText = "GAME OVER";
			pauseLabel.Visible = true;

			foreach (Sprite sprite in powerups)
			{
				if (sprite.Visible)
				{
					sprite.FadeOut(TimeSpan.FromSeconds(1));					
				}
			}
			foreach(ShooterSprite shooter in shooters)
			{
				if (shooter.Enabled)
				{
					shooter.ProxySprite.Position = new Vector2(ScreenDimensions.MinX - 200, shooter.ProxySprite.Position.Y);
				}
			}
			
			if (background != null)
			{
				background.FadeOut(TimeSpan.FromSeconds(5));
			}			
		}

		/// <summary>
		/// Called when the level counter passes the boss level. Player motion is stopped, the
		/// screen fader fades in over 2 seconds, and after 3 seconds TheEnd mode sets
		/// DidReachEnding and deactivates.
		/// </summary>
		private void GameOverEnd()
		{
			gameMode = GameModeType.TheEnd;
			timeUntilNextLevel = TimeSpan.FromSeconds(3);
			pauseLabel.FontText = "";
			pauseLabel.Visible = true;

			girl.FrameIndexVelocity = 0;
			girl.Velocity = Vector2.Zero;
			girl.Acceleration = Vector2.Zero;

			board.Velocity = girl.Velocity;
			board.Acceleration = girl.Acceleration;
			board.Rotation = 0;
			board.RotationVelocity = 0;

			screenFader.FadeIn(2f);
		}

		/// <summary>
		/// Initializes every registered sprite in list order. Sprites queued by
		/// InitializeInBackground are part of this loop too; their flag was cleared when they were
		/// queued.
		/// </summary>
		public override void Initialize()
		{
			foreach (Sprite component in components)
			{
				component.Initialize();
			}
			base.Initialize();
		}

		/// <summary>
		/// Queues a sprite's Initialize for the given level and clears its ShouldInitialize flag.
		/// The same level key can collect any number of sprites.
		/// </summary>
		private void InitializeInBackground(AnimatedSprite sprite, int level)
		{
			if (!componentsToBackgroundInitialize.ContainsKey(level))
			{
				componentsToBackgroundInitialize.Add(level, new List<AnimatedSprite>());
			}
			sprite.ShouldInitialize = false;
			componentsToBackgroundInitialize[level].Add(sprite);
		}

		public override void Draw(GameTime gameTime)
		{
			// Every component is drawn first, then the text labels on top, so the labels depend on
			// LoadContent having created them.
			SpriteBatch spriteBatch = ((MyGame)Game).spriteBatch;

			foreach (Sprite component in components)
			{
				component.Draw(gameTime);
			}

			highScoreLabel.Draw(spriteBatch);
			levelLabel.Draw(spriteBatch);
			levelLabel2.Draw(spriteBatch);
			pauseLabel.Draw(spriteBatch);
			for (int i = 0; i < 3; i++)
			{
				powerupLabels[i].Draw(spriteBatch);
			}
			scoreLabel.Draw(spriteBatch);

			base.Draw(gameTime);
		}

		/// <summary>
		/// Spawns up to numShrapnel gold particles from the shrapnel pool at the sprite's position.
		/// Each starts with half the sprite's velocity plus a random spread of ±size on each axis,
		/// and its acceleration is a fifth of that velocity reversed plus a leftward drift of 10 to
		/// 100. Alpha falls by 1/7 per time unit, so a particle fades out after seven. When the
		/// pool is used up the rest are skipped.
		/// </summary>
		private void explode(Sprite sprite, int numShrapnel, float size)
		{
			for (int j = 0; j < numShrapnel; j++)
			{
				Sprite shrapnel = nextSpriteFromArray(shrapnels);
				if (shrapnel != null)
				{
					shrapnel.Alpha = 1;
					shrapnel.AlphaVelocity = -1f / 7f;
					shrapnel.Color = Color.Gold;
					shrapnel.Position = sprite.Position;
					shrapnel.RotationVelocity = Randomizer.NextFloat(-1, 1);
					shrapnel.Scale = Randomizer.NextFloat(2, 5);
					shrapnel.Velocity = (sprite.Velocity / 2) + new Vector2(Randomizer.NextFloat(-size, size), Randomizer.NextFloat(-size, size));
					shrapnel.Acceleration = (-shrapnel.Velocity / 5) + new Vector2(Randomizer.NextFloat(-100, -10), 0);
				}
			}
		}

		/// <summary>
		/// Works like explode, except that the particle scale is chosen between particleSize and
		/// twice that value. It is used for larger deaths, such as a shooter with 200 particles,
		/// spread 400 and size 4.
		/// </summary>
		private void explode2(Sprite sprite, int numShrapnel, float explosionSize, float particleSize)
		{
			for (int j = 0; j < numShrapnel; j++)
			{
				Sprite shrapnel = nextSpriteFromArray(shrapnels);
				if (shrapnel != null)
				{
					shrapnel.Alpha = 1;
					shrapnel.AlphaVelocity = -1f / 7f;
					shrapnel.Color = Color.Gold;
					shrapnel.Position = sprite.Position;
					shrapnel.RotationVelocity = Randomizer.NextFloat(-1, 1);
					shrapnel.Scale = Randomizer.NextFloat(particleSize, particleSize * 2);
					shrapnel.Velocity = (sprite.Velocity / 2) + new Vector2(Randomizer.NextFloat(-explosionSize, explosionSize), Randomizer.NextFloat(-explosionSize, explosionSize));
					shrapnel.Acceleration = (-shrapnel.Velocity / 5) + new Vector2(Randomizer.NextFloat(-100, -10), 0);
				}
			}
		}

		/// <summary>
		/// Levels 1 to 9 use a fixed gesture order, so level 2 gets gesture 6. Beyond 9 it draws
		/// from 1 to 9 until the result differs from the previous gesture, so levels 10 and 11
		/// never repeat the one just played. The choice is stored either way.
		/// </summary>
		private int getGestureIndexForLevel(int level)
		{
			int[] gesturesToUse = {1, 6, 3, 4, 5, 2, 7, 8, 9};
			int gestureIndexToUse;
			if (level <= gesturesToUse.Length)
			{
				gestureIndexToUse = gesturesToUse[level - 1];
			}
			else
			{
				do
				{
					gestureIndexToUse = Randomizer.Instance.Next(1, GIRL_NUM_GESTURES + 1);
				}
				while (gestureIndexToUse == lastGestureIndexUsed);
			}
			lastGestureIndexUsed = gestureIndexToUse;
			return gestureIndexToUse;
		}

		/// <summary>
		/// Registers the new background at the end of components and loads it through
		/// levelContentManager, so that startLevel's Unload releases it. The background field must
		/// already hold the new sprite.
		/// </summary>
		private void LoadBackground()
		{
			background.Depth = DEPTH_BACKGROUND;
			background.Enabled = true;
			background.Visible = true;
			components.Add(background);
			background.AlternateContentManager = levelContentManager;
			background.Initialize();
			background.FadeIn(TimeSpan.FromSeconds(5));
		}

		protected override void LoadContent()
		{
			// Loads the songs, sound effects and fonts and builds all text labels. Draw,
			// setPauseState and GameOver use these labels, so this must run before Activate.
			backgroundMusic = Game.Content.Load<Song>("AE 037AP-12 Back In The Van (edit)");
			bossMusic = Game.Content.Load<Song>("fury (edit)");
			soundEffectExplode = Game.Content.Load<SoundEffect>("Shotgun blast");
			soundEffectGirlDied = Game.Content.Load<SoundEffect>("GirlDiedEcho");
			soundEffectLaser = Game.Content.Load<SoundEffect>("laserfire3");
			soundEffectPause = Game.Content.Load<SoundEffect>("pause2");
			soundEffectPowerup = Game.Content.Load<SoundEffect>("powerup");
			soundEffectShot = Game.Content.Load<SoundEffect>("Photon gun shot");
			soundEffectTrex = Game.Content.Load<SoundEffect>("Trex2");

			SpriteFont levelLabelFont = Game.Content.Load<SpriteFont>(@"Segoe WP Semibold 72");
			levelLabel = new TextHelper(levelLabelFont, "", new Vector2(ScreenDimensions.MaxX, ScreenDimensions.MidY), TextAlignment.MiddleCenter, 1.0f, Color.White);
			levelLabel.Depth = DEPTH_LABELS;
			levelLabel.Visible = false;
			
			SpriteFont pauseLabelFont = Game.Content.Load<SpriteFont>(@"MediumFont");
			pauseLabel = new TextHelper(pauseLabelFont, "PAUSED", new Vector2(ScreenDimensions.MaxX, ScreenDimensions.MidY), TextAlignment.MiddleCenter, 1.0f, Color.White);
			pauseLabel.Depth = DEPTH_PAUSE_LABEL;
			pauseLabel.fontPosition = new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY);
			pauseLabel.Visible = false;
			
			levelLabel2 = new TextHelper(pauseLabelFont, "", new Vector2(ScreenDimensions.MaxX, ScreenDimensions.MidY), TextAlignment.MiddleCenter, 1.0f, Color.White);
			levelLabel2.Depth = DEPTH_LABELS;
			levelLabel2.Visible = false;
			
			SpriteFont scoreFont = Game.Content.Load<SpriteFont>(@"ScoreFont");
			for (int i = 0; i < 3; i++)
			{
				TextHelper powerupLabel = new TextHelper(scoreFont, "PAUSED", new Vector2(ScreenDimensions.MaxX, ScreenDimensions.MidY), TextAlignment.MiddleLeft, 1.0f, Color.White);
				powerupLabel.Depth = DEPTH_POWERUPLABELS;
				powerupLabel.fontPosition = new Vector2(ScreenDimensions.MinX + (ScreenDimensions.Width * 0.1f) + 30 + (i * 100), ScreenDimensions.MaxY - (ScreenDimensions.Height * 0.1f));
				powerupLabel.Visible = false;
				powerupLabels.Add(powerupLabel);
			}
			scoreLabel = new TextHelper(scoreFont, "", new Vector2(ScreenDimensions.MaxX, ScreenDimensions.MidY), TextAlignment.MiddleLeft, 1.0f, Color.White);
			scoreLabel.Depth = DEPTH_LABELS;
			scoreLabel.fontPosition = new Vector2(ScreenDimensions.MinX + (ScreenDimensions.Width * 0.1f), ScreenDimensions.MinY + (ScreenDimensions.Height * 0.1f));
			scoreLabel.Visible = true;
			highScoreLabel = new TextHelper(scoreFont, "", new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY), TextAlignment.MiddleCenter, 1.0f, Color.White);
			highScoreLabel.Depth = DEPTH_LABELS;
			highScoreLabel.fontPosition = new Vector2(ScreenDimensions.MidX, ScreenDimensions.MinY + (ScreenDimensions.Height * 0.1f));
			highScoreLabel.Visible = true;

			base.LoadContent();
		}

		/// <summary>
		/// Pool allocation: a linear scan for the first disabled sprite, which is then reset,
		/// enabled and shown. It returns null when every sprite is in use, and every caller checks
		/// for that. With 1000 shrapnel entries a full pool costs a full scan per request.
		/// </summary>
		private Sprite nextSpriteFromArray(List<Sprite> anArray)
		{
			foreach (Sprite sprite in anArray)
			{
				if (!sprite.Enabled)
				{
					sprite.Reset();
					sprite.Enabled = true;
					sprite.Visible = true;
					return sprite;
				}
			}
			return null;
		}

		/// <summary>
		/// Same as nextSpriteFromArray, but it also empties AssociatedSprites. That is the record
		/// of thru bullets that have already hit this sprite, so a reused sprite does not start out
		/// ignoring those bullets.
		/// </summary>
		private AnimatedSprite nextAnimatedSpriteFromArray(List<AnimatedSprite> anArray)
		{
			foreach (AnimatedSprite sprite in anArray)
			{
				if (!sprite.Enabled)
				{
					sprite.Reset();
					sprite.AssociatedSprites.Clear();
					sprite.Enabled = true;
					sprite.Visible = true;
					return sprite;
				}
			}
			return null;
		}

		/// <summary>
		/// Counts Visible rather than Enabled, so sprites that are still fading out count as
		/// present for spawn odds and end-of-level checks.
		/// </summary>
		private int numVisibleSpritesInArray(List<AnimatedSprite> anArray)
		{
			int count = 0;
			foreach (AnimatedSprite sprite in anArray)
			{
				if (sprite.Visible)
				{
					count++;
				}
			}
			return count;
		}

		private int numVisibleSpritesInArray(List<Sprite> anArray)
		{
			int count = 0;
			foreach (Sprite sprite in anArray)
			{
				if (sprite.Visible)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Toggles the pause flag, label, music and dialog together. The label's text is cleared
		/// either way, and the dialog provides what is shown.
		/// </summary>
		private void setPauseState(bool shouldPause)
		{
			pauseLabel.FontText = "";
			if (shouldPause)
			{
				isPaused = true;
				pauseLabel.Visible = true;
				
				if (MediaPlayer.GameHasControl)
				{
					MediaPlayer.Pause();
				}
				
				pauseDialog.Show();
			}
			else
			{
				isPaused = false;
				pauseLabel.Visible = false;
				
				if (MediaPlayer.GameHasControl)
				{
					MediaPlayer.Resume();
				}
				
				pauseDialog.Hide();
			}
		}

		private void startLevel()
		{
			// Music starts only on the first level. Later levels keep the current song playing,
			// except level 11, which switches to the boss song.
			if (MediaPlayer.GameHasControl && level == CONFIG_START_LEVEL)
			{
				MediaPlayer.Play(backgroundMusic);
			}

			// The old background leaves components and its content is unloaded before the switch
			// below creates the next one.
			if (background != null)
			{
				components.Remove(background);
				background = null;
			}

			levelContentManager.Unload();

			bossStrengthBar.Enabled = false;
			bossStrengthBar.Visible = false;
			bossStrengthBarBackground.Enabled = false;
			bossStrengthBarBackground.Visible = false;
			bossIcon.Enabled = false;
			bossIcon.Visible = false;

			// Defaults applied before the per-level switch: one or two players sets the
			// multiplier, there are no shooters and no tunnel, enemies spawn normally, and the
			// timer is 60 seconds.
			difficultyMultiplier = LogicalGamer.NumPlayers == 1 ? 1.0f : 1.5f;
			difficulty_shooters_max = 0;
			difficulty_spawn_enemies = true;
			difficulty_tunnel_speed = 0;
			extraLifeCountForLevel = 0;
			levelName = "";

			MediaPlayer.IsVisualizationEnabled = false;

			timeSinceLevelStart = TimeSpan.Zero;
			timeUntilNextLevel = TimeSpan.FromSeconds(60);
			wallProxyBottom.Enabled = false;
			wallProxyTop.Enabled = false;
			
			// Initialize anything still queued for earlier levels
			for (int i = 1; i < level; i++)
			{
				if (componentsToBackgroundInitialize.ContainsKey(i) && componentsToBackgroundInitialize[i].Count > 0)
				{
					StartLevelBackgroundTask(componentsToBackgroundInitialize[i]);
				}
			}

			// Levels outside 1 to 11 match no case and keep the defaults above together with the
			// leftover fields.
			switch (level)
			{
				case 1:
					difficulty_num_colors = 1;
					difficulty_enemy_frequency = 200;
					difficulty_enemy_gravity = 0.07f;
					difficulty_enemy_maxspeed = 200;
					difficulty_stars_minspeed = -100;
					difficulty_stars_maxspeed = -400;
					levelName = "red bullets kill red bad guys!";
					timeUntilNextLevel = TimeSpan.FromSeconds(45);
					break;
				case 2:
					difficulty_num_colors = 2;
					difficulty_enemy_frequency = 200;
					difficulty_enemy_gravity = 0.09f;
					difficulty_enemy_maxspeed = 150;
					difficulty_stars_minspeed = -75;
					difficulty_stars_maxspeed = -350;
					levelName = "(the girls are bad, too)";
					break;
				case 3:
					difficulty_num_colors = 4;
					difficulty_enemy_gravity = 0.1f;
					difficulty_enemy_maxspeed = 150;
					difficulty_shooters_frequency = 300;
					difficulty_shooters_max = 2;
					difficulty_shooters_shot_frequency = 120;
					difficulty_shooters_shot_speed = 150;
					difficulty_spawn_enemies = false;
					difficulty_stars_minspeed = -80;
					difficulty_stars_maxspeed = -375;
					levelName = "shoot down to move up!";
					break;
				case 4:
					difficulty_num_colors = 2;
					difficulty_enemy_frequency = 800;
					difficulty_enemy_gravity = 0.24f;
					difficulty_enemy_maxspeed = 200;
					difficulty_spawn_enemies = false;
					difficulty_stars_minspeed = -200;
					difficulty_stars_maxspeed = -400;
					difficulty_tunnel_speed = -400;
					difficulty_tunnel_minheight = 400;
					timeUntilNextLevel = TimeSpan.FromSeconds(45);
					wallProxyTop.Enabled = true;
					wallProxyBottom.Enabled = true;
					MediaPlayer.IsVisualizationEnabled = true;
					levelName = "match all four colors!";
					break;
				case 5:
					difficulty_num_colors = 4;
					difficulty_enemy_frequency = 200;
					difficulty_enemy_gravity = 0.1f;
					difficulty_enemy_maxspeed = 150;
					difficulty_stars_minspeed = -80;
					difficulty_stars_maxspeed = -375;
					extraLifeCountForLevel = 1;
					levelName = "circles and squares and chicks oh my!";
					timeUntilNextLevel = TimeSpan.FromSeconds(90);
					break;
				case 6:
					difficulty_num_colors = 4;
					difficulty_enemy_frequency = 200;
					difficulty_enemy_gravity = 0.14f;
					difficulty_enemy_maxspeed = 200;
					difficulty_stars_minspeed = -200;
					difficulty_stars_maxspeed = -700;
					difficulty_shooters_max = 1;
					difficulty_shooters_shot_frequency = 120;
					difficulty_shooters_shot_speed = 150;
					difficulty_stars_minspeed = -80;
					difficulty_stars_maxspeed = -375;
					extraLifeCountForLevel = 1;
					levelName = "time to dodge again!";
					timeUntilNextLevel = TimeSpan.FromSeconds(75);
					break;
				case 7:
					difficulty_num_colors = 4;
					difficulty_enemy_frequency = 400;
					difficulty_spawn_enemies = false;
					difficulty_shooters_max = 1;
					difficulty_shooters_shot_frequency = 120;
					difficulty_shooters_shot_speed = 150;
					difficulty_stars_minspeed = -300;
					difficulty_stars_maxspeed = -600;
					difficulty_tunnel_speed = -600;
					difficulty_tunnel_minheight = 360;
					levelName = "more girls, still bad!";
					MediaPlayer.IsVisualizationEnabled = true;
					wallProxyTop.Enabled = true;
					wallProxyBottom.Enabled = true;
					break;
				case 8:
					difficulty_num_colors = 4;
					difficulty_enemy_frequency = 400;
					difficulty_enemy_gravity = 0.2f;
					difficulty_enemy_maxspeed = 150;
					difficulty_stars_minspeed = -100;
					difficulty_stars_maxspeed = -400;
					difficulty_shooters_max = 2;
					difficulty_shooters_shot_frequency = 200;
					difficulty_shooters_shot_speed = 200;
					difficulty_stars_minspeed = -80;
					difficulty_stars_maxspeed = -375;
					levelName = "gray shapes can't be destroyed!";
					break;
				case 9:
					difficulty_num_colors = 5;
					difficulty_enemy_frequency = 200;
					difficulty_enemy_gravity = 0.2f;
					difficulty_enemy_maxspeed = 150;
					difficulty_shooters_max = 2;
					difficulty_shooters_shot_frequency = 200;
					difficulty_shooters_shot_speed = 300;
					difficulty_stars_minspeed = -100;
					difficulty_stars_maxspeed = -400;
					extraLifeCountForLevel = 1;
					timeUntilNextLevel = TimeSpan.FromSeconds(75);
					levelName = "good luck, everybody!";
					break;
				case 10:
					difficulty_num_colors = 4;
					difficulty_enemy_frequency = 500;
					difficulty_enemy_gravity = 0.2f;
					difficulty_enemy_maxspeed = 250;
					difficulty_shooters_max = 3;
					difficulty_shooters_shot_frequency = 200;
					difficulty_shooters_shot_speed = 300;
					difficulty_stars_minspeed = -350;
					difficulty_stars_maxspeed = -700;
					difficulty_tunnel_speed = -700;
					difficulty_tunnel_minheight = 360;
					MediaPlayer.IsVisualizationEnabled = true;
					timeUntilNextLevel = TimeSpan.FromSeconds(75);
					wallProxyBottom.Enabled = true;
					levelName = "tyrannosaurus ROX!";
					break;
				// The boss level never times out. The boss starts 512 beyond the right edge while
				// its proxy waits at MaxX - 300, and Update holds off its entry for 9 seconds. One
				// shooter is taken from the pool and mounted on the boss with strength 100; Update
				// keeps it pinned to trex.ShooterPosition.
				case 11:
					difficulty_num_colors = 4;
					difficulty_enemy_frequency = 400;
					difficulty_enemy_gravity = 0.40f;
					difficulty_enemy_maxspeed = 250;
					difficulty_stars_minspeed = 200;
					difficulty_stars_maxspeed = 500;
					difficulty_shooters_frequency = 400;
					difficulty_shooters_max = 0;
					difficulty_shooters_shot_frequency = 200;
					difficulty_shooters_shot_speed = 100;
					timeUntilNextLevel = TimeSpan.MaxValue;
					trex.Reset();
					trex.Enabled = true;
					trex.Strength = BOSS_MAX_STRENGTH;
					trex.Visible = true;
					trex.Position = new Vector2(ScreenDimensions.MaxX + 512, ScreenDimensions.MidY);
					trexDidAppear = false;
					trexProxySprite.Enabled = true;
					trexProxySprite.Position = new Vector2(ScreenDimensions.MaxX - 300, ScreenDimensions.MidY);
					ShooterSprite trexShooter = (ShooterSprite)nextAnimatedSpriteFromArray(shooters);
					trexShooter.BoardVisible = false;
					trexShooter.Color = Color.Yellow;
					trexShooter.Depth = DEPTH_ENEMIES;
					trexShooter.GirlIndex = 2;
					trexShooter.IsTrexShooter = true;
					trexShooter.ShotColor = Color.Yellow;
					trexShooter.Strength = 100;
					trexShooter.Position = trex.ShooterPosition;
					trexShooter.ProxySprite = nextSpriteFromArray(enemyProxies);
					trexShooter.ProxySprite.Position = trex.ShooterPosition;
					trexShooter.ProxySprite.Visible = false;
					if (MediaPlayer.GameHasControl)
					{
						MediaPlayer.Play(bossMusic);
					}
					break;
			}

			// Levels 1 to 10 load a background that is scaled to the screen height and centred
			// half its width right of x = 0. It scrolls left at Width / 200 per time unit, so it
			// crosses its own width in 200.
			if (level <= 10)
			{
				background = new Sprite(Game, "level" + level + "background");
				LoadBackground();
				background.Depth = DEPTH_BACKGROUND;
				background.Scale = ScreenDimensions.Height / background.Height;
				background.Position = new Vector2(background.Width / 2, ScreenDimensions.MidY);
				background.Velocity = new Vector2(-background.Width / 200, 0);
			}

			// See tunnelFramesPerSegment. With a zero tunnel speed this divides by zero, which is
			// harmless only because no wall is enabled on those levels.
			tunnelFramesPerSegment = (int)(70 / (difficulty_tunnel_speed / 60f));
			wallProxyBottom.Position = new Vector2(ScreenDimensions.MaxX, ScreenDimensions.MaxY);

			gameMode = GameModeType.Playing;
			
			// Let's load in the components for the current level
			if (componentsToBackgroundInitialize.ContainsKey(level))
			{
				// The current level's list is initialized on a thread-pool worker while play
				// starts. StartLevelBackgroundTask empties the list, so later catch-up loops skip
				// it.
				ThreadPool.QueueUserWorkItem(new WaitCallback(StartLevelBackgroundTask), componentsToBackgroundInitialize[level]);
			}
		}
		
		/// <summary>
		/// Sets each queued sprite's flag back to true, calls Initialize on it, and then clears the
		/// list so it runs only once.
		/// </summary>
		private void StartLevelBackgroundTask(Object arg)
		{
			List<AnimatedSprite> list = (List<AnimatedSprite>)arg;
			foreach (AnimatedSprite sprite in list)
			{
				sprite.ShouldInitialize = true;
				sprite.Initialize();
			}
			list.Clear();
		}

		/// <summary>
		/// Uses up one life. If none is left it calls GameOver. Otherwise the matching icon flies
		/// away, the body is placed one player width beyond the left edge, powerup counters are
		/// cleared, and the Update spring pulls the player in to GUITAR_POSITION_X. Player two is
		/// enabled or hidden to match the player count.
		/// </summary>
		private void startLife()
		{
			lives--;
			if (lives < 0)
			{
				GameOver();
			}
			else
			{
				guitarIcons[lives].Velocity = new Vector2(50, 0);
				guitarIcons[lives].FadeOut(TimeSpan.FromSeconds(.5));

				board.Acceleration = Vector2.Zero;
				board.RotationVelocity = 0;
				board.FadeIn(TimeSpan.FromSeconds(1));

				girl.MinFrameIndex = Int32.MinValue;
				girl.FrameIndex = 0;
				// The player body copies this position below, so the spring in Update carries the
				// whole rig onto the screen.
				girl.Position = new Vector2(ScreenDimensions.MinX - player.Width, ScreenDimensions.MidY + 50);
				girl.Enabled = true;
				girl.Visible = true;
				girl.Acceleration = Vector2.Zero;
				girl.Velocity = Vector2.Zero;
				girl_arm.Position = girl.Position;
				girl_arm.Enabled = true;
				girl_arm.Visible = true;

				guitar.Reset();
				guitar.FrameIndex = 0;
				guitar.Enabled = true;
				guitar.Visible = true;

				player.Enabled = true;
				player.Position = girl.Position;
				powerupShotsRemainingRainbow = 0;
				powerupShotsRemainingThru = 0;
				powerupShotsRemainingWide = 0;
				// With the counters at zero this sets the guitar back to frame 0 and hides the
				// powerup HUD.
				UpdateGuitarPowerups();

				if (LogicalGamer.NumPlayers == 2)
				{
					player2.Enabled = true;
					player2.Visible = true;
					player2.Reset();
				}
				else
				{
					player2.Enabled = false;
					player2.Visible = false;
				}

				gameMode = GameModeType.Playing;
			}
		}

		public override void Update(GameTime gameTime)
		{		
			// While the upgrade dialog is open nothing else updates. Once the dialog disables
			// itself, choosing index 0 without cancelling sets ShouldUpgrade and ends the session;
			// any other close hides the dialog and resumes the music.
			if (isShowingUpgradeDialog)
			{
				if (upgradeDialog.Enabled)
				{
					upgradeDialog.Update(gameTime);
				}
				else
				{
					if (!upgradeDialog.DidCancel && upgradeDialog.SelectedIndex == 0)
					{
						soundEffectPause.Play(0.5f, 0, 0);
						ShouldUpgrade = true;
						Deactivate();
					}
					else
					{
						soundEffectPause.Play(0.5f, 0, 0);
						upgradeDialog.Hide();
						isShowingUpgradeDialog = false;
						if (MediaPlayer.GameHasControl)
						{
							MediaPlayer.Resume();
						}
					}
				}
				
				return;
			}
			
			// Either player's Start toggles pause, except in game over or while the screen fader
			// is showing. Losing window focus forces a pause.
			if (gameMode != GameModeType.GameOver && !screenFader.Visible && !isShowingUpgradeDialog)
			{
				if (inputManager.DidPressButton(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), Buttons.Start))
				{
					soundEffectPause.Play(0.5f, 0, 0);
					setPauseState(!isPaused);
				}
				if (LogicalGamer.NumPlayers == 2 && inputManager.DidPressButton(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two), Buttons.Start))
				{
					soundEffectPause.Play(0.5f, 0, 0);
					setPauseState(!isPaused);
				}
				if (!Game.IsActive && !isPaused)
				{
					setPauseState(true);
				}
			}

			// While paused, only the pause dialog updates. When it closes, index 1 without
			// cancelling quits through Deactivate and anything else resumes play.
			if (isPaused)
			{
				if (!pauseDialog.Enabled)
				{
					if (!pauseDialog.DidCancel && pauseDialog.SelectedIndex == 1)
					{
						soundEffectPause.Play(0.5f, 0, 0);
						Deactivate();
					}
					else
					{
						soundEffectPause.Play(0.5f, 0, 0);
						setPauseState(false);
					}
				}
				else
				{
					pauseDialog.Update(gameTime);
				}
			}
			else
			{
				// The tick and both level timers advance only when not paused, so pausing freezes
				// level timing.
				tickCounter++;
				timeSinceLevelStart += gameTime.ElapsedGameTime;
				timeUntilNextLevel -= gameTime.ElapsedGameTime;
				
				// The switch works on a copy, so if code inside the Playing branch changes
				// gameMode (to Died, for example) the rest of this frame still runs the Playing
				// branch.
				GameModeType gameModeToUpdate = gameMode;

				switch (gameModeToUpdate)
				{
					case GameModeType.Playing:
						#region Game mode: playing
						
						bool didPlayExplosionSound = false;
						
						float rotation;
						
						bool shouldFireA = false;
						bool shouldFireB = false;
						bool shouldFireX = false;
						bool shouldFireY = false;

						// On a guitar controller a shot comes from strumming: DPad up or down
						// fires every fret held at that moment, once per strum, and the tilt comes
						// from the right stick. On other pads each face button fires on its own
						// press edge and the aim comes from the left stick.
						GamePadCapabilities gamePadCapabilities = GamePad.GetCapabilities(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
						if (gamePadCapabilities.GamePadType == GamePadType.Guitar || gamePadCapabilities.GamePadType == GamePadType.AlternateGuitar)
						{
							// -asin maps the axis value to an angle from -π/2 to π/2. A value of 1
							// gives -π/2, which points up on screen because y grows downward.
							rotation = (float)-Math.Asin(GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)).ThumbSticks.Right.Y);

							if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)).DPad.Down == ButtonState.Pressed ||
							    GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)).DPad.Up == ButtonState.Pressed)
							{
								if (!strumPressed)
								{
									strumPressed = true;
									if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)).Buttons.A == ButtonState.Pressed)
									{
										shouldFireA = true;
									}
									if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)).Buttons.B == ButtonState.Pressed)
									{
										shouldFireB = true;
									}
									if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)).Buttons.X == ButtonState.Pressed)
									{
										shouldFireX = true;
									}
									if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)).Buttons.Y == ButtonState.Pressed)
									{
										shouldFireY = true;
									}
								}
							}
							else
							{
								strumPressed = false;
							}
						}
						else
						{
							rotation = (float)-Math.Asin(GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)).ThumbSticks.Left.Y);

							if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)).Buttons.A == ButtonState.Pressed)
							{
								if (!buttonAPressed)
								{
									buttonAPressed = true;
									shouldFireA = true;
								}
							}
							else
							{
								buttonAPressed = false;
							}
							if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)).Buttons.B == ButtonState.Pressed)
							{
								if (!buttonBPressed)
								{
									buttonBPressed = true;
									shouldFireB = true;
								}
							}
							else
							{
								buttonBPressed = false;
							}
							if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)).Buttons.X == ButtonState.Pressed)
							{
								if (!buttonXPressed)
								{
									buttonXPressed = true;
									shouldFireX = true;
								}
							}
							else
							{
								buttonXPressed = false;
							}
							if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)).Buttons.Y == ButtonState.Pressed)
							{
								if (!buttonYPressed)
								{
									buttonYPressed = true;
									shouldFireY = true;
								}
							}
							else
							{
								buttonYPressed = false;
							}
						}

						// The aim turns toward the target at π/30 (6°) per frame and snaps once
						// within 6°. Going from 0 to 0.5 rad, for example, takes four steps to
						// 0.419 and then a snap.
						if (Math.Abs(rotation - player.Rotation) < (6f / 180f * Math.PI))
						{
							player.Rotation = rotation;
						}
						else
						{
							player.Rotation += ((rotation - player.Rotation) / Math.Abs(rotation - player.Rotation)) * ((float)Math.PI / 30f);
						}
						
						// Player two supplies its own fire flags, aim and guitar position, but
						// both players share player one's guitar frame for the shot type and push
						// the same player body with recoil.
						for (int playerIndex = 0; playerIndex < LogicalGamer.NumPlayers; playerIndex++)
						{
							bool shouldFireAToUse, shouldFireBToUse, shouldFireXToUse, shouldFireYToUse;
							Sprite playerToUse;
							Vector2 playerGuitarPosition;
							switch (playerIndex)
							{
								case 1:
									shouldFireAToUse = player2.did_fire_a;
									shouldFireBToUse = player2.did_fire_b;
									shouldFireXToUse = player2.did_fire_x;
									shouldFireYToUse = player2.did_fire_y;
									playerToUse = player2;
									playerGuitarPosition = player2.GuitarPosition;
									break;
								case 0:
								default:
									shouldFireAToUse = shouldFireA;
									shouldFireBToUse = shouldFireB;
									shouldFireXToUse = shouldFireX;
									shouldFireYToUse = shouldFireY;
									playerToUse = player;
									playerGuitarPosition = guitar.Position;
									break;
							}
							// No one can fire during a gesture or death animation, because the
							// MinFrameIndex marker is set then.
							if (girl.MinFrameIndex == int.MinValue)
							{
								if (shouldFireAToUse || shouldFireBToUse || shouldFireXToUse || shouldFireYToUse)
								{
									// If several buttons are pressed at once, A (lime) wins over B
									// (red), B over X (blue) and X over Y (yellow); only one
									// colour is fired.
									Color colorToUse = Color.Black;
									if (shouldFireAToUse)
									{
										colorToUse = Color.Lime;
									}
									else if (shouldFireBToUse)
									{
										colorToUse = Color.Red;
									}
									else if (shouldFireXToUse)
									{
										colorToUse = Color.MediumBlue;
									}
									else if (shouldFireYToUse)
									{
										colorToUse = Color.Yellow;
									}
									// Cases 0 to 7 follow the guitar frame encoding described at
									// the guitar field. Each powered shot takes one from every
									// counter the combination uses, and the next
									// UpdateGuitarPowerups drops a combination once a counter
									// reaches zero.
									switch ((int)guitar.FrameIndex)
									{
										case 0:
											// regular bullets
											AnimatedSprite regularBullet = nextAnimatedSpriteFromArray(bullets);
											if (regularBullet != null)
											{
												regularBullet.Color = colorToUse;
												regularBullet.FrameIndex = 0;
												regularBullet.Position = playerGuitarPosition;
												// All shots travel at 500 units along the shooter's
												// rotation.
												regularBullet.Velocity = new Vector2((float)Math.Cos(playerToUse.Rotation) * 500f, (float)Math.Sin(playerToUse.Rotation) * 500f);
											}
											break;

										case 1:
											// scatter wide
											for (int i = 0; i < 2; i++)
											{
												AnimatedSprite bullet1 = nextAnimatedSpriteFromArray(bullets);
												if (bullet1 != null)
												{
													bullet1.Color = colorToUse;
													bullet1.FrameIndex = 0;
													bullet1.Position = playerGuitarPosition;
													float rotationToUse = i == 0 ? playerToUse.Rotation - .1f : playerToUse.Rotation + .1f;
													bullet1.Velocity = new Vector2((float)Math.Cos(rotationToUse) * 500f, (float)Math.Sin(rotationToUse) * 500f);
												}
											}
											powerupShotsRemainingWide--;
											break;

										case 2:
											// rainbow shot
											for (int i = 0; i < 2; i++)
											{
												AnimatedSprite bullet = nextAnimatedSpriteFromArray(bullets);
												if (bullet != null)
												{
													if (i == 1)
													{
														int random = Randomizer.Instance.Next(0, 4);
														switch (random)
														{
															case 0:
																bullet.Color = Color.Lime;
																break;
															case 1:
																bullet.Color = Color.Red;
																break;
															case 2:
																bullet.Color = Color.MediumBlue;
																break;
															case 3:
																bullet.Color = Color.Yellow;
																break;
														}
													}
													else
													{
														bullet.Color = colorToUse;
													}
													bullet.FrameIndex = 0;
													bullet.Position = playerGuitarPosition;
													bullet.Velocity = new Vector2((float)Math.Cos(playerToUse.Rotation) * 500f, (float)Math.Sin(playerToUse.Rotation) * 500f);
													if (i == 0)
													{
														bullet.Position += bullet.Velocity / 30;
													}
												}
											}
											powerupShotsRemainingRainbow--;
											break;
											
										case 3:
											// thru shot
											AnimatedSprite thruBullet = nextAnimatedSpriteFromArray(bullets);
											if (thruBullet != null)
											{
												thruBullet.Color = colorToUse;
												thruBullet.FrameIndex = 1;
												thruBullet.Position = playerGuitarPosition;
												thruBullet.Velocity = new Vector2((float)Math.Cos(playerToUse.Rotation) * 500f, (float)Math.Sin(playerToUse.Rotation) * 500f);
												powerupShotsRemainingThru--;
											}
											break;
											
										case 4:
											// scatter wide thru
											for (int i = 0; i < 2; i++)
											{
												AnimatedSprite thruBullet2 = nextAnimatedSpriteFromArray(bullets);
												if (thruBullet2 != null)
												{
													thruBullet2.Color = colorToUse;
													thruBullet2.FrameIndex = 1;
													thruBullet2.Position = playerGuitarPosition;
													float rotationToUse = i == 0 ? playerToUse.Rotation - .1f : playerToUse.Rotation + .1f;
													thruBullet2.Velocity = new Vector2((float)Math.Cos(rotationToUse) * 500f, (float)Math.Sin(rotationToUse) * 500f);
												}
											}
											powerupShotsRemainingWide--;
											powerupShotsRemainingThru--;
											break;
											
										case 5:
											// scatter wide rainbow shot
											for (int i = 0; i < 2; i++)
											{
												AnimatedSprite bullet = nextAnimatedSpriteFromArray(bullets);
												if (bullet != null)
												{
													if (i == 1)
													{
														int random = Randomizer.Instance.Next(0, 4);
														switch (random)
														{
															case 0:
																bullet.Color = Color.Lime;
																break;
															case 1:
																bullet.Color = Color.Red;
																break;
															case 2:
																bullet.Color = Color.MediumBlue;
																break;
															case 3:
																bullet.Color = Color.Yellow;
																break;
														}
													}
													else
													{
														bullet.Color = colorToUse;
													}
													bullet.FrameIndex = 0;
													bullet.Position = playerGuitarPosition;
													float rotationToUse = i == 0 ? playerToUse.Rotation - .1f : playerToUse.Rotation + .1f;
													bullet.Velocity = new Vector2((float)Math.Cos(rotationToUse) * 500f, (float)Math.Sin(rotationToUse) * 500f);
												}
											}
											powerupShotsRemainingWide--;
											powerupShotsRemainingRainbow--;
											break;
											
										case 6:
											// rainbow thru shot
											for (int i = 0; i < 2; i++)
											{
												AnimatedSprite bullet = nextAnimatedSpriteFromArray(bullets);
												if (bullet != null)
												{
													if (i == 1)
													{
														int random = Randomizer.Instance.Next(0, 4);
														switch (random)
														{
															case 0:
																bullet.Color = Color.Lime;
																break;
															case 1:
																bullet.Color = Color.Red;
																break;
															case 2:
																bullet.Color = Color.MediumBlue;
																break;
															case 3:
																bullet.Color = Color.Yellow;
																break;
														}
													}
													else
													{
														bullet.Color = colorToUse;
													}
													bullet.FrameIndex = 1;
													bullet.Position = playerGuitarPosition;
													bullet.Velocity = new Vector2((float)Math.Cos(playerToUse.Rotation) * 500f, (float)Math.Sin(playerToUse.Rotation) * 500f);
													if (i == 0)
													{
														bullet.Position += bullet.Velocity / 30;
													}
												}
											}
											powerupShotsRemainingRainbow--;
											powerupShotsRemainingThru--;
											break;
											
										case 7:
											// rainbow wide thru shot
											for (int i = 0; i < 2; i++)
											{
												AnimatedSprite bullet = nextAnimatedSpriteFromArray(bullets);
												if (bullet != null)
												{
													if (i == 1)
													{
														int random = Randomizer.Instance.Next(0, 4);
														switch (random)
														{
															case 0:
																bullet.Color = Color.Lime;
																break;
															case 1:
																bullet.Color = Color.Red;
																break;
															case 2:
																bullet.Color = Color.MediumBlue;
																break;
															case 3:
																bullet.Color = Color.Yellow;
																break;
														}
													}
													else
													{
														bullet.Color = colorToUse;
													}
													bullet.FrameIndex = 1;
													bullet.Position = playerGuitarPosition;
													float rotationToUse = i == 0 ? playerToUse.Rotation - .1f : playerToUse.Rotation + .1f;
													bullet.Velocity = new Vector2((float)Math.Cos(rotationToUse) * 500f, (float)Math.Sin(rotationToUse) * 500f);
												}
											}
											powerupShotsRemainingWide--;
											powerupShotsRemainingThru--;
											powerupShotsRemainingRainbow--;
											break;
									}
									
									// Recoil pushes the shared player body 100 opposite the aim,
									// with each axis clamped to ±200. Firing straight right from
									// rest, for example, gives a velocity of (-100, 0).
									float xVelocity = player.Velocity.X + ((float)Math.Cos(playerToUse.Rotation) * -100f);
									if (xVelocity < -200)
									{
										xVelocity = -200;
									}
									else if (xVelocity > 200)
									{
										xVelocity = 200;
									}
									float yVelocity = player.Velocity.Y + ((float)Math.Sin(playerToUse.Rotation) * -100f);
									if (yVelocity < -200)
									{
										yVelocity = -200;
									}
									else if (yVelocity > 200)
									{
										yVelocity = 200;
									}
									player.Velocity = new Vector2(xVelocity, yVelocity);

									soundEffectShot.Play(0.3f, Randomizer.NextFloat(-0.5f, 0.5f), 0);
								}
							}
						}
						
						UpdateGuitarPowerups();
						
						// Drop-in: while playing alone in normal mode, Start on any other pad
						// index from 0 to 3 adds player two. In trial mode that pad is recorded as
						// player two and the upgrade dialog opens instead.
						if (LogicalGamer.NumPlayers == 1)
						{
							if (!player2.Enabled && Player1InNormalMode)
							{
								for (int i = 0; i < 4; i++)
								{
									if (i != (int)LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One))
									{
										if (GamePad.GetState((PlayerIndex)i).Buttons.Start == ButtonState.Pressed)
										{
											if (!Guide.IsTrialMode)
											{
												LogicalGamer.SetPlayerIndex(LogicalGamerIndex.Two, (PlayerIndex)i);
												LogicalGamer.NumPlayers = 2;
												difficultyMultiplier = LogicalGamer.NumPlayers == 1 ? 1.0f : 1.5f;
												player2.Enabled = true;
												player2.Visible = true;
												player2.Reset();
												player2.Mount();
											}
											else
											{
												isShowingUpgradeDialog = true;
												soundEffectPause.Play(0.5f, 0, 0);
												LogicalGamer.SetPlayerIndex(LogicalGamerIndex.Two, (PlayerIndex)i);
												if (MediaPlayer.GameHasControl)
												{
													MediaPlayer.Pause();
												}
												upgradeDialog.Show();
											}
										}
									}
								}
							}
						}
										
						// Drop-out: Back on player one's pad hands player one's slot to player
						// two's pad; Back on player two's pad leaves player one in place. Either
						// way player two dismounts and the difficulty multiplier is recomputed for
						// one player.
						if (LogicalGamer.NumPlayers == 2 && !player2.IsAnimating && Player1InNormalMode)
						{
							bool disconnect = false;
							if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)).Buttons.Back == ButtonState.Pressed)
							{
								// P1 is quitting, P2 becomes P1
								LogicalGamer.SetPlayerIndex(LogicalGamerIndex.One, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two));
								disconnect = true;
							}
							if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two)).Buttons.Back == ButtonState.Pressed)
							{
								// P2 is quitting, leave P1 as P1
								disconnect = true;
							}
							if (disconnect)
							{
								player2.ShouldDisappearAfterGesture = true;
								player2.Dismount();
								LogicalGamer.NumPlayers = 1;
								difficultyMultiplier = LogicalGamer.NumPlayers == 1 ? 1.0f : 1.5f;
							}
						}

						// A damped spring toward (GUITAR_POSITION_X, MidY). Acceleration opposes
						// velocity, twice as strongly on y. Velocity gains a fifth of the x gap
						// each frame and a twentieth of the y gap, or a sixtieth when the bottom
						// wall is on; for example 60 below the middle adds 3 per frame normally
						// but only 1 in a tunnel, so recoil carries further there.
						player.Acceleration = new Vector2(player.Velocity.X * -1, player.Velocity.Y * -2);
						if (!wallProxyBottom.Enabled)
						{
							player.Velocity += (new Vector2((GUITAR_POSITION_X - player.Position.X) / 5, (ScreenDimensions.MidY - player.Position.Y) / 20));
						}
						else
						{
							player.Velocity += (new Vector2((GUITAR_POSITION_X - player.Position.X) / 5, (ScreenDimensions.MidY - player.Position.Y) / 60));
						}

						bool trexIsEntering = false;

						// New spawns happen only while the level timer is running. Level 1 also
						// waits 3 seconds for its intro captions.
						if (timeUntilNextLevel > TimeSpan.Zero)
						{
							if (level != 1 || timeSinceLevelStart > TimeSpan.FromSeconds(3))
							{
								// For the first 9 seconds of the boss level spawning and shooter
								// fire are held off. On the first frame after that the boss roars
								// and the strength bar appears.
								trexIsEntering = trex.Enabled && timeSinceLevelStart <= TimeSpan.FromSeconds(9);

								if (!trexIsEntering)
								{
									if (trex.Enabled && !trexDidAppear)
									{
										trexDidAppear = true;
										trex.Roar();
										soundEffectTrex.Play();
										bossStrengthBar.Enabled = true;
										bossStrengthBar.Visible = true;
										bossStrengthBarBackground.Enabled = true;
										bossStrengthBarBackground.Visible = true;
										bossIcon.Enabled = true;
										bossIcon.Visible = true;
									}

									// Every tunnelFramesPerSegment frames a segment is spawned on
									// each enabled wall. Every tenth segment gives the bottom wall
									// a new vertical pull toward MaxY - 100 ± 100. The bottom line
									// is kept between MidY and MaxY. The top line sits minheight +
									// 7 * seconds-left above it, so the gap narrows as time runs
									// out: on level 4 it starts at 400 + 45 * 7 = 715 and ends at
									// 400.
									if (wallProxyBottom.Enabled || wallProxyTop.Enabled)
									{
										if (tickCounter % tunnelFramesPerSegment == 0)
										{
											if (tickCounter % (tunnelFramesPerSegment * 10) == 0)
											{
												wallProxyBottom.Acceleration = new Vector2(0, ScreenDimensions.MaxY - 100 - wallProxyBottom.Position.Y + Randomizer.NextFloat(-100, 100));
											}
											if (wallProxyBottom.Position.Y < ScreenDimensions.MidY)
											{
												wallProxyBottom.Position = new Vector2(0, ScreenDimensions.MidY);
												wallProxyBottom.Velocity = Vector2.Zero;
											}
											else if (wallProxyBottom.Position.Y > ScreenDimensions.MaxY)
											{
												wallProxyBottom.Position = new Vector2(0, ScreenDimensions.MaxY);
												wallProxyBottom.Velocity = Vector2.Zero;
											}
											if (wallProxyTop.Enabled)
											{
												wallProxyTop.Position = new Vector2(0, wallProxyBottom.Position.Y - (difficulty_tunnel_minheight + ((float)timeUntilNextLevel.TotalSeconds * 7)));
											}
											else
											{
												wallProxyTop.Position = new Vector2(0, ScreenDimensions.MinY);
											}
											
											for (int i = 0; i < 2; i++)
											{
												if ((i == 0 && wallProxyBottom.Enabled) || (i == 1 && wallProxyTop.Enabled))
												{
													// A wall segment uses the arrow frame and is white.
													// Its EqualizerIndex is the current tick, so
													// neighbouring segments read different visualization
													// bands. It is placed 180 below or above the wall
													// line, which is half its ScaleY of 360.
													AnimatedSprite enemy = nextAnimatedSpriteFromArray(enemies);
													if (enemy != null)
													{
														enemy.Color = Color.White;
														enemy.Depth = DEPTH_ENEMIES + Randomizer.NextFloat(-0.09f, 0.09f);
														enemy.EqualizerIndex = (int)tickCounter;
														enemy.FrameIndex = ENEMY_FRAME_INDEX_ARROW;
														enemy.Position = new Vector2(ScreenDimensions.MaxX + 64, (i == 0) ? wallProxyBottom.Position.Y + 180 : wallProxyTop.Position.Y - 180);
														enemy.ProxySprite = wallProxyBottom;
														enemy.Scale = 1f;
														enemy.ScaleX = 64;
														enemy.ScaleY = 360;
														enemy.ScaleMax = enemy.ScaleY;
														enemy.ScaleMin = enemy.Scale;
														enemy.Velocity = new Vector2(difficulty_tunnel_speed, 0);
													}
												}
											}
										}
										
										// Tunnel levels that turn off normal spawning launch
										// circles inside the gap instead, except level 7. On level
										// 4 the chance is 1 in 800 per frame with one player and 1
										// in 533 with two.
										if (!difficulty_spawn_enemies)
										{
											if (Randomizer.Instance.Next((int)(difficulty_enemy_frequency / difficultyMultiplier)) == 0 && level != 7)
											{
												AnimatedSprite enemy = nextAnimatedSpriteFromArray(enemies);
												if (enemy != null)
												{
													// A random number below num_colors picks the colour,
													// so level 4's two colours give only red or lime.
													switch (Randomizer.Instance.Next(difficulty_num_colors))
													{
														case 0:
															enemy.Color = Color.Red;
															break;
														case 1:
															enemy.Color = Color.Lime;
															break;
														case 2:
															enemy.Color = Color.MediumBlue;
															break;
														case 3:
															enemy.Color = Color.Yellow;
															break;
													}
													enemy.Depth = DEPTH_ENEMIES + Randomizer.NextFloat(-0.09f, 0.09f);
													enemy.FrameIndex = ENEMY_FRAME_INDEX_CIRCLE;
													enemy.Position = new Vector2(ScreenDimensions.MaxX + enemy.Width, Randomizer.NextFloat(wallProxyTop.Position.Y + 10, wallProxyBottom.Position.Y - 10));
													enemy.Rotation = Randomizer.NextFloat(-(float)Math.PI, (float)Math.PI);
													enemy.RotationVelocity = Randomizer.NextFloat(-(float)Math.PI, (float)Math.PI);
													enemy.Scale = 0.35f;
													enemy.ScaleMin = enemy.Scale;
													enemy.ScaleMax = Single.PositiveInfinity;
													enemy.Velocity = new Vector2(-500, 0);
													enemy.VelocityMin = new Vector2(Single.NegativeInfinity, Single.NegativeInfinity);
													enemy.VelocityMax = new Vector2(Single.PositiveInfinity, Single.PositiveInfinity);
													// A circle gets a hidden proxy flying straight at
													// -500. The circle starts offset by (17, 50) with
													// extra velocity (-34, -100), and the steering below
													// then pulls it round the proxy. If no proxy is free
													// the circle is released at once.
													if (enemy.FrameIndex == ENEMY_FRAME_INDEX_CIRCLE)
													{
														Sprite proxy = nextSpriteFromArray(enemyProxies);
														if (proxy != null)
														{
															proxy.Position = enemy.Position;
															proxy.Velocity = enemy.Velocity;
															proxy.Visible = false;
															enemy.ProxySprite = proxy;
															enemy.Position = enemy.Position + new Vector2(17, 50);
															enemy.Velocity = enemy.Velocity + new Vector2(-34, -100);
														}
														else
														{
															enemy.Enabled = false;
															enemy.Visible = false;
														}
													}
												}
											}
										}
									}
									
									// Normal spawning. The chance is five times higher while no
									// enemy is visible: with frequency 200 and one player it is 1
									// in 200 per frame with enemies around and 1 in 40 on an empty
									// screen, or 1 in 133 and 1 in 26 with two players.
									if (difficulty_spawn_enemies)
									{
										if (level != 1 || timeUntilNextLevel.TotalSeconds < 55)
										{

											int odds = numVisibleSpritesInArray(enemies) > 0 ? difficulty_enemy_frequency : difficulty_enemy_frequency / 5;
											odds = (int)(odds / difficultyMultiplier);
											if (Randomizer.Instance.Next(odds) == 0)
											{
												AnimatedSprite enemy = nextAnimatedSpriteFromArray(enemies);
												if (enemy != null)
												{
													// The colour mapping depends on the level. On level
													// 2, with two colours, enemies are red or yellow.
													// The default mapping gives level 1 lime only, and
													// with five colours (level 9) gray can appear, which
													// only thru bullets of the same colour could match.
													switch (level)
													{
														case 2:
															switch (Randomizer.Instance.Next(difficulty_num_colors))
														{
															case 2:
																enemy.Color = Color.Lime;
																break;
															case 0:
																enemy.Color = Color.Red;
																break;
															case 3:
																enemy.Color = Color.MediumBlue;
																break;
															case 1:
																enemy.Color = Color.Yellow;
																break;
														}
															break;
														case 3:
															switch (Randomizer.Instance.Next(difficulty_num_colors))
														{
															case 3:
																enemy.Color = Color.Lime;
																break;
															case 0:
																enemy.Color = Color.Red;
																break;
															case 1:
																enemy.Color = Color.MediumBlue;
																break;
															case 2:
																enemy.Color = Color.Yellow;
																break;
														}
															break;
														default:
															switch (Randomizer.Instance.Next(difficulty_num_colors))
														{
															case 0:
																enemy.Color = Color.Lime;
																break;
															case 1:
																enemy.Color = Color.Red;
																break;
															case 2:
																enemy.Color = Color.MediumBlue;
																break;
															case 3:
																enemy.Color = Color.Yellow;
																break;
															case 4:
																enemy.Color = Color.Gray;
																break;
														}
															break;
													}
													enemy.Depth = DEPTH_ENEMIES + Randomizer.NextFloat(-0.09f, 0.09f);
													// The shape depends on the level: squares on level
													// 1, triangles on level 2, squares or triangles on
													// the boss level. Elsewhere gray enemies are
													// triangles and the rest are random among square,
													// triangle and circle.
													switch (level)
													{
														case 1:
															enemy.FrameIndex = ENEMY_FRAME_INDEX_SQUARE;
															break;
														case 2:
															enemy.FrameIndex = ENEMY_FRAME_INDEX_TRIANGLE;
															break;
														case 11:
															enemy.FrameIndex = Randomizer.Instance.Next(0, 2);
															break;
														default:
															if (enemy.Color == Color.Gray)
															{
																enemy.FrameIndex = ENEMY_FRAME_INDEX_TRIANGLE;
															}
															else
															{
																enemy.FrameIndex = Randomizer.Instance.Next(0, 3);
															}
															break;
													}
													// During the boss level enemies come out 100 below
													// the boss's head, and each one triggers a roar and
													// its sound.
													if (!trex.Enabled)
													{
														enemy.Position = new Vector2(ScreenDimensions.MaxX + enemy.Width, (int)ScreenDimensions.MinY + (float)Randomizer.Instance.NextDouble() * ScreenDimensions.Height);
														enemy.Scale = Randomizer.NextFloat(0.35f, 0.75f);
													}
													else
													{
														enemy.Position = trex.HeadPosition + new Vector2(0, 100);
														enemy.Scale = Randomizer.NextFloat(0.35f, 0.5f);
														trex.Roar();
														soundEffectTrex.Play();
													}
													enemy.Rotation = Randomizer.NextFloat(-(float)Math.PI, (float)Math.PI);
													enemy.RotationVelocity = Randomizer.NextFloat(-(float)Math.PI, (float)Math.PI);
													enemy.ScaleMin = enemy.Scale;
													enemy.ScaleMax = Single.PositiveInfinity;
													enemy.Velocity = new Vector2(-200, 0);
													enemy.VelocityMin = new Vector2(Single.NegativeInfinity, Single.NegativeInfinity);
													enemy.VelocityMax = new Vector2(Single.PositiveInfinity, Single.PositiveInfinity);
													if (enemy.FrameIndex == ENEMY_FRAME_INDEX_CIRCLE)
													{
														Sprite proxy = nextSpriteFromArray(enemyProxies);
														if (proxy != null)
														{
															proxy.Position = enemy.Position;
															proxy.Velocity = enemy.Velocity;
															proxy.Visible = false;
															enemy.ProxySprite = proxy;
															enemy.Position = enemy.Position + new Vector2(17, 50);
															enemy.Velocity = enemy.Velocity + new Vector2(-34, -100);
														}
														else
														{
															enemy.Enabled = false;
															enemy.Visible = false;
														}
													}
												}
											}
										}
									}
									
									// Shooters spawn only while fewer than shooters_max are
									// visible, and five times as readily when none are. Level 3's
									// frequency of 300, for example, gives 1 in 60 per frame on an
									// empty screen.
									if (difficulty_shooters_max > 0)
									{

										int odds = (int)(difficulty_shooters_frequency / difficultyMultiplier);
										if (numVisibleSpritesInArray(shooters) == 0)
										{
											odds /= 5;
										}
										if (Randomizer.Instance.Next(odds) == 0 && numVisibleSpritesInArray(shooters) < difficulty_shooters_max)
										{
											ShooterSprite shooter = (ShooterSprite)nextAnimatedSpriteFromArray(shooters);
											if (shooter != null)
											{
												// GirlIndex picks the firing pattern below: 1 fires
												// one aimed shot and 2 fires a five-shot fan. Level
												// 8 uses only the fan, levels 9 and 10 mix both, and
												// other levels use the single shot.
												switch (level)
												{
													case 8:
														shooter.GirlIndex = 2;
														break;
													case 9:
														shooter.GirlIndex = Randomizer.Instance.Next(1, 3);
														break;
													case 10:
														shooter.GirlIndex = Randomizer.Instance.Next(1, 3);
														break;
													default:
														shooter.GirlIndex = 1;
														break;
												}
												// The powerup type (1 wide, 2 rainbow, 3 thru) this
												// shooter drops when it is killed.
												shooter.GuitarFrameIndex = Randomizer.Instance.Next(1, 4);
												if (wallProxyBottom.Enabled)
												{
													shooter.Position = new Vector2(ScreenDimensions.MaxX + shooter.Width, Randomizer.NextFloat(wallProxyTop.Position.Y + 10, wallProxyBottom.Position.Y - 10));
												}
												else
												{
													shooter.Position = new Vector2(ScreenDimensions.MaxX + shooter.Width, (int)ScreenDimensions.MinY + (float)Randomizer.Instance.NextDouble() * ScreenDimensions.Height);
												}
												switch (Randomizer.Instance.Next(difficulty_num_colors))
												{
													case 0:
														shooter.ShotColor = Color.Lime;
														break;
													case 1:
														shooter.ShotColor = Color.Red;
														break;
													case 2:
														shooter.ShotColor = Color.MediumBlue;
														break;
													case 3:
														shooter.ShotColor = Color.Yellow;
														break;
												}
												shooter.SetColor(shooter.ShotColor);
												shooter.SetDepth(DEPTH_ENEMIES + Randomizer.NextFloat(-0.09f, 0.09f));
												shooter.Strength = 20;
												// The shooter's proxy starts 100 to 500 left of the
												// spawn point and within ±100 vertically, so the
												// shooter glides onto the screen. If no proxy is
												// free the shooter is released.
												shooter.ProxySprite = nextSpriteFromArray(enemyProxies);
												if (shooter.ProxySprite != null)
												{
													shooter.ProxySprite.Visible = false;
													shooter.ProxySprite.Position = shooter.Position + new Vector2(Randomizer.NextFloat(-500, -100), Randomizer.NextFloat(-100, 100));
												}
												else
												{
													shooter.Enabled = false;
													shooter.Visible = false;
												}
											}
										}
									}
								}
							}
						}
						
						if (!trexIsEntering)
						{
							foreach (ShooterSprite shooter in shooters)
							{
								// Only fully opaque, living shooters fire, with a 1-in-(frequency
								// / multiplier) chance each frame. A shooter's shots are enemy
								// sprites with the quarter-note frame, so they reuse enemy
								// movement, cleanup and player contact.
								if (shooter.Enabled && shooter.Alpha == 1 && !shooter.IsDead)
								{
									if (Randomizer.Instance.Next((int)(difficulty_shooters_shot_frequency / difficultyMultiplier)) == 0)
									{
										switch (shooter.GirlIndex)
										{
											case 1:
												AnimatedSprite bulletFromShooter = nextAnimatedSpriteFromArray(enemies);
												if (bulletFromShooter != null)
												{
													bulletFromShooter.Color = shooter.ShotColor;
													bulletFromShooter.FrameIndex = ENEMY_FRAME_INDEX_QUARTERNOTE;
													bulletFromShooter.Position = shooter.Position;
													bulletFromShooter.RotationVelocity = 0.5f;
													bulletFromShooter.Scale = 1;
													bulletFromShooter.Velocity = player.Position - bulletFromShooter.Position;
													// The direction to the player is rescaled to exactly
													// shot_speed, and the shooter recoils by half of
													// that velocity.
													bulletFromShooter.Velocity = bulletFromShooter.Velocity * (difficulty_shooters_shot_speed / bulletFromShooter.Velocity.Length());
													shooter.Velocity += -bulletFromShooter.Velocity / 2;
													soundEffectLaser.Play(0.3f, Randomizer.NextFloat(-0.5f, 0.5f), 0);
												}
												break;
												
											case 2:
												// The fan aims at the player offset by -100, -50, 0,
												// 50 and 100 on y. Speed is scaled by (200 - |0.2y|)
												// / 200, which is 0.9 at ±100 and 0.95 at ±50, so
												// the outer shots lag. Only the centre shot causes
												// recoil.
												for (int y = -100; y <= 100; y += 50)
												{
													AnimatedSprite bulletFromShooter1 = nextAnimatedSpriteFromArray(enemies);
													if (bulletFromShooter1 != null)
													{
														bulletFromShooter1.Color = shooter.ShotColor;
														bulletFromShooter1.FrameIndex = ENEMY_FRAME_INDEX_QUARTERNOTE;
														bulletFromShooter1.Position = shooter.Position;
														bulletFromShooter1.RotationVelocity = 0.5f;
														bulletFromShooter1.Scale = 1;
														bulletFromShooter1.Velocity = player.Position + new Vector2(0, y) - bulletFromShooter1.Position;
														bulletFromShooter1.Velocity = bulletFromShooter1.Velocity * (difficulty_shooters_shot_speed / bulletFromShooter1.Velocity.Length());
														bulletFromShooter1.Velocity *= ((200 - Math.Abs(y * 0.2f)) / 200f);
														if (y == 0)
														{
															shooter.Velocity += -bulletFromShooter1.Velocity / 2;
														}
													}
												}
												soundEffectLaser.Play(0.3f, Randomizer.NextFloat(-0.5f, 0.5f), 0);
												break;
										}
									}
								}
							}
							
							// On visualization levels each wall segment pulses with the music. Its
							// band value v sets ScaleY to ScaleMax * (0.75 + 0.25v) and its colour
							// to a gray of v, so v = 0.4 gives 0.85 of full height.
							if (MediaPlayer.IsVisualizationEnabled)
							{
								VisualizationData visualization = new VisualizationData();
								MediaPlayer.GetVisualizationData(visualization);
								foreach (AnimatedSprite enemy in enemies)
								{
									if (enemy.Enabled)
									{
										if (enemy.FrameIndex == ENEMY_FRAME_INDEX_ARROW)
										{
											int index = enemy.EqualizerIndex % visualization.Frequencies.Count;
											enemy.ScaleY = enemy.ScaleMax * (0.75f + ((visualization.Frequencies[index] * 0.25f)));
											float color = visualization.Frequencies[index];
											enemy.Color = new Color(color, color, color);
										}
									}
								}
							}

							// Each circle gains a twentieth of its offset to its proxy every
							// frame, and its speed is capped at twice the level's enemy max speed.
							foreach (AnimatedSprite enemy in enemies)
							{
								if (enemy.Enabled && enemy.FrameIndex == ENEMY_FRAME_INDEX_CIRCLE && enemy.ProxySprite != null)
								{
									enemy.Velocity += new Vector2((enemy.ProxySprite.Position.X - enemy.Position.X) / 20, (enemy.ProxySprite.Position.Y - enemy.Position.Y) / 20);
									if (enemy.Velocity.Length() > difficulty_enemy_maxspeed * 2)
									{
										enemy.Velocity *= (2 * difficulty_enemy_maxspeed / enemy.Velocity.Length());
									}
								}
							}

							// Enemy and bullet collisions: only fully opaque pairs are tested, and
							// a thru bullet skips any enemy already in its record. On a colour
							// match a normal bullet is used up and a thru bullet is recorded.
							// Enemies larger than 0.25 score 10 * (500 - scale * 400), which is
							// 3000 at 0.5, and are queued to split; smaller ones fade and score
							// 5000.
							List<Sprite> enemiesToSplit = new List<Sprite>();
							
							foreach (AnimatedSprite enemy in enemies)
							{
								if (enemy.Enabled && enemy.Alpha == 1)
								{
									BoundingBox enemy_bbox = enemy.BoundingBox;

									foreach (AnimatedSprite bullet in bullets)
									{
										if (bullet.Enabled && bullet.Alpha == 1)
										{
											if (bullet.FrameIndex != 1 || (bullet.FrameIndex == 1 && !enemy.AssociatedSprites.Contains(bullet)))
											{
												BoundingBox bullet_bbox = bullet.BoundingBox;
												
												if (bullet_bbox.Intersects(enemy_bbox))
												{

													if (bullet.Color == enemy.Color)
													{
														if (bullet.FrameIndex == 1)
														{
															enemy.AssociatedSprites.Add(bullet);
														}
														else
														{
															bullet.Enabled = false;
															bullet.Visible = false;
														}

														if (!didPlayExplosionSound)
														{
															didPlayExplosionSound = true;
															soundEffectExplode.Play(0.5f, Randomizer.NextFloat(-0.5f, 0.5f), 0);
														}

														if (enemy.Scale > 0.25)
														{
															score += 10 * (500 - (int)(enemy.Scale * 400));
															
															if (enemiesToSplit.Contains(enemy))
															{
																continue;
															}
															
															// A square first takes half the bullet's velocity so
															// that its pieces carry the impact.
															if (enemy.FrameIndex == ENEMY_FRAME_INDEX_SQUARE)
															{
																enemy.Velocity = bullet.Velocity / 2;
															}

															enemiesToSplit.Add(enemy);
															
															// One hit per enemy per frame; the bullet loop stops
															// here.
															break;
														}
														else
														{
															enemy.FadeOut(TimeSpan.FromSeconds(0.5));
															explode(enemy, 50, 200);
															score += 5000;

															enemy.Velocity = bullet.Velocity;
															break;
														}
													}
													else
													{
														// On a colour mismatch a wall segment swallows the
														// bullet. Against any other enemy a normal bullet
														// bounces back horizontally with a little vertical
														// jitter and fades, while a thru bullet passes on.
														switch ((int)enemy.FrameIndex)
														{
															case ENEMY_FRAME_INDEX_ARROW:
																bullet_bbox = bullet.BoundingBox;
																if (bullet_bbox.Intersects(enemy_bbox))
																{
																	bullet.Enabled = false;
																	bullet.Visible = false;
																}
																break;
															default:
																if (bullet.FrameIndex != 1)
																{
																	bullet.Velocity = new Vector2(-bullet.Velocity.X, bullet.Velocity.Y + (float)(Randomizer.Instance.NextDouble() - 0.5) * 50);
																	bullet.FadeOut(TimeSpan.FromSeconds(1));
																}
																break;
														}
													}
												}
											}
										}
									}
								}
							}
							// Each queued enemy becomes two pieces taken from the pool. A piece
							// starts at the parent's ScaleMin and shrinks toward 0.75 of the
							// parent's scale (0.65 for circles). For example, 0.5 becomes 0.375, a
							// hit there gives about 0.28, and the next hit goes below 0.25, which
							// destroys rather than splits. Pieces inherit the parent's thru-bullet
							// record so the bullet that split the parent does not hit them too.
							foreach (AnimatedSprite enemy in enemiesToSplit)
							{
								for (int i = 0; i < 2; i++)
								{
									AnimatedSprite enemy2 = nextAnimatedSpriteFromArray(enemies);
									if (enemy2 != null)
									{
										enemy2.Alpha = 1;
										// Pieces are made fully opaque at once because collisions
										// are tested only at alpha 1.
										enemy2.AlphaVelocity = 0;
										foreach (AnimatedSprite sprite in enemy.AssociatedSprites)
										{
											enemy2.AssociatedSprites.Add(sprite);
										}
										enemy2.Color = enemy.Color;
										enemy2.Depth = DEPTH_ENEMIES + Randomizer.NextFloat(-0.009f, 0.009f);
										enemy2.FrameIndex = enemy.FrameIndex;
										enemy2.Position = new Vector2(enemy.Position.X, enemy.Position.Y);
										enemy2.ProxySprite = enemy.ProxySprite;
										enemy2.Rotation = enemy.Rotation;
										enemy2.Scale = enemy.ScaleMin;
										enemy2.ScaleMin = enemy.Scale * 0.75f;
										enemy2.ScaleVelocity = -1;
										// Circle pieces share the parent's proxy: one is thrown
										// toward it at twice the offset and the other keeps the
										// parent's velocity. Other pieces fly apart up and down,
										// with x speed growing with distance from mid-screen and
										// acceleration pulling them back toward the middle.
										if (enemy.FrameIndex == ENEMY_FRAME_INDEX_CIRCLE)
										{
											enemy2.ScaleMin = enemy.Scale * 0.65f;
											if (i == 0)
											{
												enemy2.RotationVelocity = -1 * (float)Randomizer.Instance.NextDouble();
												enemy2.Velocity = (enemy.ProxySprite.Position - enemy.Position) * 2;
												enemy2.VelocityMin = new Vector2(Single.NegativeInfinity, Single.NegativeInfinity);
												enemy2.VelocityMax = new Vector2(Single.PositiveInfinity, Single.PositiveInfinity);
											}
											else
											{
												enemy2.RotationVelocity = 1 * (float)Randomizer.Instance.NextDouble();
												enemy2.Velocity = enemy.Velocity;
												enemy2.VelocityMin = new Vector2(Single.NegativeInfinity, Single.NegativeInfinity);
												enemy2.VelocityMax = new Vector2(Single.PositiveInfinity, Single.PositiveInfinity);
											}
										}
										else
										{
											if (i == 0)
											{
												enemy2.RotationVelocity = -1 * (float)Randomizer.Instance.NextDouble();
												enemy2.Velocity = new Vector2(Math.Abs(enemy.Position.Y - ScreenDimensions.MidY) / 2 - 10, -enemy.Height) + enemy.Velocity;
												enemy2.VelocityMin = new Vector2(Math.Min(enemy.Velocity.X, -200), Single.NegativeInfinity);
												enemy2.VelocityMax = new Vector2(Single.PositiveInfinity, 0);
												enemy2.Acceleration = new Vector2(-100, enemy.Height);
											}
											else
											{
												enemy2.RotationVelocity = 1 * (float)Randomizer.Instance.NextDouble();
												enemy2.Velocity = new Vector2(Math.Abs(enemy.Position.Y - ScreenDimensions.MidY) / 2 - 10, enemy.Height) + enemy.Velocity;
												enemy2.VelocityMin = new Vector2(Math.Min(enemy.Velocity.X, -200), 0);
												enemy2.VelocityMax = new Vector2(Single.PositiveInfinity, Single.PositiveInfinity);
												enemy2.Acceleration = new Vector2(-100, -enemy.Height);
											}
										}

										explode(enemy, 10, 50);
									}
								}

								// The parent returns to the pool. Its proxy stays enabled for the
								// pieces and is released later by the proxy cleanup once it leaves
								// the screen.
								enemy.Enabled = false;
								enemy.Visible = false;
								enemy.ProxySprite = null;
							}

							// Without the boss, each shooter's proxy jumps 1 time in 300 to a
							// random spot in the right half, stopping 300 short of the edge, and
							// otherwise wanders by ±10 while kept at or right of MidX.
							if (!trex.Enabled)
							{
								foreach (AnimatedSprite shooter in shooters)
								{
									if (shooter.Enabled && shooter.ProxySprite != null)
									{
										shooter.Color = Color.White;
										if (Randomizer.Instance.Next(300) == 0)
										{
											shooter.ProxySprite.Position = new Vector2(Randomizer.NextFloat(ScreenDimensions.MidX, ScreenDimensions.MaxX - 300), Randomizer.NextFloat((int)ScreenDimensions.MinY + shooter.Height, ScreenDimensions.MaxY - shooter.Height));
										}
										else
										{
											shooter.ProxySprite.Position += new Vector2(Randomizer.NextFloat(-10, 10), Randomizer.NextFloat(-10, 10));
											if (shooter.ProxySprite.Position.X < ScreenDimensions.MidX)
											{
												shooter.ProxySprite.Position = new Vector2(ScreenDimensions.MidX, shooter.ProxySprite.Position.Y);
											}
										}
									}
								}
							}
							
							// Don't let shooter proxy run off screen if there's a wall
							if (wallProxyBottom.Enabled)
							{
								foreach (AnimatedSprite shooter in shooters)
								{
									if (shooter.Enabled && shooter.ProxySprite != null)
									{
										// The clamp keeps one shooter height of margin inside the
										// gap between the wall lines.
										if (shooter.ProxySprite.Position.Y < wallProxyTop.Position.Y + shooter.Height)
										{
											shooter.ProxySprite.Position = new Vector2(shooter.ProxySprite.Position.X, wallProxyTop.Position.Y + shooter.Height);
										}
										if (shooter.ProxySprite.Position.Y > wallProxyBottom.Position.Y - shooter.Height)
										{
											shooter.ProxySprite.Position = new Vector2(shooter.ProxySprite.Position.X, wallProxyBottom.Position.Y - shooter.Height);
										}
									}
								}
							}
							
							// Don't allow shooters to overlap much
							foreach (AnimatedSprite shooter1 in shooters)
							{
								// Two separate passes: proxies closer than one shooter width send
								// shooter1's proxy to a new random spot, and living shooters
								// closer than a width are pushed apart at 1.1 times their offset.
								if (shooter1.Enabled)
								{
									foreach (AnimatedSprite shooter2 in shooters)
									{
										if (shooter2.Enabled && shooter2 != shooter1)
										{
											if ((shooter1.ProxySprite.Position - shooter2.ProxySprite.Position).Length() < shooter1.Width)
											{
												shooter1.ProxySprite.Position = new Vector2(Randomizer.NextFloat(ScreenDimensions.MidX, ScreenDimensions.MaxX - shooter1.Width), Randomizer.NextFloat((int)ScreenDimensions.MinY + shooter1.Height, ScreenDimensions.MaxY - shooter1.Height));
											}
										}
									}
								}
							}
							
							foreach (ShooterSprite shooter1 in shooters)
							{
								if (shooter1.Enabled && !shooter1.IsDead)
								{
									foreach (ShooterSprite shooter2 in shooters)
									{
										if (shooter2.Enabled && !shooter2.IsDead && shooter2 != shooter1)
										{
											if ((shooter1.Position - shooter2.Position).Length() < shooter1.Width)
											{
												shooter1.Velocity = (shooter1.Position - shooter2.Position) * 1.1f;
											}
										}
									}
								}
							}

							foreach (ShooterSprite shooter in shooters)
							{
								if (shooter.Enabled && !shooter.IsDead)
								{
									Vector2 shooterRotationVector = player.Position - shooter.Position;
									shooterRotationVector.Normalize();
									// atan of y/x gives an angle between -π/2 and π/2 whichever
									// side the player is on. The shooter turns toward it at π/60
									// (3°) per frame and snaps within 3°.
									float shooterRotation = (float)Math.Atan(shooterRotationVector.Y / shooterRotationVector.X);
									if (Math.Abs(shooterRotation - shooter.Rotation) < (3f / 180f * Math.PI))
									{
										shooter.Rotation = shooterRotation;
									}
									else
									{
										shooter.Rotation += ((shooterRotation - shooter.Rotation) / Math.Abs(shooterRotation - shooter.Rotation)) * ((float)Math.PI / 60f);
									}
								}
							}

							foreach (ShooterSprite shooter in shooters)
							{
								// Each hit costs a shooter one strength, so a normal shooter (20)
								// takes 20 hits and the boss's shooter (100) takes 100. A thru
								// bullet is recorded so it counts once; a normal bullet is used
								// up. The killing hit scores 10000 and drops the shooter's
								// powerup, which tumbles away.
								if (shooter.Enabled && shooter.Alpha == 1 && !shooter.IsDead)
								{
									foreach (AnimatedSprite bullet in bullets)
									{
										if (bullet.Enabled && bullet.Alpha == 1)
										{
											if (shooter.Enabled && shooter.Alpha == 1 && !shooter.AssociatedSprites.Contains(bullet))
											{
												if (bullet.BoundingBox.Intersects(shooter.BoundingBox))
												{
													if (bullet.FrameIndex == 1)
													{
														shooter.AssociatedSprites.Add(bullet);
													}
													else
													{
														bullet.Enabled = false;
														bullet.Visible = false;
													}
													
													shooter.Strength--;
													
													if (shooter.Strength > 0)
													{
														explode(bullet, 10, 50);
														shooter.Hit();
														shooter.Velocity = bullet.Velocity / 3;
														if (!didPlayExplosionSound) {
															didPlayExplosionSound = true;
															soundEffectExplode.Play(0.5f, Randomizer.NextFloat(-0.5f, 0.5f), 0);
														}
													}
													else
													{
														shooter.Velocity = bullet.Velocity / 2;
														explode2(shooter, 200, 400, 4);
														score += 10000;
														shooter.Kill(bullet);
														if (!didPlayExplosionSound) {
															didPlayExplosionSound = true;
															soundEffectExplode.Play(0.7f, Randomizer.NextFloat(-0.5f, 0.5f), 0);
														}
														
														AnimatedSprite powerupToUse = nextAnimatedSpriteFromArray(powerups);
														if (powerupToUse != null)
														{
															powerupToUse.Alpha = 1;
															powerupToUse.AlphaVelocity = 0;
															powerupToUse.FrameIndex = shooter.GuitarFrameIndex;
															powerupToUse.Acceleration = new Vector2(-150, 40);
															powerupToUse.Position = shooter.Position;
															powerupToUse.RotationVelocity = Randomizer.NextFloat(-2.5f, -1.5f);
															powerupToUse.Velocity = new Vector2(10, -10);
														}
													}
												}
											}
										}
										else
										{
											// Once a bullet is disabled or fading it is removed
											// from the record, so the same pooled bullet can hit
											// this shooter again after it is reused.
											if (shooter.AssociatedSprites.Contains(bullet))
											{
												shooter.AssociatedSprites.Remove(bullet);
											}
										}
									}
								}
							}

							// The boss's hidden target occasionally (1 in 250) jumps to a spot
							// 300–500 px from the right edge. Otherwise it jitters, and it is
							// never let left of MaxX-400 nor above MinY+400.
							if (trexProxySprite.Enabled)
							{
								// The vertical range of the jump runs from 500 below MinY to 200
								// above MaxY.
								if (Randomizer.Instance.Next(250) == 0)
								{
									trexProxySprite.Position = new Vector2(Randomizer.NextFloat(ScreenDimensions.MaxX - 500, ScreenDimensions.MaxX - 300), Randomizer.NextFloat((int)ScreenDimensions.MinY + 500, ScreenDimensions.MaxY - 200));
								}
								else
								{
									trexProxySprite.Position += new Vector2(Randomizer.NextFloat(-10, 10), Randomizer.NextFloat(-10, 10));
									if (trexProxySprite.Position.X < ScreenDimensions.MaxX - 400)
									{
										trexProxySprite.Position = new Vector2(ScreenDimensions.MaxX - 400, trexProxySprite.Position.Y);
									}
									if (trexProxySprite.Position.Y < ScreenDimensions.MinY + 400)
									{
										trexProxySprite.Position = new Vector2(trexProxySprite.Position.X, ScreenDimensions.MinY + 400);
									}
								}
							}

							if (trex.Enabled)
							{
								// The boss aims its head at the player in the same way as the
								// shooters, but slower: π/120 per frame, snapping within 1.5°.
								Vector2 trexRotationVector = player.Position - trex.HeadPosition;
								trexRotationVector.Normalize();
								float trexRotation = (float)Math.Atan(trexRotationVector.Y / trexRotationVector.X);
								if (Math.Abs(trexRotation - trex.Rotation) < (1.5f / 180f * Math.PI))
								{
									trex.Rotation = trexRotation;
								}
								else
								{
									trex.Rotation += ((trexRotation - trex.Rotation) / Math.Abs(trexRotation - trex.Rotation)) * ((float)Math.PI / 120f);
								}
							}

							// About 1 frame in 500, every active shooter, including the one on the
							// boss, switches to a random shot colour, which forces the player to
							// change colour.
							if (trex.Enabled && 0 == Randomizer.Instance.Next(500))
							{
								foreach (ShooterSprite shooter in shooters)
								{
									if (shooter.Enabled)
									{
										switch (Randomizer.Instance.Next(4))
										{
											case 0:
												shooter.ShotColor = Color.Lime;
												break;
											case 1:
												shooter.ShotColor = Color.Red;
												break;
											case 2:
												shooter.ShotColor = Color.MediumBlue;
												break;
											case 3:
												shooter.ShotColor = Color.Yellow;
												break;
										}
									}
								}
							}

							// Boss hits use the same thru-bullet rules as the shooters. Strength
							// drops by exactly one per hit, so each equality test fires once:
							// frequency 300 at 200 left, 200 at 100 left and 100 at 20 left. The
							// bar is rescaled as at construction, so 300 left gives ScaleX 75.
							if (trex.Enabled && trex.Alpha == 1 && !trex.IsDead)
							{
								foreach (AnimatedSprite bullet in bullets)
								{
									if (bullet.Enabled && bullet.Alpha == 1)
									{
										if (!trex.AssociatedSprites.Contains(bullet))
										{
											if (bullet.BoundingBox.Intersects(trex.BoundingBox))
											{
												if (bullet.FrameIndex == 1)
												{
													trex.AssociatedSprites.Add(bullet);
												}
												else
												{
													bullet.Enabled = false;
													bullet.Visible = false;
												}
												
												trex.Strength--;
												if (trex.Strength == BOSS_MAX_STRENGTH - 200)
												{
													difficulty_enemy_frequency = 300;
												}
												if (trex.Strength == BOSS_MAX_STRENGTH - 300)
												{
													difficulty_enemy_frequency = 200;
												}
												if (trex.Strength == 20)
												{
													difficulty_enemy_frequency = 100;
												}
												if (trex.Strength > 0)
												{
													bossStrengthBar.ScaleX = 100 * trex.Strength / BOSS_MAX_STRENGTH;
													bossStrengthBar.Position = new Vector2(ScreenDimensions.MinX + (ScreenDimensions.Width * 0.9f) - 100 + (bossStrengthBar.ScaleX / 2), bossStrengthBar.Position.Y);
													explode(bullet, 10, 50);
													trex.Hit();
													if (!didPlayExplosionSound)
													{
														didPlayExplosionSound = true;
														soundEffectExplode.Play(0.5f, Randomizer.NextFloat(-0.5f, 0.5f), 0);
													}
												}
												else
												{
													// The killing hit clears the bar, kills every
													// enabled shooter for 10000 each, releases all
													// enemies and adds 100000. Setting the timer to zero
													// starts the end-of-level sequence below.
													bossStrengthBar.Enabled = false;
													bossStrengthBar.Visible = false;
													bossStrengthBarBackground.Enabled = false;
													bossStrengthBarBackground.Visible = false;
													bossIcon.Enabled = false;
													bossIcon.Visible = false;
													foreach (ShooterSprite shooter in shooters)
													{
														if (shooter.Enabled)
														{
															shooter.Velocity = bullet.Velocity / 2;
															explode2(shooter, 200, 400, 4);
															score += 10000;
															shooter.Kill(bullet);
														}
													}
													foreach (AnimatedSprite enemy in enemies)
													{
														if (enemy.Enabled)
														{
															enemy.Enabled = false;
															enemy.Visible = false;
														}
													}
													trex.Velocity = bullet.Velocity / 2;
													explode2(trex, 200, 400, 4);
													score += 100000;
													timeUntilNextLevel = TimeSpan.Zero;
													trex.Kill(bullet);
													if (!didPlayExplosionSound)
													{
														didPlayExplosionSound = true;
														soundEffectExplode.Play(0.7f, Randomizer.NextFloat(-0.5f, 0.5f), 0);
													}
												}
											}
										}
									}
									else
									{
										if (trex.AssociatedSprites.Contains(bullet))
										{
											trex.AssociatedSprites.Remove(bullet);
										}
									}
								}
							}
						}

						// A random powerup appears about 1 frame in 600 while at most one is
						// visible, somewhere within the middle 90% of the screen height. Level 1
						// turns rainbow into wide, since that level has only one colour.
						if (Randomizer.Instance.Next(600) == 0 && numVisibleSpritesInArray(powerups) <= 1)
						{
							AnimatedSprite powerup = nextAnimatedSpriteFromArray(powerups);
							if (powerup != null)
							{
								powerup.Alpha = 1;
								powerup.AlphaVelocity = 0;
								powerup.FrameIndex = Randomizer.Instance.Next(1, 4);
								if (level == 1 && powerup.FrameIndex == 2)
								{
									powerup.FrameIndex = 1;
								}
								powerup.Position = new Vector2(ScreenDimensions.MaxX + powerup.Width, Randomizer.NextFloat(ScreenDimensions.MidY - (ScreenDimensions.Height * 0.9f / 2), ScreenDimensions.MidY + (ScreenDimensions.Height * 0.9f / 2)));
								powerup.Rotation = -(float)Math.PI / 2;
								powerup.RotationVelocity = (float)Math.PI / 10;
								powerup.Velocity = new Vector2(-100, 0);
							}
						}

						foreach (AnimatedSprite powerup in powerups)
						{
							if (powerup.Visible)
							{
								// Touching a powerup adds 100 shots of its type and refreshes the
								// guitar frame and HUD at once.
								if (player.BoundingBox.Intersects(powerup.BoundingBox))
								{
									powerup.Enabled = false;
									powerup.Visible = false;
									switch ((int)powerup.FrameIndex)
									{
										case 1:
											powerupShotsRemainingWide += 100;
											break;
										case 2:
											powerupShotsRemainingRainbow += 100;
											break;
										case 3:
											powerupShotsRemainingThru += 100;
											break;
									}
									UpdateGuitarPowerups();
									soundEffectPowerup.Play(0.4f, 0, 0);
								}
							}
						}

						foreach (AnimatedSprite enemy in enemies)
						{
							switch ((int)enemy.FrameIndex)
							{
								case ENEMY_FRAME_INDEX_ARROW:
									break;

								default:
									// Every third tick, each visible enemy except wall segments
									// drops a trail particle in its own colour. A life of 1 to 4
									// sets both the fade rate and the divisor on the particle's
									// velocity, so longer-lived particles drift more slowly.
									if (enemy.Visible && tickCounter % 3 == 0)
									{
										Sprite shrapnel = nextSpriteFromArray(shrapnels);
										if (shrapnel != null)
										{
											shrapnel.Color = enemy.Color;
											shrapnel.Position = enemy.Position + new Vector2(0, Randomizer.NextFloat(-enemy.Height / 3, enemy.Height / 3));
											if (enemy.FrameIndex == ENEMY_FRAME_INDEX_QUARTERNOTE)
											{
												shrapnel.Scale = Randomizer.Instance.Next(1, 5);
											}
											else
											{
												shrapnel.Scale = Randomizer.NextFloat(2.25f, 7.5f);
											}
											float life = Randomizer.NextFloat(1, 4);
											shrapnel.Acceleration = new Vector2(Randomizer.NextFloat(-100, -10), 0);
											shrapnel.AlphaVelocity = -shrapnel.Alpha / life;
											shrapnel.Velocity = enemy.Velocity + new Vector2(-300, shrapnel.Position.Y - enemy.Position.Y);
											shrapnel.Velocity /= life;
										}
									}
									break;
							}
						}

						// Squares home on the player while still to its right, with acceleration
						// equal to the offset times gravity; on level 1, 500 away at 0.07 gives
						// 35. Once past the player they drift left at a constant -100. Speed is
						// capped at max speed, and gray squares get half the acceleration.
						if (difficulty_enemy_gravity > 0)
						{
							foreach (AnimatedSprite enemy in enemies)
							{
								if (enemy.Visible && enemy.Alpha == 1 && enemy.FrameIndex == ENEMY_FRAME_INDEX_SQUARE)
								{
									if (enemy.Position.X > player.Position.X)
									{
										enemy.Acceleration = (player.Position - enemy.Position) * difficulty_enemy_gravity;
									}
									else
									{
										enemy.Acceleration = new Vector2(-100, 0);
									}
									if (enemy.Velocity.Length() > difficulty_enemy_maxspeed)
									{
										enemy.Velocity *= (difficulty_enemy_maxspeed / enemy.Velocity.Length());
									}
									if (enemy.Color == Color.Gray)
									{
										enemy.Acceleration /= 2;
									}
								}
							}
						}

						if (background != null)
						{
							// The background fades out as its right edge reaches the screen edge:
							// alpha = (right edge - MaxX) / (5 * scroll speed). For example, at a
							// scroll of -10 with the edge 25 beyond MaxX, alpha is 0.5.
							if (background.Position.X + (background.Width / 2) + (background.Velocity.X * 5) < (ScreenDimensions.MaxX))
							{
								background.Alpha = (background.Position.X + (background.Width / 2) - ScreenDimensions.MaxX) / (-background.Velocity.X * 5);
							}
						}

						// Level 1's captions are started here once, because the proxy's Enabled
						// flag is set at the same time and Activate clears it for each new
						// session. The captions start 1000 and 1500 beyond the right edge.
						if (level == 1 && !levelTextProxySprite.Enabled)
						{
							levelLabel.FontText = "LEVEL " + level;
							levelLabel.Visible = true;
							levelTextProxySprite.Enabled = true;
							levelTextProxySprite.Position = new Vector2(ScreenDimensions.MaxX + 1000, ((ScreenDimensions.MaxY - ScreenDimensions.MidY) / 2) + ScreenDimensions.MidY);
							levelTextProxySprite.Velocity = new Vector2(-200, 0);

							levelLabel2.FontText = "shoot green!";
							levelLabel2.Visible = true;
							levelText2ProxySprite.Enabled = true;
							levelText2ProxySprite.Position = new Vector2(ScreenDimensions.MaxX + 1500, ScreenDimensions.MidY);
							levelText2ProxySprite.Velocity = new Vector2(-200, 0);
						}

						// After the timer runs out, enemies still waiting off the right edge and
						// not moving left faster than 100 are dropped so the level can end. The
						// end sequence starts only when no enemy or shooter is visible and the
						// boss is disabled.
						if (timeUntilNextLevel <= TimeSpan.Zero)
						{
							foreach (AnimatedSprite enemy in enemies)
							{
								if (enemy.Position.X > ScreenDimensions.MaxX && enemy.Velocity.X >= -100)
								{
									enemy.Enabled = false;
									enemy.Visible = false;
								}
							}

							if (numVisibleSpritesInArray(enemies) == 0 && numVisibleSpritesInArray(shooters) == 0 && !trex.Enabled)
							{
								// On the first frame of the end sequence the chosen gesture
								// starts. MinFrameIndex is set to the gesture's start, which stops
								// firing and aiming; the guitar fades and player two dismounts.
								if (girl.MinFrameIndex == Int32.MinValue)
								{
									if (background != null && background.Alpha == 1)
									{
										background.FadeOut(TimeSpan.FromSeconds(1));
									}
									
									int gestureIndex = getGestureIndexForLevel(level);
									girl_gesture_frame_start = GIRL_FRAMES_GESTURES_START + ((gestureIndex - 1) * 60);

									girl.FrameIndex = girl_gesture_frame_start;
									girl.MinFrameIndex = (int)girl.FrameIndex;
									girl.FrameIndexVelocity = 0.4f;
									girl_arm.Visible = false;
									guitar.FadeOut(TimeSpan.FromSeconds(0.3f));
									guitar.Rotation = 0;
									guitar.RotationVelocity = 0;
									levelLabel.Visible = false;
									player2.Dismount();
								}
								else
								{
									// The rest of the sequence is timed by frame offsets from the
									// gesture start. Each offset is matched by equality on the
									// truncated index, so the animation must not step past a
									// watched frame in one update.
									if ((int)girl.FrameIndex == girl_gesture_frame_start + 26)
									{
										girl.FrameIndexVelocity = 0.3f;
									}

									if ((int)girl.FrameIndex == girl_gesture_frame_start + 27)
									{
										girl.FrameIndexVelocity = 0.2f;
									}
											
									// The !levelLabel.Visible guard lets this run only once while
									// the index sits on frame 28: the first gesture frame hid the
									// label and this block shows it again. levelName still holds
									// the text set when the level just finished began.
									if ((int)girl.FrameIndex == girl_gesture_frame_start + 28 && !levelLabel.Visible)
									{
										level++;
										if (level == BOSS_LEVEL + 1)
										{
											GameOverEnd();
										}
										else
										{
											girl.FrameIndexVelocity = 0.1f;
											levelLabel.FontText = "LEVEL " + level;
											levelLabel.Visible = true;
											levelTextProxySprite.Enabled = true;
											levelTextProxySprite.Position = new Vector2(ScreenDimensions.MaxX + 1000, ((ScreenDimensions.MaxY - ScreenDimensions.MidY) / 2) + ScreenDimensions.MidY);
											levelTextProxySprite.Velocity = new Vector2(-200, 0);

											levelLabel2.FontText = levelName;
											levelLabel2.Visible = true;
											levelText2ProxySprite.Enabled = true;
											levelText2ProxySprite.Position = new Vector2(ScreenDimensions.MaxX + 1500, ScreenDimensions.MidY);
											levelText2ProxySprite.Velocity = new Vector2(-200, 0);
										}
									}

									if ((int)girl.FrameIndex == girl_gesture_frame_start + 29)
									{
										// 0.01 holds the pose nearly still while the captions
										// scroll past.
										girl.FrameIndexVelocity = 0.01f;
									}

									if ((int)girl.FrameIndex == girl_gesture_frame_start + 31)
									{
										girl.FrameIndexVelocity = 0.3f;
									}

									if ((int)girl.FrameIndex == girl_gesture_frame_start + 32)
									{
										// Jumping to .6 with velocity 1 moves the index off frame
										// 32 on the next update, so this block runs once. The
										// index then reaches 59.6, which truncates to 59.
										girl.FrameIndex = girl_gesture_frame_start + 32.6f;
										girl.FrameIndexVelocity = 1f;
										guitar.Enabled = true;
										guitar.Visible = true;
										guitar.FadeIn(TimeSpan.FromSeconds(0.3f));
										player2.Mount();
									}

									if ((int)girl.FrameIndex == girl_gesture_frame_start + 59)
									{
										// The gesture has returned to its starting pose. Normal
										// mode is restored and the next level begins.
										girl.MinFrameIndex = Int32.MinValue;
										girl.MaxFrameIndex = Int32.MaxValue;
										girl.FrameIndexVelocity = 0;
										girl_arm.Visible = true;
										startLevel();
									}
								}
							}
						}

						// Contact is checked only once the board is fully opaque, so the fade-in
						// after each new life acts as a grace period. Any visible enemy counts,
						// including wall segments, shooter shots and enemies still fading out.
						if (board.Alpha == 1)
						{
							bool hit = false;
							foreach (Sprite enemy in enemies)
							{
								if (enemy.Visible)
								{
									BoundingBox enemy_bbox = enemy.BoundingBox;
									if (enemy_bbox.Intersects(player.BoundingBox))
									{
										hit = true;
									}
								}
							}
							if (hit)
							{
								// On death the body plays its dying frames and tumbles, the board
								// and guitar fly off, and the collision body is disabled. Every
								// visible enemy fades, and player two dies with the player or is
								// hidden.
								gameMode = GameModeType.Died;
								girl_arm.Enabled = false;
								girl_arm.Visible = false;
								girl.FrameIndex = GIRL_FRAMES_DIED_START;
								girl.FrameIndexVelocity = 1f;
								girl.Acceleration = new Vector2(-400, 70);
								girl.Velocity = new Vector2(-150, 10);
								board.Acceleration = new Vector2(-40, 100);
								board.RotationVelocity = Randomizer.NextFloat(-1, -0.5f);
								board.Velocity = new Vector2(10, -130);
								guitar.Velocity = new Vector2(10, -10);
								guitar.Acceleration = new Vector2(-150, 40);
								guitar.RotationVelocity = Randomizer.NextFloat(-2.5f, -1.5f);
								player.Enabled = false;
								soundEffectGirlDied.Play(1f, Randomizer.NextFloat(0, 0.3f), 0);
								
								foreach (Sprite enemy in enemies)
								{
									if (enemy.Visible)
									{
										enemy.FadeOut(TimeSpan.FromSeconds(0.75));
									}
								}

								if (LogicalGamer.NumPlayers == 2)
								{
									player2.Kill();
								}
								else
								{
									player2.Enabled = false;
									player2.Visible = false;
								}
							}
						}

						foreach (Sprite bullet in bullets)
						{
							if (bullet.Enabled)
							{
								// Bullets are released past the right edge or above or below the
								// screen; they are not checked at the left edge.
								if (bullet.Position.X > ScreenDimensions.MaxX || bullet.Position.Y < ScreenDimensions.MinY || bullet.Position.Y > ScreenDimensions.MaxY)
								{
									bullet.Enabled = false;
									bullet.Visible = false;
								}
							}
						}

						foreach (Sprite enemy in enemies)
						{
							if (enemy.Enabled)
							{
								// Released only once the sprite is fully past the left edge, or
								// more than its own height beyond the top or bottom.
								if (enemy.Position.X + enemy.Width < ScreenDimensions.MinX || enemy.Position.Y + enemy.Height < ScreenDimensions.MinY || enemy.Position.Y - enemy.Height > ScreenDimensions.MaxY)
								{
									enemy.Enabled = false;
									enemy.Visible = false;
								}
							}
						}

						foreach (AnimatedSprite shooter in shooters)
						{
							if (shooter.Enabled)
							{
								if (shooter.Position.X + shooter.Width < ScreenDimensions.MinX || shooter.Position.Y + shooter.Height < ScreenDimensions.MinY || shooter.Position.Y - shooter.Height > ScreenDimensions.MaxY)
								{
									shooter.Enabled = false;
									shooter.Visible = false;
									// Its proxy never leaves the right half, so it goes back to the pool here.
									shooter.ProxySprite.Enabled = false;
								}
							}
						}

						foreach (Sprite enemyProxy in enemyProxies)
						{
							if (enemyProxy.Enabled)
							{
								// Proxies get 500 extra beyond the left edge because circles trail
								// behind them and still need their target while on screen.
								if (enemyProxy.Position.X + enemyProxy.Width < ScreenDimensions.MinX - 500 || enemyProxy.Position.Y + enemyProxy.Height < ScreenDimensions.MinY || enemyProxy.Position.Y - enemyProxy.Height > ScreenDimensions.MaxY)
								{
									enemyProxy.Enabled = false;
									enemyProxy.Visible = false;
								}
							}
						}

						foreach (Sprite powerup in powerups)
						{
							if (powerup.Enabled)
							{
								if (powerup.Position.X + powerup.Width < ScreenDimensions.MinX || powerup.Position.Y + powerup.Height < ScreenDimensions.MinY || powerup.Position.Y - powerup.Height > ScreenDimensions.MaxY)
								{
									powerup.Enabled = false;
									powerup.Visible = false;
								}
							}
						}

						// The player body is kept at least one player height inside the top and
						// bottom edges.
						if (player.Position.Y < ScreenDimensions.MinY + player.Height)
						{
							player.Position = new Vector2(player.Position.X, ScreenDimensions.MinY + player.Height);
						}
						else if (player.Position.Y > ScreenDimensions.MaxY - player.Height)
						{
							player.Position = new Vector2(player.Position.X, ScreenDimensions.MaxY - player.Height);
						}

						// Make them match
						
						int girlFrameIndex = (int)((player.Rotation / (Math.PI / 2) + 1) * 15);
						if (girlFrameIndex < 0)
						{
							girlFrameIndex = 0;
						}
						else if (girlFrameIndex > 29)
						{
							girlFrameIndex = 29;
						}
						girlFrameIndex = 29 - girlFrameIndex;
						
						if (girl.MinFrameIndex == Int32.MinValue && girl_arm.Visible)
						{
							girl.FrameIndex = girlFrameIndex;
							// Aiming level (frame 14) plays the 60 blowing frames in a loop from
							// frame 75; any other aim resets the loop.
							if (girl.FrameIndex == 14)
							{
								girl.FrameIndex = (girlSkirtFrameCounter++ % 60) + GIRL_FRAMES_BLOWING_START;
							}
							else
							{
								girlSkirtFrameCounter = 0;
							}
							girl_arm.FrameIndex = girlFrameIndex;
						}

						girl.Position = player.Position;
						girl_arm.Position = girl.Position;

						guitar.Position = player.Position + new Vector2(25, 0);
						if (girl.MinFrameIndex == Int32.MinValue)
						{
							guitar.Rotation = player.Rotation;
						}
						// When aiming upward the guitar moves by sin(rotation) times 20 on x and
						// 30 on y, up to 20 left and 30 up at -π/2.
						if (player.Rotation < 0)
						{
							guitar.Position = guitar.Position + new Vector2((float)Math.Sin(player.Rotation) * 20, (float)Math.Sin(player.Rotation) * 30);
						}
						board.Position = girl.Position + new Vector2(15, 140);
						// The board tilts by asin(vy / 2000), so the ±200 recoil clamp gives at
						// most about ±0.1 rad.
						board.Rotation = (float)Math.Asin(player.Velocity.Y / 200 / 10);

						if (player2.Enabled)
						{
							int xDiff;
							if (Player1InNormalMode)
							{
								// Player two's x offset follows the lean: -15 - 2 * (frame - 15),
								// which is -13 at frame 14, -43 at 29 and 15 at 0.
								xDiff = -15 - ((girlFrameIndex - 15) * 2);
							}
							else
							{
								xDiff = 0;
							}
							player2.GuitarFrameIndex = guitar.FrameIndex;
							player2.Position = player.Position + new Vector2(xDiff, 0);
						}

						if (levelTextProxySprite.Enabled)
						{
							// Caption speed is twice the distance from the screen centre plus 100,
							// so a caption 500 out moves at 1100, slows to 100 as it passes the
							// centre, then speeds away. The second caption centres 200 right of
							// mid.
							levelTextProxySprite.Velocity = new Vector2(-(Math.Abs(ScreenDimensions.MidX - levelTextProxySprite.Position.X) * 2) - 100, 0);
							levelLabel.fontPosition = levelTextProxySprite.Position;
						}
						if (levelText2ProxySprite.Enabled)
						{
							levelText2ProxySprite.Velocity = new Vector2(-(Math.Abs(ScreenDimensions.MidX + 200 - levelText2ProxySprite.Position.X) * 2) - 100, 0);
							levelLabel2.fontPosition = levelText2ProxySprite.Position;
						}

						// The extra life appears about 1 frame in 1000 while this level still has
						// one to give. Picking it up uses one, so a level gives at most
						// extraLifeCountForLevel.
						if (!extraLife.Enabled && extraLifeCountForLevel > 0 && Randomizer.Instance.Next(1000) == 0)
						{
							extraLife.Enabled = true;
							extraLife.Visible = true;
							extraLife.Position = new Vector2(ScreenDimensions.MaxX + extraLife.Width, Randomizer.NextFloat(ScreenDimensions.MidY - 200, ScreenDimensions.MidY + 200));
							extraLife.Velocity = new Vector2(-100, 0);
						}
						if (extraLife.Enabled)
						{
							if (extraLife.BoundingBox.Intersects(player.BoundingBox))
							{
								ExtraLife();
								extraLife.Enabled = false;
								extraLife.Visible = false;
								extraLifeCountForLevel--;
								soundEffectPowerup.Play(0.4f, 0, 0);
							}
						}
						
						#endregion
						break;

					case GameModeType.Died:
						#region Game mode: died
						
						// Dying frames advance by 1 from frame 30, so they land exactly on 59,
						// where the speed halves. Steps of 0.5 then land exactly on 74, where the
						// animation stops. The next life starts once the falling body passes below
						// the screen.
						if (girl.FrameIndex == GIRL_FRAMES_DIED_END - 15)
						{
							girl.FrameIndexVelocity = 0.5f;
						}
						if (girl.FrameIndex == GIRL_FRAMES_DIED_END)
						{
							girl.FrameIndexVelocity = 0f;
						}
						if (girl.Position.Y > ScreenDimensions.MaxY)
						{
							startLife();
						}
						
						#endregion

						break;

					case GameModeType.GameOver:
						#region Game mode: game over

						// After the 3-second lockout, a new press of A, B, X or Y on player one's
						// pad ends the session. The latches ignore a button that was already held.
						if (timeUntilNextLevel < TimeSpan.Zero)
						{
							bool buttonA = false, buttonB = false, buttonX = false, buttonY = false;
							if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)).Buttons.A == ButtonState.Pressed)
							{
								if (!buttonAPressed)
								{
									buttonAPressed = true;
									buttonA = true;
								}
							}
							else
							{
								buttonAPressed = false;
							}
							if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)).Buttons.B == ButtonState.Pressed)
							{
								if (!buttonBPressed)
								{
									buttonBPressed = true;
									buttonB = true;
								}
							}
							else
							{
								buttonBPressed = false;
							}
							if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)).Buttons.X == ButtonState.Pressed)
							{
								if (!buttonXPressed)
								{
									buttonXPressed = true;
									buttonX = true;
								}
							}
							else
							{
								buttonXPressed = false;
							}
							if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)).Buttons.Y == ButtonState.Pressed)
							{
								if (!buttonYPressed)
								{
									buttonYPressed = true;
									buttonY = true;
								}
							}
							else
							{
								buttonYPressed = false;
							}

							if (buttonA || buttonB || buttonX || buttonY)
							{
								Deactivate();
							}
						}

						// The music fades by 0.01 per update, about 80 updates from 0.8, and is
						// then stopped.
						if (MediaPlayer.GameHasControl)
						{
							if (MediaPlayer.Volume > 0)
							{
								MediaPlayer.Volume -= 0.01f;
							}
							else if (MediaPlayer.State == MediaState.Playing)
							{
								MediaPlayer.Stop();
							}
						}
						
						#endregion
						break;
						
					case GameModeType.TheEnd:
						#region Game mode: the end
						
						// Once the 3 seconds are up, DidReachEnding is set before the screen
						// deactivates. Until then the body keeps easing to rest with the same
						// spring as in play.
						if (timeUntilNextLevel <= TimeSpan.Zero)
						{
							DidReachEnding = true;
							Deactivate();
						}

						player.Acceleration = new Vector2(player.Velocity.X * -1, player.Velocity.Y * -2);
						player.Velocity += (new Vector2((GUITAR_POSITION_X - player.Position.X) / 5, (ScreenDimensions.MidY - player.Position.Y) / 20));
						
						girl.Position = player.Position;
						
						board.Position = girl.Position + new Vector2(15, 140);
						board.Rotation = (float)Math.Asin(player.Velocity.Y / 200 / 10);
						
						if (player2.Enabled)
						{
							player2.Position = player.Position;
						}

						if (MediaPlayer.GameHasControl)
						{
							if (MediaPlayer.Volume > 0)
							{
								MediaPlayer.Volume -= 0.01f;
							}
							else if (MediaPlayer.State == MediaState.Playing)
							{
								MediaPlayer.Stop();
							}
						}
						
						#endregion
						break;
				}
				
				// One star is tried every fifth frame or so, in every mode except the ending. With
				// a negative minimum it starts at the right edge: on level 1 its speed is -100
				// plus a random share of -400, and ScaleX is 4 * speed / enemy max speed, so -300
				// gives 6. Speeds slower than 100 are raised to 100 after ScaleX is set. Level
				// 11's positive values send stars rightward from the left edge.
				if (gameMode != GameModeType.TheEnd && Randomizer.Instance.Next(5) == 0)
				{
					Sprite star = nextSpriteFromArray(stars);
					if (star != null)
					{
						if (difficulty_stars_minspeed < 0)
						{
							star.Position = new Vector2(ScreenDimensions.MaxX + star.Width, (int)ScreenDimensions.MinY + (float)Randomizer.Instance.NextDouble() * ScreenDimensions.Height);
							star.Velocity = new Vector2((float)Randomizer.Instance.NextDouble() * difficulty_stars_maxspeed + difficulty_stars_minspeed, 0);
							star.ScaleX = 4 * -star.Velocity.X / difficulty_enemy_maxspeed;
							star.ScaleY = 2;
							if (star.Velocity.X >= -100)
							{
								star.Velocity = new Vector2(-100, 0);
							}
						}
						else
						{
							star.Position = new Vector2(ScreenDimensions.MinX - star.Width, (int)ScreenDimensions.MinY + (float)Randomizer.Instance.NextDouble() * ScreenDimensions.Height);
							star.Velocity = new Vector2((float)Randomizer.Instance.NextDouble() * difficulty_stars_maxspeed + difficulty_stars_minspeed, 0);
							star.ScaleX = 4 * star.Velocity.X / difficulty_enemy_maxspeed;
							star.ScaleY = 2;
							if (star.Velocity.X <= 100)
							{
								star.Velocity = new Vector2(100, 0);
							}
						}
					}
				}
				
				foreach (Sprite star in stars)
				{
					if (star.Enabled)
					{
						// Stars are released at the edge they are heading toward.
						if (star.Velocity.X < 0)
						{
							if (star.Position.X < ScreenDimensions.MinX || star.Position.Y < ScreenDimensions.MinY || star.Position.Y > ScreenDimensions.MaxY)
							{
								star.Enabled = false;
								star.Visible = false;
							}
						}
						else
						{
							if (star.Position.X > ScreenDimensions.MaxX || star.Position.Y < ScreenDimensions.MinY || star.Position.Y > ScreenDimensions.MaxY)
							{
								star.Enabled = false;
								star.Visible = false;
							}
						}
					}
				}
				
				// After its entry the boss gains a tenth of its x gap and a twentieth of its y gap
				// to its proxy each frame, is never allowed left of MaxX - 400, and is damped at
				// twice its velocity.
				if (trex.Enabled && trexDidAppear)
				{
					trex.Velocity += new Vector2((trexProxySprite.Position.X - trex.Position.X) / 10, (trexProxySprite.Position.Y - trex.Position.Y) / 20);
					if (trex.Position.X < ScreenDimensions.MaxX - 400)
					{
						trex.Position = new Vector2(ScreenDimensions.MaxX - 400, trex.Position.Y);
					}
				}

				if (trex.Enabled)
				{
					trex.Acceleration = new Vector2(trex.Velocity.X * -2, trex.Velocity.Y * -2);
				}

				// While the boss exists, every active shooter's proxy sits on the boss's shooter
				// mount and the shooter is moved straight there. Otherwise shooters spring toward
				// their proxies at a twentieth of the gap per frame.
				if (trex.Enabled)
				{
					foreach (ShooterSprite shooter in shooters)
					{
						if (shooter.Enabled && shooter.ProxySprite != null)
						{
							shooter.Color = Color.White;
							shooter.ProxySprite.Position = trex.ShooterPosition;
						}
					}
				}

				if (!trex.Enabled)
				{
					foreach (ShooterSprite shooter in shooters)
					{
						if (shooter.Enabled && shooter.ProxySprite != null && !shooter.IsDead)
						{
							shooter.Velocity += new Vector2((shooter.ProxySprite.Position.X - shooter.Position.X) / 20, (shooter.ProxySprite.Position.Y - shooter.Position.Y) / 20);
						}
					}
				}
				else
				{
					foreach (ShooterSprite shooter in shooters)
					{
						if (shooter.Enabled && shooter.ProxySprite != null && !shooter.IsDead)
						{
							shooter.Position = shooter.ProxySprite.Position;
						}
					}
				}
				// The damping also lets shooter recoil and the separation pushes die away.
				foreach (ShooterSprite shooter in shooters)
				{
					if (shooter.Enabled && !shooter.IsDead)
					{
						shooter.Acceleration = new Vector2(shooter.Velocity.X * -2, shooter.Velocity.Y * -2);
					}
				}

				if (extraLife.Enabled)
				{
					if (extraLife.Position.X + (extraLife.Width / 2) < ScreenDimensions.MinX)
					{
						extraLife.Enabled = false;
						extraLife.Visible = false;
					}
				}
				
				// Only enabled components are updated, in list order. This applies the velocities
				// and accelerations set above, so the collision tests in the next frame see the
				// resulting positions.
				foreach (Sprite component in components)
				{
					if (component.Enabled)
					{
						component.Update(gameTime);
					}
				}

				// Label text is rebuilt only when a value changes, and the high score follows the
				// score live during play.
				if (score != score_previous)
				{
					scoreLabel.FontText = score.ToString();
					score_previous = score;
					if (score > highScore)
					{
						highScore = score;
					}
				}
				if (highScore != highScore_previous)
				{
					highScoreLabel.FontText = "HI " + highScore.ToString();
					highScore_previous = highScore;
				}

				base.Update(gameTime);
			}
		}

		/// <summary>
		/// Turns the three shot counters into a guitar frame (0 to 7, as described at the guitar
		/// field) and assigns HUD slots in the order wide, thru, rainbow. The number of visible
		/// icons equals the number of active powerups: icon 0 for any, icon 1 for frames above 3
		/// and icon 2 only for frame 7. For example, thru plus rainbow gives frame 6, with thru in
		/// slot 0 and rainbow in slot 1.
		/// </summary>
		private void UpdateGuitarPowerups()
		{
			guitarFrameIndexPrevious = (int)guitar.FrameIndex;

			int base_frame_index = 0;
			int num_powerups = 0;
			if (powerupShotsRemainingWide > 0)
			{
				powerupIndices[0] = num_powerups++;
				powerupIcons[powerupIndices[0]].FrameIndex = 1;
				powerupLabels[powerupIndices[0]].FontText = powerupShotsRemainingWide.ToString();
				if (powerupShotsRemainingThru > 0)
				{
					powerupIndices[2] = num_powerups++;
					powerupIcons[powerupIndices[2]].FrameIndex = 3;
					powerupLabels[powerupIndices[2]].FontText = powerupShotsRemainingThru.ToString();
					if (powerupShotsRemainingRainbow > 0)
					{
						base_frame_index = 7;
						powerupIndices[1] = num_powerups++;
						powerupIcons[powerupIndices[1]].FrameIndex = 2;
						powerupLabels[powerupIndices[1]].FontText = powerupShotsRemainingRainbow.ToString();
					}
					else
					{
						base_frame_index = 4;
					}
				}
				else
				{
					if (powerupShotsRemainingRainbow > 0)
					{
						base_frame_index = 5;
						powerupIndices[1] = num_powerups++;
						powerupIcons[powerupIndices[1]].FrameIndex = 2;
						powerupLabels[powerupIndices[1]].FontText = powerupShotsRemainingRainbow.ToString();
					}
					else
					{
						base_frame_index = 1;
					}
				}
			}
			else
			{
				if (powerupShotsRemainingThru > 0)
				{
					powerupIndices[2] = num_powerups++;
					powerupIcons[powerupIndices[2]].FrameIndex = 3;
					powerupLabels[powerupIndices[2]].FontText = powerupShotsRemainingThru.ToString();
					if (powerupShotsRemainingRainbow > 0)
					{
						base_frame_index = 6;
						powerupIndices[1] = num_powerups++;
						powerupIcons[powerupIndices[1]].FrameIndex = 2;
						powerupLabels[powerupIndices[1]].FontText = powerupShotsRemainingRainbow.ToString();
					}
					else
					{
						base_frame_index = 3;
					}
				}
				else
				{
					if (powerupShotsRemainingRainbow > 0)
					{
						base_frame_index = 2;
						powerupIndices[1] = num_powerups++;
						powerupIcons[powerupIndices[1]].FrameIndex = 2;
						powerupLabels[powerupIndices[1]].FontText = powerupShotsRemainingRainbow.ToString();
					}
					else
					{
						base_frame_index = 0;
					}
				}
			}

			guitar.FrameIndex = base_frame_index;
			if (LogicalGamer.NumPlayers == 2)
			{
				// Player two's guitar shows the same combination, because both players fire
				// whatever player one's guitar frame selects.
				player2.GuitarFrameIndex = base_frame_index;
			}
			
			powerupIcons[2].Visible = (base_frame_index == 7);
			powerupIcons[1].Visible = (base_frame_index > 3);
			powerupIcons[0].Visible = (base_frame_index > 0);
			for (int i = 0; i < 3; i++)
			{
				powerupLabels[i].Visible = powerupIcons[i].Visible;
			}
		}

		//
		// related to GameMode
		//
		private enum GameModeType
		{
			/// <summary>
			/// Playing runs spawning, firing, collisions and level advance; Died plays the death
			/// until the body falls off screen; GameOver waits for a button press; TheEnd waits out
			/// the final timer before deactivating.
			/// </summary>
			Playing,
			Died,
			GameOver,
			TheEnd,
		}
	}
}
