/*
 * Provides a drawable game component with a texture, simple physics and timed effects, plus child
 * components that it initializes, updates and draws along with itself. Each Update handles start
 * and stop delays and runs any alpha fade started by FadeIn or FadeOut. It then integrates
 * position, velocity, alpha, rotation and scale, using elapsed seconds capped at 1/30. All of this
 * is skipped while the sprite is disabled or the game is paused. TimeSpan.MaxValue marks a fade or
 * timer as inactive.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.Input.Touch;

namespace RighteousAxe
{
    public class Sprite : DrawableGameComponent
    {
        /// <summary>
        /// Children are initialized, updated and drawn by this sprite. Disabled children are
        /// skipped in Update and invisible ones in Draw.
        /// </summary>
        public List<DrawableGameComponent> components = new List<DrawableGameComponent>();
        protected BoundingBox boundingBox = new BoundingBox();
        protected Texture2D texture;
        private string textureName;
        /// <summary>
        /// When this is set before content loads, the texture comes from this manager instead of
        /// Game.Content.
        /// </summary>
        public ContentManager AlternateContentManager;

        protected Vector2 position = new Vector2(0, 0);
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        protected Vector2 velocity = new Vector2(0, 0);
        public Vector2 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }

        public Vector2 Acceleration = Vector2.Zero;
        public float Alpha = 1.0f;
        public float AlphaVelocity;
        public float Depth;
        public bool FlipHorizontally = false;
        public Color Color = Color.White;
        public Sprite ProxySprite;
        public float Rotation;
        public float RotationVelocity;
        private float scale = 1.0f;
        public float Scale { get { return scale; } set { scale = value; } }
        public float ScaleX;
        public float ScaleY;
        public float ScaleVelocity;
        public float ScaleMin = float.NegativeInfinity;
        public float ScaleMax = float.PositiveInfinity;
        public float ScaleAcceleration;
        /// <summary>
        /// Holds the remaining fade time, with MaxValue meaning no fade is running. initialFadeTime
        /// keeps the full length used to compute alpha.
        /// </summary>
        private TimeSpan fadeTime = TimeSpan.MaxValue;
        private TimeSpan initialFadeTime;
        private bool isFadingOut;
        /// <summary>
        /// When true, the sprite is made disabled and invisible if its alpha falls below 0, its
        /// scale goes negative, or its fade-out ends.
        /// </summary>
        public bool ShouldDisableAutomatically = true;
        public Vector2 BoundingBoxSize = Vector2.Zero;
        public Vector2 VelocityMin = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
        public Vector2 VelocityMax = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
        /// <summary>
        /// While TimeUntilStart is not MaxValue, Update counts it down and applies no motion, alpha
        /// or scale change. TimeUntilStop, once it reaches zero, zeroes all velocities and the
        /// acceleration.
        /// </summary>
        public TimeSpan TimeUntilStart = TimeSpan.MaxValue;
        public TimeSpan TimeUntilStop = TimeSpan.MaxValue;

        /// <summary>
        /// Builds an axis-aligned box centred on Position, sized by Width and Height unless
        /// BoundingBoxSize is non-zero, with Z left at zero. For example, Position (100, 50), a
        /// 32-pixel-wide texture and scale 2 give Min.X 68 and Max.X 132.
        /// </summary>
        public virtual BoundingBox BoundingBox
        {
            get
            {
                if (BoundingBoxSize == Vector2.Zero)
                {
                    boundingBox.Min.X = Position.X - Width / 2;
                    boundingBox.Min.Y = Position.Y - Height / 2;
                    boundingBox.Max.X = Position.X + Width / 2;
                    boundingBox.Max.Y = Position.Y + Height / 2;
                    return boundingBox;
                }
                else
                {
                    boundingBox.Min.X = position.X - BoundingBoxSize.X / 2;
                    boundingBox.Min.Y = Position.Y - BoundingBoxSize.Y / 2;
                    boundingBox.Max.X = Position.X + BoundingBoxSize.X / 2;
                    boundingBox.Max.Y = Position.Y + BoundingBoxSize.Y / 2;
                    return boundingBox;
                }
            }
        }

        /// <summary>
        /// The on-screen size is texture size times Scale times ScaleX or ScaleY, and it is 0 while
        /// no texture is loaded.
        /// </summary>
        public virtual float Height { get { if (texture != null) return texture.Height * scale * ScaleY; return 0.0f; } }
        public virtual float Width { get { if (texture != null) return texture.Width * scale * ScaleX; return 0.0f; } }

        public Sprite(Game game, string newTextureName) : base(game)
        {
            textureName = newTextureName;
            ScaleX = 1.0f;
            ScaleY = 1.0f;
        }

        /// <summary>
        /// Ramps Alpha from 0 to 1 over the given time, starting on the next Update. It does not
        /// change Enabled or Visible.
        /// </summary>
        public void FadeIn(TimeSpan ts)
        {
            fadeTime = ts;
            isFadingOut = false;
            initialFadeTime = ts;
        }

        /// <summary>
        /// Ramps Alpha from 1 down to 0. When ShouldDisableAutomatically is true, the sprite is
        /// then disabled and hidden.
        /// </summary>
        public void FadeOut(TimeSpan ts)
        {
            fadeTime = ts;
            isFadingOut = true;
            initialFadeTime = ts;
        }

        public override void Initialize()
        {
            foreach (DrawableGameComponent d in components)
                d.Initialize();
            base.Initialize();
        }

        /// <summary>
        /// A null texture name loads nothing. AnimatedSprite passes null and sets the texture from
        /// its own frames.
        /// </summary>
        protected override void LoadContent()
        {
            if (textureName != null)
            {
                if(AlternateContentManager == null)
                    texture = Game.Content.Load<Texture2D>(textureName);
                else
                    texture = AlternateContentManager.Load<Texture2D>(textureName);
            }
            base.LoadContent();
        }

        /// <summary>
        /// Restores the motion, fade and scale-factor defaults. Position, Scale, Color, Depth,
        /// TimeUntilStart, TimeUntilStop, Enabled and Visible are left as they are.
        /// </summary>
        public virtual void Reset()
        {
            Acceleration = Vector2.Zero;
            Alpha = 1.0f;
            AlphaVelocity = 0;
            fadeTime = TimeSpan.MaxValue;
            isFadingOut = false;
            ProxySprite = null;
            Rotation = 0;
            RotationVelocity = 0;
            ScaleAcceleration = 0;
            ScaleVelocity = 0;
            ScaleMin = float.NegativeInfinity;
            ScaleMax = float.PositiveInfinity;
            ScaleX = 1.0f;
            ScaleY = 1.0f;
            ShouldDisableAutomatically = true;
            Velocity = Vector2.Zero;
            VelocityMin = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
            VelocityMax = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
        }

        public override void Update(GameTime gameTime)
        {
            // don't update if disabled
            if (!Enabled) return;
            // don't update if paused
            if (((MyGame)Game).IsPaused) return;

            // check if we should be done
            if (TimeUntilStop != TimeSpan.MaxValue)
            {
                // Uses unclamped elapsed time. Once the countdown reaches zero all motion stops
                // and the timer returns to MaxValue, so it fires only once.
                TimeUntilStop -= gameTime.ElapsedGameTime;
                if (TimeUntilStop.TotalSeconds <= 0)
                {
                    Acceleration = Vector2.Zero;
                    AlphaVelocity = 0;
                    RotationVelocity = 0;
                    ScaleVelocity = 0;
                    Velocity = Vector2.Zero;
                    TimeUntilStop = TimeSpan.MaxValue;
                }
            }


            // update components
            foreach (DrawableGameComponent d in components)
            {
                // Children update before this sprite's own fade and motion, so they see its values
                // from the previous frame.
                if (d.Enabled == false) continue;
                d.Update(gameTime);
            }

            // do fading
            if (fadeTime != TimeSpan.MaxValue)
            {
                // Fade alpha is remaining time over total time. A 2000 ms fade-out after 500 ms
                // gives 1500 / 2000 = 0.75, and a fade-in at the same point gives 0.25.
                fadeTime -= gameTime.ElapsedGameTime;
                if (isFadingOut)
                {
                    Alpha = (float)(fadeTime.TotalMilliseconds) / (float)(initialFadeTime.TotalMilliseconds);
                    // The last step leaves Alpha slightly past 0 or 1. While the sprite is
                    // started, the alpha clamp further down pulls it back into range.
                    if (fadeTime.TotalMilliseconds < 0.0)
                    {
                        if(ShouldDisableAutomatically)
                        {
                            Enabled = false;
                            Visible = false;
                        }
                        isFadingOut = false;
                        fadeTime = TimeSpan.MaxValue;
                    }
                }
                else
                {
                    Alpha = 1.0f - (float)(fadeTime.TotalMilliseconds) / (float)(initialFadeTime.TotalMilliseconds);
                    if (fadeTime.TotalMilliseconds < 0.0)
                    {
                        fadeTime = TimeSpan.MaxValue;
                    }
                }
            }

            // A long frame is treated as 1/30 s, so after a stall motion slows instead of jumping.
            // Fades and timers still use the real elapsed time.
            float elapsed = (float)(gameTime.ElapsedGameTime.TotalSeconds);
            if (elapsed > 1.0f / 30.0f)
                elapsed = 1.0f / 30.0f;

            if (TimeUntilStart == TimeSpan.MaxValue)
            {
                position.X += velocity.X * elapsed;
                position.Y += velocity.Y * elapsed;

                velocity.X += Acceleration.X * elapsed;
                velocity.Y += Acceleration.Y * elapsed;

                // Leaving the velocity range zeroes that axis's acceleration instead of clamping
                // the velocity. With VelocityMax.X 100, velocity 95 and acceleration 200, one 1/30
                // s step reaches about 101.7, acceleration X becomes 0, and velocity stays there.
                if (velocity.X < VelocityMin.X || velocity.X > VelocityMax.X)
                    Acceleration = new Vector2(0, Acceleration.Y);
                if (velocity.Y < VelocityMin.Y || velocity.Y > VelocityMax.Y)
                    Acceleration = new Vector2(Acceleration.X, 0);

                Alpha += AlphaVelocity * elapsed;
                if (Alpha < 0.0f)
                {
                    Alpha = 0.0f;
                    if (ShouldDisableAutomatically)
                    {
                        Visible = false;
                        Enabled = false;
                    }
                }
                if (Alpha > 1.0f)
                    Alpha = 1.0f;

                Rotation += RotationVelocity * elapsed;

                // Scale changes only while ScaleVelocity is non-zero. Crossing ScaleMin or
                // ScaleMax stops it just past the limit without clamping Scale.
                if (ScaleVelocity != 0)
                {
                    ScaleVelocity += ScaleAcceleration * elapsed;

                    Scale += ScaleVelocity * elapsed;
                    if (Scale < 0.0f && ShouldDisableAutomatically)
                    {
                        Visible = false;
                        Enabled = false;
                    }

                    if (Scale < ScaleMin || Scale > ScaleMax)
                        ScaleVelocity = 0;
                }
            }
            else
            {
                // Nothing moves during the start delay, including on the frame when the delay runs
                // out.
                TimeUntilStart -= gameTime.ElapsedGameTime;
                if (TimeUntilStart.TotalSeconds <= 0)
                {
                    TimeUntilStart = TimeSpan.MaxValue;
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible) return;

            // Children are drawn before this sprite's own texture.
            foreach (DrawableGameComponent d in components)
            {
                if (d.Visible == false) continue;
                d.Draw(gameTime);
            }

            // The origin is the texture's centre, so the destination rectangle is centred on
            // Position and rotation turns about that point. Color * Alpha scales all four channels
            // to give the transparency.
            if (texture != null)
            {
                SpriteBatch spriteBatch = ((MyGame)Game).spriteBatch;
                if (FlipHorizontally == false)
                {
                    spriteBatch.Draw(
                        texture, new Rectangle((int)position.X,
                            (int)position.Y,
                            (int)Width,
                            (int)Height),
                        null,
                        Color * (Alpha),
                        Rotation,
                        new Vector2(texture.Width / 2f, texture.Height / 2f),
                        SpriteEffects.None,
                        Depth);
                }
                else
                {
                    spriteBatch.Draw(
                        texture, new Rectangle((int)position.X,
                            (int)position.Y,
                            (int)Width,
                            (int)Height),
                        null,
                        Color * (Alpha),
                        Rotation,
                        new Vector2(texture.Width / 2f, texture.Height / 2f),
                        SpriteEffects.FlipHorizontally,
                        Depth);
                }

            }
        }
    }
}
