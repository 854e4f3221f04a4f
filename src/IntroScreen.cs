/*
 * Runs a timed intro sequence while the rest of the game loads in the background. On its first
 * Update it queues the game's DelayLoad on a thread pool worker. It then advances a scene index
 * each time elapsed time passes the next entry in sceneTimes, and each scene sets visibility,
 * velocities and text on the title sprites, labels, fader and multiplayer sprites. The screen
 * disables itself only after the worker has signalled its event and the final scene has begun.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace RighteousAxe
{
	class IntroScreen : Sprite
	{
		static float		DEPTH_LOADING_LABEL = 0;
		static float		DEPTH_TITLE_TEXT = 0.4f;
		static float		DEPTH_TITLE_BACKGROUND = 0.9f;

		bool				didBackgroundInitialize;
		/// <summary>
		/// Set by DoWork once DelayLoad returns; Update polls it without blocking to decide when
		/// the intro may end.
		/// </summary>
		ManualResetEvent	backgroundInitializeExit = new ManualResetEvent(false);
		List<string>		texturesToLoad = new List<string>();
		TextHelper			centerLabel;
		int					framesDrawn;
		Song	 			introSong;
		Texture2D			texture_instructions;
		Texture2D			texture_instructions2;
		Texture2D			texture_instructions3;
		public bool			DidDraw						{ get { return framesDrawn > 0; } }
		/// <summary>
		/// Scene start times in seconds, filled by Initialize; sceneIndex names the threshold that
		/// must be passed next.
		/// </summary>
		List<int>			sceneTimes					= new List<int>();
		TimeSpan			timeSinceBoot;
		Sprite				titleText;
		TextHelper			loadingLabel;
		int					sceneIndex;
		ScreenFader			screenFader;
		Sprite				titleBackground;
		Sprite				titleGirl;
		TextHelper			titleLabel;
		Vector2				titleLabelPosition;
		Vector2				titleTextPosition;
		List<Sprite>		multiplayerSprites			= new List<Sprite>();
		ContentManager		contentManager				= null;

		public IntroScreen(MyGame game) : base(game, "intro")
		{
			Alpha							= 0;
			Depth							= 0.9f;
			Position						= new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY);
			ShouldDisableAutomatically		= false;

			// A separate ContentManager holds the three instruction textures, so UnLoad can drop
			// them while assets loaded through Game.Content stay loaded.
			contentManager					= new ContentManager(Game.Services, "Content");

			titleText						= new Sprite(Game, "title_text");
			titleText.Position				= new Vector2(ScreenDimensions.MaxX - ScreenDimensions.Width * 0.1f - 118, ScreenDimensions.MinY + ScreenDimensions.Height * 0.1f + 53);
			titleText.Scale					= 0.3f;
			titleText.Depth					= DEPTH_LOADING_LABEL;
			titleText.Visible				= false;
			// Saved so Update can shake titleText around this fixed point each frame rather than
			// letting it drift.
			titleTextPosition				= titleText.Position;
			components.Add(titleText);

			titleBackground					= new Sprite(Game, "title_background");
			titleBackground.Depth			= DEPTH_TITLE_BACKGROUND;
			titleBackground.Position		= new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY);
			titleBackground.Scale			= 2;
			titleBackground.Visible			= false;
			components.Add(titleBackground);

			titleGirl						= new Sprite(Game, "alt_title_girl");
			titleGirl.Depth					= DEPTH_TITLE_TEXT;
			titleGirl.Position				= new Vector2(900, 700);
			titleGirl.Scale					= 1.5f;
			titleGirl.Visible				= false;
			components.Add(titleGirl);

			screenFader						= new ScreenFader(Game);
			screenFader.Depth				= 0.1f;
			screenFader.FadeOut(2);
			components.Add(screenFader);

			// Four centred, fully transparent sprites; scenes 11 to 16 move and fade them by index
			// 0 to 3.
			for (int multiplayerSpriteIndex=1; multiplayerSpriteIndex<=4; multiplayerSpriteIndex++)
			{
				Sprite sprite				= new Sprite(Game, "instructions3_" + multiplayerSpriteIndex);
				sprite.Position				= new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY);
				sprite.Alpha				= 0;
				multiplayerSprites.Add(sprite);
				components.Add(sprite);
			}
		}

		public override void Initialize()
		{
			sceneIndex		= 0;
			sceneTimes.Add(5);
			sceneTimes.Add(8);
			sceneTimes.Add(12);
			sceneTimes.Add(15);
			sceneTimes.Add(16);
			sceneTimes.Add(18);
			sceneTimes.Add(31);
			sceneTimes.Add(32);
			sceneTimes.Add(34);
			sceneTimes.Add(48);
			sceneTimes.Add(49);
			sceneTimes.Add(50);
			sceneTimes.Add(51);
			sceneTimes.Add(52);
			sceneTimes.Add(53);
			sceneTimes.Add(60);
			// Sentinel threshold: once sceneIndex reaches 16 it is never passed, so the index
			// cannot run past the list and case 16 stays the last scene. For example, just after
			// 60 s index 15 advances to 16 and stays there.
			sceneTimes.Add(Int32.MaxValue);
			timeSinceBoot	= TimeSpan.Zero;
			base.Initialize();
		}

		private void DoWork(object state)
		{
			MyGame myGame	= (MyGame)Game;
			// Runs on a thread pool thread, so DelayLoad proceeds alongside the Update and Draw
			// calls made on the game thread.
			myGame.DelayLoad();
			backgroundInitializeExit.Set();
		}

		protected override void LoadContent()
		{
			SpriteFont titleFont		= Game.Content.Load<SpriteFont>("ScoreFont");
			SpriteFont regularFont		= Game.Content.Load<SpriteFont>("RegularFont");

			texture_instructions		= contentManager.Load<Texture2D>("instructions");
			texture_instructions2		= contentManager.Load<Texture2D>("instructions2");
			texture_instructions3		= contentManager.Load<Texture2D>("instructions3");
			introSong					= Game.Content.Load<Song>("AE_036AP-01_GARAGE_5");

			loadingLabel				= new TextHelper(regularFont, "loading", titleText.Position + new Vector2(-30, 48), TextAlignment.TopLeft, 1, Color.White);
			loadingLabel.Depth			= DEPTH_LOADING_LABEL;
			loadingLabel.Visible		= false;

			titleLabel					= new TextHelper(titleFont, "", new Vector2(ScreenDimensions.MinX + ScreenDimensions.Width * 0.1f, ScreenDimensions.MinY + ScreenDimensions.Height * 0.1f + 50), TextAlignment.TopLeft, 1, Color.White);
			titleLabel.Depth			= DEPTH_TITLE_TEXT;
			titleLabel.Visible			= false;
			titleLabelPosition			= titleLabel.fontPosition;

			centerLabel					= new TextHelper(regularFont, "Copyright 2011 Example Studio LLC", new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY), TextAlignment.MiddleCenter, 1, Color.White);
			centerLabel.Depth			= DEPTH_TITLE_TEXT;
			centerLabel.Visible			= true;

			base.LoadContent();
		}

		public override void Draw(GameTime gameTime)
		{
			// Labels are drawn through the game's shared spriteBatch before base.Draw draws this
			// sprite and its child components.
			SpriteBatch spriteBatch		= ((MyGame)Game).spriteBatch;

			loadingLabel.Draw(spriteBatch);
			titleLabel.Draw(spriteBatch);
			centerLabel.Draw(spriteBatch);

			base.Draw(gameTime);

			// DidDraw becomes true after the first frame, and the loading dots are paced by this
			// count.
			framesDrawn++;
		}

		public void UnLoad()
		{
			contentManager.Unload();
		}

		public override void Update(GameTime gameTime)
		{
			// The flag makes sure the background load is queued only once, on the first Update.
			if (!didBackgroundInitialize)
			{
				didBackgroundInitialize = true;
				ThreadPool.QueueUserWorkItem(new WaitCallback(DoWork));
			}

			// At most one scene advances per Update, so if a long frame crosses two thresholds the
			// second is taken on the next frame. The check uses the time before this frame's
			// elapsed time is added at the end.
			if (timeSinceBoot > TimeSpan.FromSeconds(sceneTimes[sceneIndex]))
			{
				sceneIndex++;
				switch (sceneIndex)
				{
				case 1:
					screenFader.FadeIn(2);
					MediaPlayer.Volume		= 0.4f;
					// Volume is set either way, but the song starts only when the game has control
					// of the media player, so music the user is already playing is left alone.
					if (MediaPlayer.GameHasControl)
					{
                        MediaPlayer.IsRepeating  = false;
						MediaPlayer.Play(introSong);
					}
					break;
				case 2:
					centerLabel.Visible		= false;
					screenFader.FadeOut(2);
					titleBackground.Visible	= true;
					titleBackground.ScaleVelocity	= 0.2f;
					titleGirl.Visible		= true;
					titleGirl.ScaleVelocity	= -0.1f;
					titleGirl.Velocity		= new Vector2(-20,-50);
					break;
				case 3:
					AlphaVelocity			= 5;
					titleBackground.AlphaVelocity	= -2;
					titleBackground.ScaleVelocity	= 4;
					titleGirl.AlphaVelocity		= -1;
					titleGirl.ScaleVelocity	= 4;
					titleGirl.Velocity		= new Vector2(300, 500);
					break;
				case 4:
					screenFader.FadeIn(0.5f);
					break;
				case 5:
					screenFader.FadeOut(2);

					titleText.Enabled		= true;
					titleText.Visible		= true;
					titleText.FadeIn(TimeSpan.FromSeconds(1));
					loadingLabel.Visible	= true;
					titleLabel.FontText		= "RIGHTEOUS CONTROLS\nGamepad or guitar... your choice!";
					titleLabel.RecalculateMetrics();
					titleLabel.Visible		= true;

					// From here the screen's own sprite shows an instruction card. It starts
					// transparent at scale 0.4 and grows quickly; the next scene slows growth to
					// 1/120, and the one after fades and zooms it away. Scenes 8 to 10 repeat this
					// with the second card.
					Position				= new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY + 50);
					texture					= texture_instructions;
					Alpha					= 0;
					AlphaVelocity			= 0.5f;
					Scale					= 0.4f;
					ScaleVelocity			= 0.25f;
					break;
				case 6:
					ScaleVelocity			= 1 / 120.0f;
					break;
				case 7:
					titleLabel.Visible		= false;
					AlphaVelocity			= -2;
					ScaleVelocity			= 4;
					break;
				case 8:
					screenFader.FadeOut(2);

					titleLabel.FontText		= "RIGHTEOUS GUITARS\nDoes your controller have what it takes?";
					titleLabel.RecalculateMetrics();
					titleLabel.Visible		= true;
					texture					= texture_instructions2;
					Alpha					= 0;
					AlphaVelocity			= 0.5f;
					Scale					= 0.4f;
					ScaleVelocity			= 0.25f;
					break;
				case 9:
					ScaleVelocity			= 1 / 120.0f;
					break;
				case 10:
					titleLabel.Visible		= false;
					AlphaVelocity			= -2;
					ScaleVelocity			= 4;
					break;
				case 11:
					screenFader.FadeOut(2);

					titleLabel.FontText		= "RIGHTEOUS MULTIPLAYER";
					titleLabel.RecalculateMetrics();
					titleLabel.Visible		= true;
					texture					= null;

					multiplayerSprites[3].AlphaVelocity		= 4;
					break;
				case 12:
					multiplayerSprites[3].Velocity			= Vector2.Zero;
					// The sprite is shifted 100 to the left and moves right at 100, and scene 13
					// stops it; scene 13 then does the same for sprite 1.
					multiplayerSprites[0].Position			+= new Vector2(-100,0);
					multiplayerSprites[0].Velocity			= new Vector2(100,0);
					multiplayerSprites[0].AlphaVelocity		= 1;
					break;
				case 13:
					multiplayerSprites[0].Velocity			= Vector2.Zero;
					multiplayerSprites[1].Position			+= new Vector2(-100,0);
					multiplayerSprites[1].Velocity			= new Vector2(100,0);
					multiplayerSprites[1].AlphaVelocity		= 1;
					break;
				case 14:
					titleLabel.FontText		= "RIGHTEOUS MULTIPLAYER";
					titleLabel.RecalculateMetrics();
					multiplayerSprites[1].Acceleration		= Vector2.Zero;
					multiplayerSprites[1].Velocity			= Vector2.Zero;
					multiplayerSprites[2].Velocity			= new Vector2(100,0);
					// Sprite 2 starts moving right but decelerates at twice that rate, so it stops
					// and heads back until scene 15 zeroes both values. It is made opaque at once
					// rather than faded in.
					multiplayerSprites[2].Acceleration		= new Vector2(-200,0);
					multiplayerSprites[2].Alpha				= 1;
					multiplayerSprites[3].Visible			= false;
					break;
				case 15:
					titleLabel.FontText		= "RIGHTEOUS MULTIPLAYER\nJoin mid-game from any controller by pressing START";
					titleLabel.RecalculateMetrics();
					multiplayerSprites[2].Acceleration		= Vector2.Zero;
					multiplayerSprites[2].Velocity			= Vector2.Zero;
					break;
				case 16:
					titleLabel.FontText		= "";
					titleLabel.RecalculateMetrics();
					// The three sprites accelerate rightward at different rates and fade at
					// different speeds, so they leave one after another.
					multiplayerSprites[0].Acceleration		= new Vector2(800, -100);
					multiplayerSprites[1].Acceleration		= new Vector2(900, -50);
					multiplayerSprites[2].Acceleration		= new Vector2(1000, 0);

					multiplayerSprites[0].AlphaVelocity		= -3;
					multiplayerSprites[1].AlphaVelocity		= -2;
					multiplayerSprites[2].AlphaVelocity		= -1;
					break;
				}
			}

			// The offset is taken from the saved position, up to 3 on each axis, so the shake
			// never accumulates.
			titleText.Position			= titleTextPosition + new Vector2(Randomizer.NextFloat(-3, 3), Randomizer.NextFloat(-3, 3));

			if (titleText.Scale < 1 && framesDrawn % 20 == 0)
			{
				// On every 20th drawn frame the dot count becomes (framesDrawn/20)%4: 20 gives 1
				// dot, 60 gives 3 and 80 gives 0.
				loadingLabel.FontText	= "loading" + new string('.', (framesDrawn / 20) % 4);
			}

			// Both conditions must hold, so whichever finishes later, the background load or the
			// sequence reaching its last scene, decides when the intro ends. WaitOne(0) only polls
			// the event.
			if (backgroundInitializeExit.WaitOne(0) && sceneIndex >= 16)
			{
				Enabled					= false;
			}

			timeSinceBoot				= timeSinceBoot + gameTime.ElapsedGameTime;
			base.Update(gameTime);
		}
	}
}
