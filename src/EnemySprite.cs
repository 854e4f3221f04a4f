/*
 * Draws an enemy as a five-frame animated sprite with a matching overlay sprite held as a child
 * component. After each update the overlay copies the enemy's frame, position, rotation and scale
 * and takes a slightly lower depth. The overlay is hidden while the frame is 3.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RighteousAxe
{
    class EnemySprite : AnimatedSprite
    {
        AnimatedSprite overlaySprite;

        public EnemySprite(Game game) : base (game)
        {
            Depth = GameLevelScreen.DEPTH_ENEMIES;
            AddFrame("enemy");
            AddFrame("enemy2");
            AddFrame("enemy3");
            AddFrame("pixel_white");
            AddFrame("enemy5");

            overlaySprite = new AnimatedSprite(game);
            overlaySprite.AddFrame("enemy_overlay");
            overlaySprite.AddFrame("enemy2_overlay");
            overlaySprite.AddFrame("enemy3_overlay");
            // Index 3 repeats enemy3_overlay, so the overlay list also has five entries and lines
            // up index for index with the enemy frames.
            overlaySprite.AddFrame("enemy3_overlay");
            overlaySprite.AddFrame("enemy5_overlay");
            components.Add(overlaySprite);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // don't show the overlay for the castle doors
            if (FrameIndex == 3)
            {
                overlaySprite.Enabled = false;
                overlaySprite.Visible = false;
            }
            else
            {
                overlaySprite.Enabled = true;
                overlaySprite.Visible = true;
                overlaySprite.FrameIndex = FrameIndex;
            }
            // Sprite.Update has already updated the overlay as a child, so these copied values
            // take effect when it is drawn.
            overlaySprite.Depth = Depth - 0.001f;
            overlaySprite.Position = Position;
            overlaySprite.Rotation = Rotation;
            overlaySprite.Scale = Scale;
        }
    }
}
