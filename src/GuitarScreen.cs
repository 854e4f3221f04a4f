/*
 * Shows a background and a guitar sprite centred on screen. Each update it tilts the guitar with
 * gamer one's right thumbstick and waits for a new A or B press from that gamer. A sets
 * NextGameMode to the level mode and B sets it to the start mode; either way the screen then
 * switches itself off and hides, leaving NextGameMode for its owner to read.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RighteousAxe
{
	public class GuitarScreen : Sprite
	{
		private const float DEPTH_GUITAR = 0.5f;

		/// <summary>
		/// Starting as true means a button that is already held when the screen appears counts only
		/// after it has been released and pressed again.
		/// </summary>
		private bool buttonAPressed = true;
		private bool buttonBPressed = true;

		private Sprite guitar;
		public GameModeType NextGameMode;

		public GuitarScreen(Game game)
			: base(game, null)
		{
			Sprite background = new Sprite(Game, "guitarTestBackground");
			background.Depth = 1;
			background.Position = new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY);
			components.Add(background);

			guitar = new Sprite(Game, "guitar");
			guitar.Depth = DEPTH_GUITAR;
			guitar.Position = new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY);
			components.Add(guitar);
		}

		public override void Initialize()
		{
			foreach (DrawableGameComponent component in components)
			{
				component.Initialize();
			}

			base.Initialize();
		}

		public void Activate()
		{
			Enabled = true;
			Visible = true;
		}

		protected override void LoadContent()
		{
			base.LoadContent();
		}

		public override void Draw(GameTime gameTime)
		{
			foreach (DrawableGameComponent component in components)
			{
				if (component.Visible)
				{
					component.Draw(gameTime);
				}
			}

			base.Draw(gameTime);
		}

		public override void Update(GameTime gameTime)
		{
			bool shouldStart = false;
			bool shouldQuit = false;

			GamePadState gamepadState = GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
			if (gamepadState.Buttons.A == ButtonState.Pressed)
			{
				if (!buttonAPressed)
				{
					buttonAPressed = true;
					shouldStart = true;
				}
			}
			else
			{
				buttonAPressed = false;
			}

			gamepadState = GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
			if (gamepadState.Buttons.B == ButtonState.Pressed)
			{
				if (!buttonBPressed)
				{
					buttonBPressed = true;
					shouldQuit = true;
				}
			}
			else
			{
				buttonBPressed = false;
			}

			if (shouldStart)
			{
				NextGameMode = GameModeType.GameLevel;
				Enabled = false;
				Visible = false;
			}

			// This check runs after the start case, so if A and B both go down in the same update,
			// NextGameMode ends as Start.
			if (shouldQuit)
			{
				NextGameMode = GameModeType.Start;
				Enabled = false;
				Visible = false;
			}

			// Asin of stick Y, which lies in -1..1, gives -π/2..π/2 radians and is then negated;
			// pushing the stick fully up (Y = 1) turns the guitar a quarter turn, to -π/2.
			guitar.Rotation = (float)-Math.Asin(GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)).ThumbSticks.Right.Y);

			base.Update(gameTime);
		}

		public enum GameModeType
		{
			GameLevel,
			Start,
		}
	}
}
