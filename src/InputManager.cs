/*
 * Keeps two snapshots of all four gamepads, one from the previous update and one current, so
 * callers can ask whether a button or direction changed between them rather than whether it is
 * simply held. Update shifts the current snapshot into the previous one and then polls every pad;
 * the query methods only compare the two. The current snapshot is empty until the first Update, so
 * a query made before then finds no entry for the pad.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace RighteousAxe
{
	public class InputManager : GameComponent
	{
		private Dictionary<PlayerIndex, GamePadState> gamePadStates =
			new Dictionary<PlayerIndex, GamePadState>();

		private Dictionary<PlayerIndex, GamePadState> oldGamePadStates =
			new Dictionary<PlayerIndex, GamePadState>();

		public InputManager(Game game)
			: base(game)
		{
			// Until the first Update has read them, every pad counts as having been at rest.
			foreach (PlayerIndex playerIndex in new[] { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four })
			{
				oldGamePadStates[playerIndex] = new GamePadState();
			}
		}

		public override void Initialize()
		{
			base.Initialize();
		}

		/// <summary>
		/// Returns true only on the update where the button goes from up to down, so holding it
		/// down yields true once.
		/// </summary>
		public bool DidPressButton(PlayerIndex playerIndex, Buttons button)
		{
			GamePadState state = gamePadStates[playerIndex];
			if (state.IsButtonDown(button))
			{
				return oldGamePadStates[playerIndex].IsButtonUp(button);
			}

			return false;
		}

		public bool DidReleaseButton(PlayerIndex playerIndex, Buttons button)
		{
			GamePadState state = gamePadStates[playerIndex];
			if (state.IsButtonUp(button))
			{
				return oldGamePadStates[playerIndex].IsButtonDown(button);
			}

			return false;
		}

		public bool DidMoveDown(PlayerIndex playerIndex)
		{
			if (gamePadStates[playerIndex].IsButtonDown(Buttons.DPadDown))
			{
				if (oldGamePadStates[playerIndex].IsButtonUp(Buttons.DPadDown))
				{
					return true;
				}
			}
			// The stick counts as a move when Y drops below -0.5 this update after being above
			// -0.5 before, e.g. -0.3 then -0.8; staying at -0.8 on the next update returns false.
			if (gamePadStates[playerIndex].ThumbSticks.Left.Y < -0.5f)
			{
				return oldGamePadStates[playerIndex].ThumbSticks.Left.Y > -0.5f;
			}

			return false;
		}

		public bool DidMoveUp(PlayerIndex playerIndex)
		{
			if (gamePadStates[playerIndex].IsButtonDown(Buttons.DPadUp))
			{
				if (oldGamePadStates[playerIndex].IsButtonUp(Buttons.DPadUp))
				{
					return true;
				}
			}
			if (gamePadStates[playerIndex].ThumbSticks.Left.Y > 0.5f)
			{
				return oldGamePadStates[playerIndex].ThumbSticks.Left.Y < 0.5f;
			}

			return false;
		}

		/// <summary>
		/// Copying current into previous means nothing counts as a new press or release until the
		/// pads change again.
		/// </summary>
		public void Reset()
		{
			foreach (PlayerIndex playerIndex in gamePadStates.Keys)
			{
				oldGamePadStates[playerIndex] = gamePadStates[playerIndex];
			}
		}

		public override void Update(GameTime gameTime)
		{
			foreach (PlayerIndex playerIndex in gamePadStates.Keys)
			{
				oldGamePadStates[playerIndex] = gamePadStates[playerIndex];
			}

			gamePadStates[PlayerIndex.One] = GamePad.GetState(PlayerIndex.One);
			gamePadStates[PlayerIndex.Two] = GamePad.GetState(PlayerIndex.Two);
			gamePadStates[PlayerIndex.Three] = GamePad.GetState(PlayerIndex.Three);
			gamePadStates[PlayerIndex.Four] = GamePad.GetState(PlayerIndex.Four);

			base.Update(gameTime);
		}
	}
}
