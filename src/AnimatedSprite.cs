/*
 * Plays a frame animation by swapping the sprite's texture among frames loaded from a list of
 * content names. AddFrame queues names and LoadContent loads them in the same order. Each Update
 * adds FrameIndexVelocity to FrameIndex, whose setter clamps it to the min/max range and picks
 * textures[(int)FrameIndex]. Drawing, motion and fading come from Sprite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.Input.Touch;

namespace RighteousAxe
{
    /// <summary>
    /// Assumes each animation frame is an individual texture.
    /// </summary>
    public class AnimatedSprite : Sprite
    {
        private List<Texture2D> textures = new List<Texture2D>();
        private List<string> textureNames = new List<string>();
        public int EqualizerIndex;

        private float _frameIndex;
        /// <summary>
        /// The setter compares the truncated value against the bounds. With MaxFrameIndex 4, a
        /// value of 4.9 is kept, while 5.2 becomes 4 and the animation stops because
        /// FrameIndexVelocity is zeroed.
        /// </summary>
        public float FrameIndex 
        {
            get
            {
                return _frameIndex;
            }
            set
            {
                _frameIndex = value;
                if ((int)_frameIndex > MaxFrameIndex)
                {
                    _frameIndex = MaxFrameIndex;
                    FrameIndexVelocity = 0;
                }
                else if ((int)_frameIndex < MinFrameIndex)
                {
                    _frameIndex = MinFrameIndex;
                    FrameIndexVelocity = 0;
                }
                // Until LoadContent has filled the texture list, this guard leaves the current
                // texture unchanged.
                if ((int)FrameIndex < textures.Count)
                    texture = textures[(int)FrameIndex];
            }
        }

        public float FrameIndexVelocity;
        public int MaxFrameIndex = int.MaxValue;
        public int MinFrameIndex = int.MinValue;
        public float Strength;
        public List<AnimatedSprite> AssociatedSprites = new List<AnimatedSprite>();
        public bool ShouldInitialize = true;

        public AnimatedSprite(Game game)
            : base(game, null)
        {

        }
            
        /// <summary>
        /// Adds the different frames of the animation to the internal list of texture names.
        /// </summary>
        public void AddFrame(string textureName)
        {
            textureNames.Add(textureName);
        }

        override public void Initialize()
        {
            // Returning early also skips DrawableGameComponent.Initialize, which is what calls
            // LoadContent. As a result no frames are loaded and no child components are
            // initialized.
            if (ShouldInitialize == false)
                return;
            
            base.Initialize();
        }

        override protected void LoadContent()
        {
            foreach (string s in textureNames)
                textures.Add(Game.Content.Load<Texture2D>(s));
            base.LoadContent();
        }

        override public void Update(GameTime gameTime)
        {
            // Velocity is counted in frames per Update call, not per second, so 0.25 moves on one
            // texture every four calls. This step runs before Sprite.Update checks Enabled and
            // pause.
            FrameIndex += FrameIndexVelocity;
            texture = textures[(int)FrameIndex];
            base.Update(gameTime);
        }
    }
}
