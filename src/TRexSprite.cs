/*
 * Animates a dinosaur sprite across 89 frames. Frames 0..29 play forward and 30..58 play back to
 * the start for a roar, while 59..88 show it dying. Roar starts the roar and Update stops it back
 * on frame 0; Kill jumps to frame 59, fades the sprite and holds frame 88 at the end. Hit tints
 * the sprite red briefly.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace RighteousAxe
{
	public class TRexSprite : AnimatedSprite
	{
		private bool isDead = false;
		List<Sprite> markers = new List<Sprite>();

		public override BoundingBox BoundingBox
		{
			get
			{
				// The corners lie 150 units out at angle Rotation + 4.8 rad and 60 units out at
				// Rotation + 0.2 rad, so both turn with the sprite.
				boundingBox.Min.X = Position.X + (float)Math.Cos(Rotation + 4.8f) * 150;
				boundingBox.Min.Y = Position.Y + (float)Math.Sin(Rotation + 4.8f) * 150;
				boundingBox.Max.X = Position.X + (float)Math.Cos(Rotation + 0.2f) * 60;
				boundingBox.Max.Y = Position.Y + (float)Math.Sin(Rotation + 0.2f) * 60;
				return boundingBox;
			}
		}

		public Vector2 HeadPosition
		{
			get
			{
				return Position + new Vector2(0, -160);
			}
		}

		public bool IsDead
		{
			get
			{
				return isDead;
			}
		}

		public Vector2 ShooterPosition
		{
			get
			{
				return Position + new Vector2((float)Math.Cos(Rotation - 1) * 300, (float)Math.Sin(Rotation - 1) * 300);
			}
		}

		public Vector2 TargetPosition
		{
			get
			{
				return Position;
			}
		}

		public TRexSprite(Game game)
			: base (game)
		{
			for (int i = 1; i <= 30; ++i)
			{
				AddFrame("trex_" + i.ToString("D4"));
			}

			for (int i = 29; i >= 1; --i)
			{
				AddFrame("trex_" + i.ToString("D4"));
			}

			for (int i = 1; i <= 30; ++i)
			{
				AddFrame("trex_died_" + i.ToString("D4"));
			}
		}

		public void Hit()
		{
			Color = new Color(255, 0, 0);
		}

		public override void Initialize()
		{
			base.Initialize();
		}

		public void Kill(Sprite bullet)
		{
			FadeOut(TimeSpan.FromSeconds(2));
			Acceleration = new Vector2(100, 100);
			FrameIndex = 59;
			FrameIndexVelocity = 0.5f;

			isDead = true;
		}

		public override void Reset()
		{
			isDead = false;
			base.Reset();
		}

		public void Roar()
		{
			FrameIndexVelocity = 0.5f;
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			if (!isDead)
			{
				// Once frame 58, the last roar frame, is reached, the animation returns to frame 0
				// and stops until Roar is called.
				if (FrameIndex >= 59 - 1)
				{
					FrameIndex = 0;
					FrameIndexVelocity = 0;
				}
			}
			else
			{
				if (FrameIndex >= 90 - 2)
				{
					FrameIndex = 88;
					FrameIndexVelocity = 0;
				}
			}

			if (Color != Color.White)
			{
				// With green and blue at zero only red drops, so two updates after Hit's (255, 0,
				// 0) the color reaches (253, 0, 0) and snaps back to white.
				Color = new Color(Color.R - 1, Color.G - 1, Color.B - 1);
				if (Color == new Color(253, 0, 0))
					Color = Color.White;
			}
		}
	}
}
