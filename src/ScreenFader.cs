/*
 * Covers the screen with a black rectangle that is centred on the screen, scaled to its width and
 * height, and starts hidden and disabled. FadeIn and FadeOut make it active and run Sprite's alpha
 * fade, from 0 to 1 or from 1 to 0. Because ShouldDisableAutomatically stays true, a finished
 * fade-out hides it again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.Input.Touch;

namespace RighteousAxe
{
    class ScreenFader : Sprite
    {
        public ScreenFader(Game game) : base(game, "pixel_white")
        {
            Enabled = false;
            Visible = false;
            Color = Color.Black;
            Depth = 0.0f;
            Position = new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY);
            ScaleX = ScreenDimensions.Width;
            ScaleY = ScreenDimensions.Height;
        }

        public void FadeIn(float seconds)
        {
            Enabled = true;
            Visible = true;
            FadeIn(TimeSpan.FromSeconds(seconds));
        }

        public void FadeOut(float seconds)
        {
            Enabled = true;
            Visible = true;
            FadeOut(TimeSpan.FromSeconds(seconds));
        }
    }
}
