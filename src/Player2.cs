/*
 * Drives the second player's character from a gamepad or guitar controller on logical gamer two.
 * The visible body is built from child sprites for the left side, right side, arm, death animation
 * and guitar, and Update copies the root sprite's position onto them. A mode field chooses the
 * update path. Playing reads input, eases the aim and picks body frames. Dismounting and Mounting
 * slide the body through the gesture and mount frames until the frame animation stops, and Dying
 * only makes the death sprite follow. Dismount, Mount and Kill switch modes; Mount ends by calling
 * Reset, which returns to Playing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace RighteousAxe
{
	public class Player2 : AnimatedSprite
	{
		enum Player2ModeType
		{
			Playing,
			Dismounting,
			Mounting,
			Dying
		}

		/// <summary>
		/// These hold what was pressed on the previous update, for edge detection, so holding a
		/// button or the strum bar fires only once.
		/// </summary>
		bool						buttonAPressed;
		bool						buttonBPressed;
		bool						buttonXPressed;
		bool						buttonYPressed;
		bool						strumPressed;
		public float				GuitarFrameIndex			{ set { guitar.FrameIndex = value; } }
		public Vector2				GuitarPosition				{ get { return guitar.Position; } }
		AnimatedSprite				girl_leftside;
		AnimatedSprite				girl_rightside;
		AnimatedSprite				girl_arm;
		AnimatedSprite				girl_died;
		AnimatedSprite				guitar;
		/// <summary>
		/// One-update pulses for other code: cleared at the start of each Playing update and set
		/// only on a new press or strum.
		/// </summary>
		public bool					did_fire_a;
		public bool					did_fire_b;
		public bool					did_fire_x;
		public bool					did_fire_y;
		Player2ModeType				mode;
		public bool					IsAnimating					{ get { return mode != Player2ModeType.Playing; } }
		public bool					IsDead						{ get { return mode == Player2ModeType.Dying; } }
		/// <summary>
		/// When true, a finished dismount disables and hides the whole player; Reset clears it.
		/// </summary>
		public bool					ShouldDisappearAfterGesture;

		public Player2(Game game) : base(game)
		{
			// The root sprite carries only a blank frame; everything seen comes from the child
			// sprites.
			AddFrame("pixel_blank");

			girl_leftside			= new AnimatedSprite(Game);
			// girl_leftside holds 90 frames in one strip: 0 to 29 are aim poses, 30 to 59 the
			// gesture and 60 to 89 the mount. Each mode selects a block through MinFrameIndex and
			// MaxFrameIndex.
			for (int frameIndex=1; frameIndex<=30; frameIndex++)
			{
				girl_leftside.AddFrame("player2_leftside_" + frameIndex.ToString("D4"));
			}
			components.Add(girl_leftside);

			for (int frameIndex=1; frameIndex<=30; frameIndex++)
			{
				girl_leftside.AddFrame("player2_gesture1_" + frameIndex.ToString("D4"));
			}

			// Mount frames are appended from 30 down to 1, so playing indices 60 to 89 forward
			// shows that sequence reversed.
			for (int frameIndex=30; frameIndex>=1; frameIndex--)
			{
				girl_leftside.AddFrame("player2_mount_" + frameIndex.ToString("D4"));
			}
			girl_leftside.MinFrameIndex		= 0;
			girl_leftside.MaxFrameIndex		= 89;

			girl_rightside			= new AnimatedSprite(Game);
			for (int frameIndex=1; frameIndex<=30; frameIndex++)
			{
				girl_rightside.AddFrame("player2_rightside_" + frameIndex.ToString("D4"));
			}
			components.Add(girl_rightside);
			girl_rightside.MinFrameIndex		= 0;
			girl_rightside.MaxFrameIndex		= 29;

			girl_arm			= new AnimatedSprite(Game);
			for (int frameIndex=1; frameIndex<=30; frameIndex++)
			{
				girl_arm.AddFrame("player2_rightarm_" + frameIndex.ToString("D4"));
			}
			components.Add(girl_arm);
			girl_arm.MinFrameIndex		= 0;
			girl_arm.MaxFrameIndex		= 29;

			girl_leftside.Depth		= GameLevelScreen.DEPTH_PLAYER2_LEFTSIDE;
			girl_rightside.Depth	= GameLevelScreen.DEPTH_PLAYER2_RIGHTSIDE;
			girl_arm.Depth			= GameLevelScreen.DEPTH_PLAYER2_ARM;


			girl_died				= new AnimatedSprite(Game);
			for (int frameIndex=1; frameIndex<=45; frameIndex++)
			{
				girl_died.AddFrame("player2_died_" + frameIndex.ToString("D4"));
			}
			components.Add(girl_died);
			girl_died.Depth			= GameLevelScreen.DEPTH_PLAYER2_LEFTSIDE;
			girl_died.Enabled		= false;
			girl_died.Visible		= false;
			girl_died.MinFrameIndex = 0;
			girl_died.MaxFrameIndex = 44;

			// Eight guitar frames, chosen from outside through GuitarFrameIndex; Reset puts it
			// back to frame 0.
			guitar					= new AnimatedSprite(Game);
			guitar.Scale			= 0.25f;
			guitar.AddFrame("guitar");
			guitar.AddFrame("guitar1");
			guitar.AddFrame("guitar2");
			guitar.AddFrame("guitar3");
			guitar.AddFrame("guitar4");
			guitar.AddFrame("guitar5");
			guitar.AddFrame("guitar6");
			guitar.AddFrame("guitar7");
			components.Add(guitar);
			guitar.MinFrameIndex	= 0;
			guitar.MaxFrameIndex	= 7;
		}

		public override void Initialize()
		{
			base.Initialize();
		}

		public void Dismount()
		{
			mode							= Player2ModeType.Dismounting;

			// The body is limited to the gesture block while the right side and arm are hidden,
			// and the guitar fades out from full alpha.
			girl_leftside.MinFrameIndex		= 30;
			girl_leftside.MaxFrameIndex		= 59;
			girl_leftside.FrameIndex		= 30;
			girl_leftside.FrameIndexVelocity= 0.5f;
			girl_rightside.Visible			= false;
			girl_arm.Visible				= false;

			guitar.Alpha					= 1;
			guitar.AlphaVelocity			= -2;
		}

		public void Mount()
		{
			mode							= Player2ModeType.Mounting;

			// Plays the reversed mount block while the guitar fades back in from transparent;
			// Update calls Reset once this animation stops.
			girl_leftside.MinFrameIndex		= 60;
			girl_leftside.MaxFrameIndex		= 89;
			girl_leftside.FrameIndex		= 60;
			girl_leftside.FrameIndexVelocity= 0.5f;
			girl_rightside.Visible			= false;
			girl_arm.Visible				= false;

			guitar.Enabled					= true;
			guitar.Visible					= true;
			guitar.Alpha					= 0;
			guitar.AlphaVelocity			= 2;
		}

		public void Kill()
		{
			// Swaps the body for the death animation at the body's current spot. The root sprite
			// is flung left and pulled downward, while the guitar stays visible, flies on its own
			// path and spins at a random rate between -2.5 and -1.5.
			mode					= Player2ModeType.Dying;
			girl_leftside.Visible	= false;
			girl_rightside.Visible	= false;
			girl_arm.Visible		= false;
			guitar.Visible			= true;

			girl_died.Enabled		= true;
			girl_died.Visible		= true;
			girl_died.Position		= girl_leftside.Position;
			girl_died.FrameIndex	= 0;
			girl_died.FrameIndexVelocity	= 1;

			Acceleration			= new Vector2(-400, 70);
			Velocity				= new Vector2(-400, -20);
			guitar.Velocity			= new Vector2(8, -20);
			guitar.Acceleration		= new Vector2(-250, 30);
			guitar.Alpha			= 1;
			guitar.AlphaVelocity	= 0;
			guitar.RotationVelocity	= Randomizer.NextFloat(-2.5f, -1.5f);
		}

		public override void Reset()
		{
			guitar.FrameIndex							= 0;
			girl_died.Enabled							= false;

			girl_died.Visible							= false;

			girl_leftside.Visible						= true;
			girl_leftside.MinFrameIndex					= 0;
			girl_leftside.MaxFrameIndex					= 29;
			// Frame 15 is the pose that the setIndex formula in Update gives for zero rotation.
			girl_leftside.FrameIndex					= 15;

			girl_rightside.Visible						= true;

			girl_arm.Visible							= true;

			guitar.Enabled								= true;
			guitar.Visible								= true;
			guitar.Reset();
			mode										= Player2ModeType.Playing;

			ShouldDisappearAfterGesture					= false;
			base.Reset();
		}

		public override void Update(GameTime gameTime)
		{
			switch (mode)
			{
			case Player2ModeType.Playing:
			{
				did_fire_a							= false;
				did_fire_b							= false;
				did_fire_x							= false;
				did_fire_y							= false;

				float y;
				int setIndex;

				// Guitar controllers aim with the right stick's Y and fire on strums; other pads
				// aim with the left stick and fire on each button.
				if (GamePad.GetCapabilities(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two)).GamePadType == GamePadType.Guitar
					|| GamePad.GetCapabilities(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two)).GamePadType == GamePadType.AlternateGuitar)
				{
					// Asin maps stick Y in [-1, 1] to an angle in [-π/2, π/2], and the result is
					// negated, so stick Y of 1 gives -π/2.
					y = -(float)Math.Asin(GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two)).ThumbSticks.Right.Y);

					if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two)).DPad.Down == ButtonState.Pressed ||
						GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two)).DPad.Up == ButtonState.Pressed)
					{
						// A strum is a fresh press of DPad up or down. Every coloured button held
						// at that moment fires together, and nothing fires again until the strum
						// bar is released.
						if (!strumPressed)
						{
							strumPressed		= true;

							if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two)).Buttons.A == ButtonState.Pressed)
							{
								did_fire_a		= true;
							}

							if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two)).Buttons.B == ButtonState.Pressed)
							{
								did_fire_b		= true;
							}

							if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two)).Buttons.X == ButtonState.Pressed)
							{
								did_fire_x		= true;
							}

							if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two)).Buttons.Y == ButtonState.Pressed)
							{
								did_fire_y		= true;
							}
						}
					}
					else
					{
						strumPressed			= false;
					}
				}
				else
				{
					y						= -(float)Math.Asin(GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two)).ThumbSticks.Left.Y);

					// Each face button fires on its own press edge, independent of the others.
					if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two)).Buttons.A == ButtonState.Pressed)
					{
						if (!buttonAPressed)
						{
							buttonAPressed		= true;
							did_fire_a			= true;
						}
					}
					else
					{
						buttonAPressed		= false;
					}

					if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two)).Buttons.B == ButtonState.Pressed)
					{
						if (!buttonBPressed)
						{
							buttonBPressed		= true;
							did_fire_b			= true;
						}
					}
					else
					{
						buttonBPressed		= false;
					}

					if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two)).Buttons.X == ButtonState.Pressed)
					{
						if (!buttonXPressed)
						{
							buttonXPressed		= true;
							did_fire_x			= true;
						}
					}
					else
					{
						buttonXPressed		= false;
					}

					if (GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two)).Buttons.Y == ButtonState.Pressed)
					{
						if (!buttonYPressed)
						{
							buttonYPressed	= true;
							did_fire_y		= true;
						}
					}
					else
					{
						buttonYPressed		= false;
					}
				}

				// Rotation moves toward the target by at most π/30 per update and snaps once
				// within that step. For example, a target of 0.5 from 0 goes about 0.105, 0.209,
				// 0.314, 0.419, then snaps to 0.5 on the fifth update. The snap branch also keeps
				// the division below from ever seeing a zero difference.
				if (Math.Abs(y - Rotation) < Math.PI / 30)
				{
					Rotation		= y;
				}
				else
				{
					Rotation		+= ((y - Rotation) / Math.Abs(y - Rotation)) * (float)Math.PI / 30;
				}

				girl_leftside.Position			= position;
				girl_rightside.Position			= position;
				girl_arm.Position				= position;

				guitar.Depth					= GameLevelScreen.DEPTH_PLAYER2_GUITAR;
				
				guitar.Position					= position;
				
				// Maps rotation from -π/2..π/2 onto frames 0..30: 0 gives 15, π/4 gives 22 (22.5
				// truncated), and π/2 gives 30, which the clamp below turns into 29.
				setIndex						= (int)((Rotation / (Math.PI/2) + 1) * 15);

				if (setIndex < 0)
				{
					setIndex					= 0;
				}
				else if (setIndex > 29)
				{
					setIndex					= 29;
				}
				
				girl_leftside.FrameIndex			= setIndex;
				girl_rightside.FrameIndex			= setIndex;
				girl_arm.FrameIndex					= setIndex;

				guitar.Position						= Position + new Vector2(0, -30);

				// Both branches shift the guitar left of the body, because sin and the multiplier
				// always have opposite signs, while the vertical shift follows the sign of
				// rotation. For example, -π/2 gives (-30, -55) from Position and π/2 gives (-35,
				// -5).
				if (Rotation < 0)
				{
					guitar.Position				+= new Vector2((float)Math.Sin(Rotation) * 30, (float)Math.Sin(Rotation) * 25);
				}
				else
				{
					guitar.Position				+= new Vector2((float)Math.Sin(Rotation) * -35, (float)Math.Sin(Rotation) * 25);
				}

				guitar.Rotation						= Rotation;
				break;
			}
			case Player2ModeType.Dying:
			{
				girl_died.Position					= position;
				break;
			}
			case Player2ModeType.Dismounting:
			{
				girl_rightside.Position				= position;
				girl_arm.Position					= position;

				// The body slides outward as the gesture plays: frame 30 gives no offset and frame
				// 59 gives (52.2, -8.7).
				girl_leftside.Position				= position + new Vector2((girl_leftside.FrameIndex - 30) * 1.8f, 
															(girl_leftside.FrameIndex - 30) * -0.3f);

				guitar.Position						= Position + new Vector2(0, -30);

				if (Rotation < 0)
				{
					guitar.Position					+= new Vector2((float)Math.Sin(Rotation) * 30, (float)Math.Sin(Rotation) * 25);
				}
				else
				{
					guitar.Position					+= new Vector2((float)Math.Sin(Rotation) * -35, (float)Math.Sin(Rotation) * 25);
				}

				guitar.Rotation						= Rotation;

				// The end of the gesture is detected by its frame velocity reaching zero. Without
				// ShouldDisappearAfterGesture the player simply stays in Dismounting. The early
				// return skips base.Update for this frame.
				if (girl_leftside.FrameIndexVelocity.Equals(0) && ShouldDisappearAfterGesture)
				{
					Enabled							= false;
					Visible							= false;
					return;
				}
				break;
			}
			case Player2ModeType.Mounting:
			{
				girl_rightside.Position				= position;
				girl_arm.Position					= position;

				// Mirror of the dismount slide: frame 60 starts at (52.2, -8.7) and frame 89 lands
				// on the body position.
				girl_leftside.Position				= position + new Vector2((89 - girl_leftside.FrameIndex) * 1.8f, 
															(89 - girl_leftside.FrameIndex) * -0.3f);

				guitar.Position						= Position + new Vector2(0, -30);

				if (Rotation < 0)
				{
					guitar.Position					+= new Vector2((float)Math.Sin(Rotation) * 30, (float)Math.Sin(Rotation) * 25);
				}
				else
				{
					guitar.Position					+= new Vector2((float)Math.Sin(Rotation) * -35, (float)Math.Sin(Rotation) * 25);
				}

				guitar.Rotation						= Rotation;

				// When the mount animation stops, Reset restores the aim frames, child visibility
				// and Playing mode.
				if (girl_leftside.FrameIndexVelocity.Equals(0))
				{
					Reset();
				}
				break;
			}
			}

			base.Update(gameTime);
		}
	}
}
