/*
 * Lets a second gamer join by pressing Start on any pad other than gamer one's, while gamer one
 * confirms with Start or backs out with Back. Activate resets the screen to one player and starts
 * the fader. Update then polls the pads directly and switches the screen off on gamer one's Start
 * or Back, with DidPressCancel telling the two apart. The result is left in LogicalGamer's second
 * slot and in NumPlayers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RighteousAxe
{
	public class PlayerSelectScreen : Sprite
	{
		private static float DEPTH_LABELS = 0.1f;

		private const string STRING_PLAYER2READY = "Player 2\nReady";
		private const string STRING_PLAYER2PRESSSTART = "Player 2\nPress START to join";

		private bool buttonStartWasReleased = false;
		private TextHelper player1Label = null;
		private TextHelper player2Label = null;
		private ScreenFader screenFader = null;
		public bool DidPressCancel = false;

		public PlayerSelectScreen(Game game)
			: base(game, null)
		{
			position = new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY);
			Depth = 1;

			screenFader = new ScreenFader(Game);
			components.Add(screenFader);
		}

		/// <summary>
		/// LoadContent must have run first, since this writes player2Label's text.
		/// </summary>
		public void Activate()
		{
			Enabled = true;
			Visible = true;
			Reset();

			buttonStartWasReleased = false;
			DidPressCancel = false;
			LogicalGamer.NumPlayers = 1;
			player2Label.FontText = STRING_PLAYER2PRESSSTART;

			screenFader.FadeOut(0.5f);
		}

		public override void Draw(GameTime gameTime)
		{
			SpriteBatch spriteBatch = ((MyGame)Game).spriteBatch;

			player1Label.Draw(spriteBatch);
			player2Label.Draw(spriteBatch);

			base.Draw(gameTime);
		}

		public override void Initialize()
		{
			base.Initialize();
		}

		protected override void LoadContent()
		{
			SpriteFont mediumFont = Game.Content.Load<SpriteFont>("MediumFont");

			player1Label = new TextHelper(mediumFont,
					"Player 1\nReady",
					new Vector2(ScreenDimensions.MidX - 200, ScreenDimensions.MidY), TextAlignment.MiddleCenter, 1,
					Color.White);
			player1Label.Depth = DEPTH_LABELS;
			player2Label = new TextHelper(mediumFont, STRING_PLAYER2PRESSSTART,
					new Vector2(ScreenDimensions.MidX + 200, ScreenDimensions.MidY), TextAlignment.MiddleCenter, 1,
					Color.White);
			player2Label.Depth = DEPTH_LABELS;

			base.LoadContent();
		}

		public override void Update(GameTime gameTime)
		{
			// Gamer one's Start is ignored until it has been seen up once, so the press that
			// opened this screen does not confirm it straight away.
			if (!buttonStartWasReleased)
			{
				GamePadState state = GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
				if (state.Buttons.Start != ButtonState.Pressed)
				{
					buttonStartWasReleased = true;
				}
			}

			// Input is also held off until the screen's Alpha is exactly 1.
			if (buttonStartWasReleased && Alpha == 1)
			{
				// Pads 0 to 3 are scanned in order, so if several press Start together the highest
				// index becomes gamer two.
				for (int i = 0; i < 4; ++i)
				{
					if (i != (int)LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One))
					{
						GamePadState state = GamePad.GetState((PlayerIndex)i);
						if (state.Buttons.Start == ButtonState.Pressed)
						{
							LogicalGamer.SetPlayerIndex(LogicalGamerIndex.Two, (PlayerIndex)i);
							player2Label.FontText = STRING_PLAYER2READY;
							LogicalGamer.NumPlayers = 2;
						}
					}
				}

				GamePadState state1 = GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
				if (state1.Buttons.Start == ButtonState.Pressed)
				{
					Enabled = false;
					Visible = false;
				}
				// Back is read from gamer one's pad as well.
				GamePadState state2 = GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
				if (state2.Buttons.Back == ButtonState.Pressed)
				{
					Enabled = false;
					Visible = false;

					DidPressCancel = true;
				}
				if (LogicalGamer.NumPlayers == 2)
				{
					GamePadState state3 = GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two));
					// When gamer two leaves, NumPlayers drops to 1, but the slot mapping stays set
					// until another pad joins.
					if (state3.Buttons.Back == ButtonState.Pressed)
					{
						player2Label.FontText = STRING_PLAYER2PRESSSTART;
						LogicalGamer.NumPlayers = 1;
					}
				}
			}

			base.Update(gameTime);
		}
	}
}
