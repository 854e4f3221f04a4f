/*
 * Draws a translucent black panel with a PAUSED title and Resume and Quit choices. Gamer one, and
 * gamer two when NumPlayers is 2, can move the highlight and confirm or cancel. Show highlights
 * Resume and switches the dialog on; Update reads edge-triggered input from the game's
 * InputManager, pulses the selected label and switches itself off on A or B. The owner then reads
 * SelectedIndex and DidCancel. LoadContent must run before Draw or Update, since both use the
 * labels it creates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace RighteousAxe
{
	class PauseDialog : Sprite
	{
		private bool didCancel = false;

		private List<TextHelper> choiceLabels = new List<TextHelper>();

		private InputManager inputManager;

		private int selectedIndex = 0;

		private TextHelper titleLabel;

		/// <summary>
		/// Set each time the dialog closes: false after A, true after B.
		/// </summary>
		public bool DidCancel
		{
			get
			{
				return didCancel;
			}
		}

		public int SelectedIndex
		{
			get
			{
				return selectedIndex;
			}
		}

		public PauseDialog(MyGame game)
			: base(game, "pixel_white")
		{
			Alpha = 0.75f;
			Color = Color.Black;
			Enabled = false;
			// ScaleX and ScaleY stretch the pixel_white texture into the backdrop panel.
			ScaleX = 800;
			ScaleY = 400;
			Position = new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY);
			Visible = false;

			inputManager = game.InputManager;
		}

		public override void Draw(GameTime gameTime)
		{
			if (!Visible)
			{
				return;
			}

			SpriteBatch spriteBatch = ((MyGame)Game).spriteBatch;
			titleLabel.Draw(spriteBatch);
			foreach (TextHelper choiceLabel in choiceLabels)
			{
				choiceLabel.Draw(spriteBatch);
			}

			base.Draw(gameTime);
		}

		public void Hide()
		{
			Enabled = false;
			Visible = false;
		}

		public override void Initialize()
		{
			base.Initialize();
		}

		protected override void LoadContent()
		{
			SpriteFont mediumFont = Game.Content.Load<SpriteFont>("MediumFont");
			SpriteFont scoreFont = Game.Content.Load<SpriteFont>("ScoreFont");

			titleLabel = new TextHelper(mediumFont,
				"PAUSED",
				new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY - 120), TextAlignment.MiddleCenter, 1,
				Color.White);

			choiceLabels.Add(new TextHelper(scoreFont, "Resume",
					new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY - 20),
					TextAlignment.MiddleCenter, 1,
					Color.White));
			choiceLabels.Add(new TextHelper(scoreFont, "Quit",
					new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY + 30),
					TextAlignment.MiddleCenter, 1,
					Color.White));

			base.LoadContent();
		}

		public override void Reset()
		{
			base.Reset();

			Alpha = 0.9f;
			Color = Color.Black;
			Enabled = false;
			ScaleX = 800;
			ScaleY = 450;
			Position = new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY);
			Visible = false;
		}

		/// <summary>
		/// Greys every choice, then whitens the one at index, which must be within 0..Count-1.
		/// </summary>
		public void SelectItem(int index)
		{
			selectedIndex = index;
			foreach (TextHelper choiceLabel in choiceLabels)
			{
				choiceLabel.fontColor = Color.Gray;
			}
			choiceLabels[index].fontColor = Color.White;
		}

		public void Show()
		{
			SelectItem(0);
			Enabled = true;
			Visible = true;
		}

		public override void Update(GameTime gameTime)
		{
			// Keeps the labels 0.001 below the panel's depth on every update, so they follow any
			// change to Depth.
			titleLabel.Depth = Depth - 0.001f;
			foreach (TextHelper choiceLabel in choiceLabels)
			{
				choiceLabel.Depth = Depth - 0.001f;
			}

			if (inputManager.DidMoveUp(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)))
			{
				// Moving up from the first choice wraps to the last one, so with two choices index
				// -1 becomes 1.
				int index = selectedIndex - 1;
				if (index < 0)
				{
					index = choiceLabels.Count - 1;
				}
				SelectItem(index);
			}
			if (inputManager.DidMoveDown(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)))
			{
				int index = selectedIndex + 1;
				if (index >= choiceLabels.Count)
				{
					index = 0;
				}
				SelectItem(index);
			}
			if (LogicalGamer.NumPlayers == 2)
			{
				if (inputManager.DidMoveUp(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two)))
				{
					int index = selectedIndex - 1;
					if (index < 0)
					{
						index = choiceLabels.Count - 1;
					}
					SelectItem(index);
				}
				if (inputManager.DidMoveDown(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two)))
				{
					int index = selectedIndex + 1;
					if (index >= choiceLabels.Count)
					{
						index = 0;
					}
					SelectItem(index);
				}
			}

			// Pulses the selected label. Milliseconds % 256 lies in 0..255, so the shade runs from
			// 128 up to 256; at 500 ms, 500 % 256 = 244 and |244 - 128| + 128 = 244.
			int blendColor = Math.Abs(gameTime.TotalGameTime.Milliseconds % 256 - 128) + 128;
			choiceLabels[selectedIndex].fontColor = new Color(blendColor, blendColor, blendColor);

			if (inputManager.DidPressButton(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), Buttons.A))
			{
				didCancel = false;
				Enabled = false;
				Visible = false;
			}
			// This is tested after A, so when A and B go down together DidCancel ends as true.
			if (inputManager.DidPressButton(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), Buttons.B))
			{
				didCancel = true;
				Enabled = false;
				Visible = false;
			}
			if (LogicalGamer.NumPlayers == 2 &&
				inputManager.DidPressButton(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two), Buttons.A))
			{
				didCancel = false;
				Enabled = false;
				Visible = false;
			}
			if (LogicalGamer.NumPlayers == 2 &&
				inputManager.DidPressButton(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two), Buttons.B))
			{
				didCancel = true;
				Enabled = false;
				Visible = false;
			}

			base.Update (gameTime);
		}
	}
}
