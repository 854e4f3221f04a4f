/*
 * Shows a two-choice upgrade prompt as a translucent black panel with an icon, a title, and a yes
 * and a no label. Show selects the first choice and makes the dialog active. Each Update moves the
 * selection with wrap-around, flashes the selected label, and hides the dialog when A or B is
 * pressed. DidCancel and SelectedIndex hold the outcome. Player two's input is also accepted, but
 * only while Guide.IsTrialMode is true.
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
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input.Touch;

namespace RighteousAxe
{
    class UpgradeDialog : Sprite
    {
        /// <summary>
        /// Set to false by A and true by B, and keeps its last value until the next such press.
        /// </summary>
        private bool didCancel;
        public bool DidCancel
        {
            get
            {
                return didCancel;
            } 
        }

        private List<TextHelper> choiceLabels = new List<TextHelper>();
        private Sprite icon;
        private InputManager inputManager;
        private int selectedIndex;
        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
        }
        private TextHelper titleLabel;

        /// <summary>
        /// Takes MyGame rather than Game to reach its InputManager. The panel is pixel_white scaled
        /// 800 by 400, with the icon child placed left of centre.
        /// </summary>
        public UpgradeDialog(MyGame game)
            : base(game, "pixel_white")
        {
            Alpha = 0.75f;
            Color = Color.Black;
            Enabled = false;
            ScaleX = 800.0f;
            ScaleY = 400.0f;
            Position = new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY);
            Visible = false;

            icon = new Sprite(Game, "upgrade");
            icon.Position = new Vector2(ScreenDimensions.MidX - 225.0f, ScreenDimensions.MidY - 25.0f);
            components.Add(icon);

            inputManager = game.InputManager;
        }

        /// <summary>
        /// Needs LoadContent to have created the labels. They are drawn before the panel and icon.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (Visible == false) return;

            SpriteBatch batch = ((MyGame)Game).spriteBatch;
            titleLabel.Draw(batch);
            foreach (TextHelper h in choiceLabels)
                h.Draw(batch);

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
            titleLabel = new TextHelper(mediumFont, "JOIN IN THE ACTION?", new Vector2(ScreenDimensions.MidX - 50.0f, ScreenDimensions.MidY - 120.0f), 1.0f, Color.White);
            choiceLabels.Add(new TextHelper(scoreFont, "Yes. Upgrade to full version", new Vector2(ScreenDimensions.MidX + 20.0f, ScreenDimensions.MidY - 20.0f), 1.0f, Color.White));
            choiceLabels.Add(new TextHelper(scoreFont, "No", new Vector2(ScreenDimensions.MidX + 20.0f, ScreenDimensions.MidY + 30.0f), 1.0f, Color.White));

            base.LoadContent();
        }

        /// <summary>
        /// Sprite.Reset clears motion and fading first. The panel's colour, size and position are
        /// then set again, and it is left hidden and disabled.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            Alpha = 0.9f;
            Color = Color.Black;
            Enabled = false;
            ScaleX = 800.0f;
            ScaleY = 450.0f;
            Position = new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY);
            Visible = false;
        }

        /// <summary>
        /// Grays every choice and makes the chosen one white. An index outside the list makes the
        /// List indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public void SelectItem(int index)
        {
            selectedIndex = index;
            foreach(TextHelper h in choiceLabels)
                h.fontColor = Color.Gray;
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
            // Labels are kept 0.001 below the panel's depth on every frame, so they follow any
            // change to Depth.
            titleLabel.Depth = Depth - 0.001f;
            foreach (TextHelper h in choiceLabels)
                h.Depth = Depth - 0.001f;

            // move selection
            int newIndex;
            if (inputManager.DidMoveUp(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)))
            {
                // Moving up from index 0 wraps to the last choice, and moving down from the last
                // wraps to 0. With two choices, both directions toggle.
                newIndex = selectedIndex - 1;
                if (newIndex < 0)
                    newIndex = choiceLabels.Count - 1;
                SelectItem(newIndex);
            }
            if (inputManager.DidMoveDown(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)))
            {
                newIndex = selectedIndex + 1;
                if (newIndex >= choiceLabels.Count)
                    newIndex = 0;
                SelectItem(newIndex);
            }
            // In trial mode player two can also move the selection, with the same wrap-around
            // rules.
            if(Guide.IsTrialMode)
            {
                if (inputManager.DidMoveUp(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two)))
                {
                    newIndex = selectedIndex - 1;
                    if (newIndex < 0)
                        newIndex = choiceLabels.Count - 1;
                    SelectItem(newIndex);
                }
                if (inputManager.DidMoveDown(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two)))
                {
                    newIndex = selectedIndex + 1;
                    if (newIndex >= choiceLabels.Count)
                        newIndex = 0;
                    SelectItem(newIndex);
                }
            }

            // flash the currently selected menu item
            int n = Math.Abs(gameTime.TotalGameTime.Milliseconds % 256 - 128) + 128;
            // n follows a triangle wave over ms % 256: 256 at 0 ms, |64 − 128| + 128 = 192 at 64
            // ms, and 128 at 128 ms. Milliseconds restarts each second. This overwrites
            // SelectItem's plain white on every frame.
            choiceLabels[selectedIndex].fontColor = new Color(n, n, n);

            // check for selection
            if (inputManager.DidPressButton(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), Buttons.A))
            {
                // Confirming with A leaves SelectedIndex on the chosen item and hides the dialog.
                didCancel = false;
                Enabled = false;
                Visible = false;
            }
            // B is checked after A, so if both are pressed in one frame DidCancel ends true. In
            // trial mode, player two's presses are checked last and can override player one's.
            if (inputManager.DidPressButton(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), Buttons.B))
            {
                didCancel = true;
                Enabled = false;
                Visible = false;
            }
            if (Guide.IsTrialMode)
            {
                if (inputManager.DidPressButton(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two), Buttons.A))
                {
                    didCancel = false;
                    Enabled = false;
                    Visible = false;
                }
                if (inputManager.DidPressButton(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.Two), Buttons.B))
                {
                    didCancel = true;
                    Enabled = false;
                    Visible = false;
                }
            }

            // Sprite.Update then updates the icon and applies any motion or fading. It does
            // nothing once the dialog has hidden itself above.
            base.Update(gameTime);
        }
    }
}
