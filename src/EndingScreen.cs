/*
 * Runs the closing screen after the last level: a background that shrinks from scale 1.3 to 1, an
 * animated girl, a pooled burst of stars, scrolling credits and score labels. The constructor
 * builds every child sprite and adds it to components, and LoadContent creates the labels and
 * music. Activate must then be called before each showing, after LoadContent, since it touches the
 * credit labels. InitializeInBackground loads the head and skirt frames on a thread-pool thread.
 * Update scrolls the credits, launches stars, and after a five-second delay closes the screen on
 * any fresh A, B, X or Y press.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace RighteousAxe
{
	//This class defines the ending screen of the game.
	internal class EndingScreen : Sprite
	{
		private static float DEPTH_CREDITS_LABEL = 0.3f;
		private static float DEPTH_GIRL = 0.5f;
		private static float DEPTH_TREX = 0.6f;
		private static float DEPTH_PLAYER2 = 0.7f;
		private static float DEPTH_STARS = 0.9f;
		
		/// <summary>
		/// Size of the star pool; once all 200 are in flight, new launches are skipped until stars
		/// leave the screen.
		/// </summary>
		private static float NUM_STARS = 200;
		
		/// <summary>
		/// Every star is launched from this one screen point.
		/// </summary>
		private static float STAR_ORIGIN_X = 478;
		private static float STAR_ORIGIN_Y = 153;
		
		private ContentManager contentManager;
		private TextHelper creditsLabel;
		private TextHelper creditsLabelShadow;
		/// <summary>
		/// An invisible sprite whose position is moved by its own velocity; Update copies that
		/// position to the credit text each frame, so the text scrolls through the sprite's
		/// movement.
		/// </summary>
		private Sprite creditsLabelProxy;
		
		private List<Sprite> stars = new List<Sprite>();
		/// <summary>
		/// Holds the head and skirt until the background worker initializes them; the worker then
		/// clears it, so a second call finds nothing to do.
		/// </summary>
		private List<AnimatedSprite> componentsToBackgroundInitialize
			= new List<AnimatedSprite>();
		
		private Sprite girl;
		private AnimatedSprite girl_head;
		private AnimatedSprite girl_skirt;
		
		private Sprite trex;
		private Sprite player2;
		
		private Song endingMusic;
		
		/// <summary>
		/// True means the button was down at the last check; a press counts only on a change from
		/// released to pressed.
		/// </summary>
		private bool buttonAPressed;
		private bool buttonBPressed;
		private bool buttonXPressed;
		private bool buttonYPressed;
		
		private ScreenFader screenFader;
		private TextHelper highScoreLabel;
		private TextHelper scoreLabel;
		/// <summary>
		/// Write-only setters that just rewrite label text; the labels exist only after LoadContent
		/// has run.
		/// </summary>
		public int HighScore { set { highScoreLabel.FontText = "HI " + value.ToString(); } }
        public int Score { set { scoreLabel.FontText = value.ToString(); } }
		/// <summary>
		/// Counted down in Update; input is ignored while it is positive.
		/// </summary>
		private TimeSpan timeUntilInputAccepted;
		
		public EndingScreen(MyGame game) : base (game, "level4background")
		{
			this.Depth = 1;
			position = new Vector2(
				ScreenDimensions.MidX, ScreenDimensions.MidY);
            Scale = 1.3f;
            ScaleVelocity = -0.006f;
            ScaleMin = 1;
			
			contentManager =
				new ContentManager(game.Services, "Content");
			
			girl = new Sprite(game, "girl_end");
			girl.Depth = DEPTH_GIRL;
			girl.Position = new Vector2(ScreenDimensions.MidX - 200, ScreenDimensions.MidY);
			components.Add(girl);
			
			girl_head = new AnimatedSprite(game);
			girl_head.Depth = DEPTH_GIRL - 0.01f;
			girl_head.Enabled = true;
			girl_head.FrameIndexVelocity = 0.62f;
			girl_head.MaxFrameIndex = 58;
			girl_head.MinFrameIndex = 0;
			girl_head.Scale = 0.5f;
			girl_head.Position = girl.Position + new Vector2(-55, -82);
			// Frames 1 to 30 then 30 back to 1 give 60 frames (indices 0 to 59), so the loop plays
			// forward then in reverse; "D4" pads names such as girl_head_0001.
			for (int i = 1; i <= 30; i++)
			{
				girl_head.AddFrame("girl_head_" + i.ToString("D4"));
			}
			for (int i = 30; i >= 1; i--)
			{
				girl_head.AddFrame("girl_head_" + i.ToString("D4"));
			}
			girl_head.Visible = true;
            // Left false here; the background worker sets it true just before calling Initialize.
            girl_head.ShouldInitialize = false;
            componentsToBackgroundInitialize.Add(girl_head);
			components.Add(girl_head);
			
			girl_skirt = new AnimatedSprite(game);
			girl_skirt.Depth = DEPTH_GIRL - 0.01f;
			girl_skirt.Enabled = true;
			girl_skirt.FrameIndexVelocity = 1.0f;
			girl_skirt.MinFrameIndex = 0;
			girl_skirt.MaxFrameIndex = 58;
			girl_skirt.Scale = 0.5f;
			girl_skirt.Position = girl.Position + new Vector2(-42, 78);
			for (int i = 1; i <= 30; i++)
			{
				girl_skirt.AddFrame("girl_skirt_" + i.ToString("D4"));
			}
			for (int i = 30; i >= 1; i--)
			{
				girl_skirt.AddFrame("girl_skirt_" + i.ToString("D4"));
			}
			girl_skirt.Visible = true;
            girl_skirt.ShouldInitialize = false;
            componentsToBackgroundInitialize.Add(girl_skirt);
			components.Add(girl_skirt);
			
			// Stars start disabled and invisible and act as a pool that nextSpriteFromArray draws
			// from.
			for (int i = 0; i < NUM_STARS; i++)
			{
				Sprite star = new Sprite(game, "star");
				star.Depth = DEPTH_STARS;
				star.Enabled = false;
				star.Visible = false;
				
				components.Add(star);
				stars.Add(star);
			}
			
			// Only this sprite's position is used; Activate keeps it invisible.
			creditsLabelProxy = new Sprite(game, "pixel_white");
			components.Add(creditsLabelProxy);
			
			trex = new Sprite(game, "trex_dead");
			// The T-rex and second player are placed relative to the girl, so moving her moves the
			// whole group.
			trex.Position = girl.Position + new Vector2(-20, 330);
			trex.Depth = DEPTH_TREX;
			components.Add(trex);
			
			player2 = new Sprite(game, "player2_end");
			player2.Position = girl.Position + new Vector2(100, 125);
			player2.Depth = DEPTH_PLAYER2;
			components.Add(player2);
			
			screenFader = new ScreenFader(game);
			components.Add(screenFader);
		}
		
		//Shows the ending screen, resets the credits and starts the ending music.
		public void Activate()
		{
			Enabled = true;
			Visible = true;
			
			// Setting all flags to true means a button already held when the screen opens must be
			// released and pressed again to count.
			buttonAPressed = true;
			buttonBPressed = true;
			buttonXPressed = true;
			buttonYPressed = true;
			
			creditsLabel.Visible = true;
			creditsLabelShadow.Visible = true;
			creditsLabelProxy.Enabled = true;
			creditsLabelProxy.Visible = false;
            // Starts at the bottom edge, 200 right of centre; the negative Y velocity carries it,
            // and so the credits, upward.
            creditsLabelProxy.Position = new Vector2(ScreenDimensions.MidX + 200, ScreenDimensions.MaxY);
			creditsLabelProxy.Velocity = new Vector2(0, -50);
			
			// Restarts both animations from the first frame on every showing.
			girl_head.FrameIndex = 0;
			girl_skirt.FrameIndex = 0;
			
			MediaPlayer.Volume = 0.8f;
			// Music starts only when the game controls the media player; it plays once, without
			// repeating.
			if (MediaPlayer.GameHasControl)
			{
				MediaPlayer.IsRepeating = false;
				MediaPlayer.Play(endingMusic);
			}
			
			// The second player appears only in two-player games.
			if (LogicalGamer.NumPlayers == 2)
			{
				player2.Visible = true;
			}
			else
			{
				player2.Visible = false;
			}
			
			screenFader.FadeOut(1);
			
			// Gives a five-second window in which button presses cannot close the screen.
			timeUntilInputAccepted = TimeSpan.FromSeconds(5);
		}
		
		//Draws the level 4 ending screen.
		public override void Draw(GameTime gameTime)
		{
			SpriteBatch spriteBatch = ((MyGame)Game).spriteBatch;
			
			// The labels are drawn with the game's shared batch before base.Draw draws the child
			// components.
			creditsLabel.Draw(spriteBatch);
			creditsLabelShadow.Draw(spriteBatch);
			
			highScoreLabel.Draw(spriteBatch);
			scoreLabel.Draw(spriteBatch);
			
			base.Draw(gameTime);
		}
		
		//Uses a background thread to initialize various
		//level 4 ending variables.
		public void InitializeInBackground()
		{
			// Passes the pending list as the work item's state.
			ThreadPool.QueueUserWorkItem(InitializeInBackground,
				componentsToBackgroundInitialize);
		}
		
		//Initializes various level 4 ending variables.
		private void InitializeInBackground(object arg)
		{
			// Runs on a thread-pool thread, alongside the game thread.
			List<AnimatedSprite> components = (List<AnimatedSprite>)arg;
			foreach (AnimatedSprite component in components)
			{
				component.ShouldInitialize = true;
				component.Initialize();
			}
			components.Clear();
		}
		
		//Loads the content upon level 4 ending starting up.
		protected override void LoadContent()
		{
			String creditsString =
			@"RIGHTEOUS AXE


Producer
Sam Rivera


Developer
Sam Rivera


Graphic Designer
Sam Rivera


Playtester
Sam Rivera


Animal Wrangler
Sam Rivera





Thank you for playing!
";
			
			SpriteFont creditsFont = Game.Content.Load<SpriteFont>("MediumFont");
			// The position given here is replaced each Update by the proxy's position.
			creditsLabel = new TextHelper(creditsFont, creditsString,
				new Vector2(ScreenDimensions.MaxX, ScreenDimensions.MaxY),
				TextAlignment.TopCenter,
				1,
				Color.White);
			creditsLabel.Depth = DEPTH_CREDITS_LABEL;
			creditsLabel.Visible = false;
			
			creditsLabelShadow = new TextHelper(creditsFont, creditsString,
				new Vector2(ScreenDimensions.MaxX, ScreenDimensions.MaxY),
				TextAlignment.TopCenter,
				1,
				Color.Black);
			// The shadow sits just behind the text in depth and, in Update, 2 units down and right
			// of it.
			creditsLabelShadow.Depth = DEPTH_CREDITS_LABEL + 0.001f;
			creditsLabelShadow.Visible = false;

			SpriteFont font = Game.Content.Load<SpriteFont>("ScoreFont");
			
			scoreLabel = new TextHelper(font, "",
				new Vector2(ScreenDimensions.MaxX, ScreenDimensions.MidY),
				TextAlignment.MiddleLeft, 1, Color.White);
			scoreLabel.Depth = DEPTH_CREDITS_LABEL;
			// Replaces the constructor position with a point 10% in from the top-left; with MinX 0
			// and Width 1280, x is 128.
			scoreLabel.fontPosition =
				new Vector2(ScreenDimensions.MinX + ScreenDimensions.Width * 0.1f, ScreenDimensions.MinY + ScreenDimensions.Height * 0.1f);
			scoreLabel.Visible = true;
			
			highScoreLabel = new TextHelper(font, "",
				new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY),
				TextAlignment.MiddleCenter, 1, Color.White);
			highScoreLabel.Depth = DEPTH_CREDITS_LABEL;
			// Horizontally centred, 10% down from the top.
			highScoreLabel.fontPosition =
				new Vector2(ScreenDimensions.MidX, ScreenDimensions.MinY + ScreenDimensions.Height * 0.1f);
			highScoreLabel.Visible = true;
			
			endingMusic = Game.Content.Load<Song>("The Burner Underscore");
			
			base.LoadContent();
		}
		
		//Gets a sprite from a list of sprites that is not enabled.
		private Sprite nextSpriteFromArray(List<Sprite> anArray)
		{
			// Linear scan for the first disabled sprite, which is reset, enabled and shown;
			// returns null when every sprite is in use.
			foreach (Sprite sprite in anArray)
			{
				if (sprite.Enabled == false)
				{
					sprite.Reset();
					sprite.Enabled = true;
					sprite.Visible = true;
					return sprite;
				}
			}
			return null;
		}
		
		//Updates the ending based on how much time has passed and which buttons are pressed.
		public override void Update(GameTime gameTime)
		{
			timeUntilInputAccepted -= gameTime.ElapsedGameTime;
			
			if (timeUntilInputAccepted < TimeSpan.Zero)
			{
				bool playerPressedA = false;
				bool playerPressedB = false;
				bool playerPressedX = false;
				bool playerPressedY = false;
				
				// Only player one's gamepad is read, and the state is read again for each button.
				GamePadState currentState =
					GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
				if (currentState.Buttons.A == ButtonState.Pressed)
				{
					if (!buttonAPressed)
					{
						buttonAPressed = true;
						playerPressedA = true;
					}
				}
				else
				{
					buttonAPressed = false;
				}
				
				currentState = GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
				if (currentState.Buttons.B == ButtonState.Pressed)
				{
					if (!buttonBPressed)
					{
						buttonBPressed = true;
						playerPressedB = true;
					}
				}
				else
				{
					buttonBPressed = false;
				}
				
				currentState = GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
				if (currentState.Buttons.X == ButtonState.Pressed)
				{
					if (!buttonXPressed)
					{
						buttonXPressed = true;
						playerPressedX = true;
					}
				}
				else
				{
					buttonXPressed = false;
				}
				
				currentState = GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
				if (currentState.Buttons.Y == ButtonState.Pressed)
				{
					if (!buttonYPressed)
					{
						buttonYPressed = true;
						playerPressedY = true;
					}
				}
				else
				{
					buttonYPressed = false;
				}
				
				// Any fresh press disables and hides the screen and stops the music if the game
				// controls the player.
				if (playerPressedA || playerPressedB ||
				    playerPressedX || playerPressedY)
				{
					Enabled = false;
					Visible = false;
					
					if (MediaPlayer.GameHasControl)
					{
						MediaPlayer.Stop();
					}
				}
			}
			
			//Randomly varies the speed of the girl's animations.
			if (girl_head.FrameIndexVelocity == 0)
			{
				// A zero speed pins the animation to its first frame.
				girl_head.FrameIndex = girl_head.MinFrameIndex;
			}
			if (girl_skirt.FrameIndexVelocity == 0)
			{
				girl_skirt.FrameIndex = girl_skirt.MinFrameIndex;
			}
			
			// Each update has a 1 in 100 chance to pick a new head speed between 0.2 and 1.0; the
			// skirt uses 0.4 to 1.0.
			if (Randomizer.Instance.Next(100) == 0)
			{
				girl_head.FrameIndexVelocity = Randomizer.NextFloat(0.2f, 1.0f);
			}
			if (Randomizer.Instance.Next(100) == 0)
			{
				girl_skirt.FrameIndexVelocity = Randomizer.NextFloat(0.4f, 1.0f);
			}
			
			// Each update has a 1 in 3 chance to take a free star from the pool.
			if (Randomizer.Instance.Next(3) == 0)
			{
				Sprite star = nextSpriteFromArray(stars);
				if (star != null)
				{
					star.Position = new Vector2(STAR_ORIGIN_X, STAR_ORIGIN_Y);
					star.Scale = Randomizer.NextFloat(1.0f, 3.0f);
					// Rerolls the velocity until its length is at least 50, so no star crawls:
					// (20, 20) has length 28.3 and is rerolled, while (30, 40) has length 50 and
					// is kept.
					while (star.Velocity.Length() < 50)
					{
						star.Velocity = new Vector2(Randomizer.NextFloat(-300, 300), Randomizer.NextFloat(-300, 300));
					}
				}
			}

			creditsLabel.fontPosition = creditsLabelProxy.Position;
			creditsLabelShadow.fontPosition = creditsLabelProxy.Position + new Vector2(2, 2);
			
			// Stars that leave the screen on either axis are disabled and hidden, which returns
			// them to the pool.
			foreach (Sprite star in stars)
			{
				if (star.Enabled)
				{
					if (star.Position.X < ScreenDimensions.MinX || star.Position.X > ScreenDimensions.MaxX)
					{
						star.Enabled = false;
						star.Visible = false;
					}

					if (star.Position.Y < ScreenDimensions.MinY || star.Position.Y > ScreenDimensions.MaxY)
					{
						star.Enabled = false;
						star.Visible = false;
					}
				}
			}
			
			base.Update(gameTime);
		}
	}
}
