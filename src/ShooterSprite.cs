/*
 * A composite on-screen figure built from child sprites: a board, a girl body, an arm and a
 * guitar. In Update, each child's position, depth and frame are derived from this sprite's
 * Position, Rotation and Velocity. Rotation selects one of 30 aim poses for the body and arm, and
 * GirlIndex 2 shifts every frame choice into a second block of the same frame lists. Hit briefly
 * tints the body red and flashes the board white. Kill starts the death animation and flings the
 * figure and board apart, and Reset returns everything to the living state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RighteousAxe
{
    class ShooterSprite : AnimatedSprite
    {
        Sprite board;
        Color board_color;
        AnimatedSprite girl;
        AnimatedSprite girl_arm;
        AnimatedSprite guitar;
        int _guitarFrameIndex;
        long tickCounter;

        // =========================  public properties  ===========================//
                                              
        public bool BoardVisible {
            get { return board.Visible; }
            set { board.Visible = value; }
        }
        public int GuitarFrameIndex {
            get { return _guitarFrameIndex; }
            set {
                _guitarFrameIndex = value;
                guitar.FrameIndex = value;
            }
        }
        public int GirlIndex = 1;
        public override float Height { get { return 150; } }
        public override float Width { get { return 150; } }
        public bool IsDead = false;
        public bool IsTrexShooter = false;
        public Color ShotColor = Color.White;


        // =========================  public methods  ===========================//
        //
        public ShooterSprite(Game game)
            : base(game)
        {
            AddFrame("pixel_blank");

            // shooter's board
            board = new Sprite(this.Game, "board_shooter");
            // Depth offsets from girl: board +0.020 (behind), guitar -0.010 and arm -0.020 (in
            // front). SetDepth keeps the same offsets.
            board.Depth = GameLevelScreen.DEPTH_ENEMIES + 0.020f;
            components.Add(board);

            guitar = new AnimatedSprite(this.Game);
            guitar.Depth = GameLevelScreen.DEPTH_ENEMIES - 0.010f;
            guitar.FlipHorizontally = true;
            guitar.Scale = 0.25f;
            guitar.AddFrame("guitar");
            guitar.AddFrame("guitar1");
            guitar.AddFrame("guitar2");
            guitar.AddFrame("guitar3");
            components.Add(guitar);

            girl = new AnimatedSprite(this.Game);
            girl.Depth = GameLevelScreen.DEPTH_ENEMIES;
            girl.FlipHorizontally = true;
            girl.FrameIndexVelocity = 0;
            girl.MinFrameIndex = 0;
            girl.Enabled = true;
            girl.Visible = true;
            // girl frames
            for (int i = 1; i <= 30; i++)
                girl.AddFrame("shooter1_" + i.ToString("D4"));
            for (int i = 1; i <= 60; i++)
                girl.AddFrame("shooter1_died_" + i.ToString("D4"));
            // For each aim pose 10 to 20 this adds five frames in the order anim1, anim2, anim3,
            // anim2, anim1, so pose i occupies indices 90+(i-10)*5 to 94+(i-10)*5.
            for (int i = 10; i <= 20; i++) {
                for (int j = 1; j <= 3; j++)
                    girl.AddFrame("shooter1_anim"+j.ToString()+"_" + i.ToString("D4"));
                for (int j = 2; j >= 1; j--)
                    girl.AddFrame("shooter1_anim"+j.ToString()+"_" + i.ToString("D4"));
            }

            // alt girl frames
            for (int i = 1; i <= 30; i++)
                girl.AddFrame("shooter2_" + i.ToString("D4"));
            for (int i = 1; i <= 60; i++)
                girl.AddFrame("shooter2_died_" + i.ToString("D4"));

            girl_arm = new AnimatedSprite(this.Game);
            girl_arm.Depth = GameLevelScreen.DEPTH_ENEMIES - 0.020f;
            girl_arm.FlipHorizontally = true;
            // girl arm frames
            for (int i = 1; i <= 30; i++)
                girl_arm.AddFrame("shooter1_arm_" + i.ToString("D4"));
            // alt girl arm frames
            for (int i = 1; i <= 30; i++)
                girl_arm.AddFrame("shooter2_arm_" + i.ToString("D4"));
            components.Add(girl_arm);
            components.Add(girl);
        }

        /// <summary>
        /// The body goes pure red and the board white. Update then walks both colors back: the body
        /// returns to white after two updates, and the board returns to board_color after five.
        /// </summary>
        public void Hit()
        {
            board.Color = Color.White;
            girl.Color = new Color(255, 0, 0);
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public void Kill(Sprite bullet)
        {
            // The board is thrown left and faded out. The body jumps to the first death frame of
            // its set and advances half a frame per update, while the arm and guitar are hidden.
            board.Acceleration = new Vector2(-1200, 100);
            board.FadeOut(TimeSpan.FromSeconds(2));
            if (GirlIndex == 1)
                girl.FrameIndex = 30;
            else
                girl.FrameIndex = 175;
            girl.FrameIndexVelocity = 0.5f;
            // A nonzero MinFrameIndex is what Update reads as the dying state.
            girl.MinFrameIndex = 30;
            girl_arm.Enabled = false;
            girl_arm.Visible = false;
            guitar.Enabled = false;
            guitar.Visible = false;
            Acceleration = new Vector2(-600, 300);
            IsDead = true;
            Velocity = bullet.Velocity / 2;
            // A T-rex shooter falls to the right instead: these assignments replace the leftward
            // accelerations set above.
            if (IsTrexShooter) {
                board.Acceleration = new Vector2(1200, 100);
                Acceleration = new Vector2(600, 300);
            }
        }

        /// <summary>
        /// Frame 0 with MinFrameIndex 0 puts Update back on the living aim poses. tickCounter
        /// restarts the idle loop timing.
        /// </summary>
        public override void Reset()
        {
            board.Reset();
            board.Enabled = true;
            board.Visible = true;
            girl.MinFrameIndex = 0;
            girl.FrameIndex = 0;
            girl.FrameIndexVelocity = 0;
            girl_arm.Enabled = true;
            girl_arm.Visible = true;
            guitar.Reset();
            guitar.Enabled = true;
            guitar.Visible = true;
            IsDead = false;
            tickCounter = 0;
            base.Reset();
        }

        /// <summary>
        /// board_color is the resting color that the board's flash fades back to in Update.
        /// </summary>
        public void SetColor(Color aColor)
        {
            board.Color = aColor;
            board_color = aColor;
        }

        // set depth maintains relative depths
        public void SetDepth(float new_depth)
        {
            girl.Depth = new_depth;
            board.Depth = girl.Depth + 0.020f;
            girl_arm.Depth = girl.Depth - 0.020f;
            guitar.Depth = girl.Depth - 0.010f;
            Depth = new_depth;
        }

        public override void Update(GameTime gameTime)
        {
            // Counts updates. Halved and taken mod 5, it steps through the five idle-loop frames.
            tickCounter++;
            if (girl.Color != Color.White) {
                // The Color constructor clamps the negative green and blue to 0, so after Hit the
                // body goes (254,0,0) and then (253,0,0), which snaps it back to white.
                girl.Color = new Color(girl.Color.R - 1, girl.Color.G - 1, girl.Color.B - 1);
                if (girl.Color == new Color(253, 0, 0)) {
                    girl.Color = Color.White;
                }
            }
            girl_arm.Color = girl.Color;

            int index;
            // Maps Rotation to an aim frame: doubling it and dividing by pi/2 makes -pi/4 give 0
            // and +pi/4 give 30, clamped to 0-29. For example, Rotation 0 gives 15, which becomes
            // frame 14 after the flip below.
            index = (int)(((this.Rotation * 2) / (Math.PI / 2.0) + 1.0) * 15);
            if (index < 0)
                index = 0;
            else if (index > 29)
                index = 29;

            // convert index to girl_arm coordinates
            index = 29 - index;
            girl_arm.FrameIndex = index;

            if (this.GirlIndex == 2)
                index += 145;

            // MinFrameIndex 0 means alive, so the body follows the aim pose.
            if (girl.MinFrameIndex == 0) {
                girl.FrameIndex = index;
                if (this.GirlIndex == 1) {
                    // For the first girl, poses 10-20 are replaced by their idle loop. For
                    // example, pose 12 at tickCounter 7 gives 90 + 10 + 3 = frame 103.
                    if (girl.FrameIndex >= 10 && girl.FrameIndex <= 20) {
                        girl.FrameIndex = 90 + (girl.FrameIndex - 10) * 5 + (tickCounter / 2) % 5;
                    }
                }
                else {
                    girl_arm.FrameIndex += 30;
                }
            }
            else {
                // dying animation
                if (GirlIndex == 1) {
                    // The death animation holds on its last frame, 89 or 234.
                    if (this.girl.FrameIndex >= 89)
                        girl.FrameIndexVelocity = 0;
                }
                else if (GirlIndex == 2) {
                    if (this.girl.FrameIndex >= 234)
                        girl.FrameIndexVelocity = 0;
                }
            }

            girl.Position = Position;
            girl_arm.Position = girl.Position;
            if(!IsDead) {
                guitar.Position = Position + new Vector2(-25, 0);
                // The guitar turns at twice the sprite's rotation, the same doubling used for the
                // aim index. For positive rotation, it also shifts by 20 and -30 times the sine of
                // that angle.
                guitar.Rotation = Rotation * 2;
                if (this.Rotation > 0) {
                    guitar.Position += new Vector2((float)-Math.Sin(-guitar.Rotation) * 20, (float)Math.Sin(-guitar.Rotation) * 30);
                }
            }
            // Once dead, the board is no longer pinned under the girl and moves on its own
            // acceleration from Kill.
            if (!IsDead)
                board.Position = girl.Position + new Vector2(-15, 140);
            // Tilts the board by asin(Velocity.Y / 2000). This is defined only while the vertical
            // speed stays within ±2000.
            board.Rotation = (float)-Math.Asin(this.Velocity.Y / 200 / 10);
            // After Hit, the board steps down from white by 1 per channel each update until it
            // reaches (250,250,250), then snaps to board_color.
            if (board.Color != board_color) {
                board.Color = new Color(board.Color.R - 1, board.Color.G - 1, board.Color.B - 1);
                if (board.Color == new Color(250, 250, 250)) {
                    board.Color = board_color;
                }
            }
            base.Update(gameTime);
        }
    }
}
