/*
 * A yes/no quit box: a black 800×450 panel at 0.9 alpha with an icon, a title and two choices,
 * index 0 "Yes" and index 1 "No". Show enables it. Update reads only the controller bound to
 * logical player one, moves the selection with wrap-around, pulses the selected label, and closes
 * on A (confirm) or B (cancel). After Enabled turns false, the owner reads DidCancel and
 * SelectedIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RighteousAxe
{
    class StartScreenExitDialog : Sprite
    {
        // =========================  member fields  ===========================//

	    // sprites
        Sprite icon;
        bool didCancel;
        InputManager inputManager;
        TextHelper titleLabel;
        List<TextHelper> choiceLabels = new List<TextHelper>();
        int selectedIndex;

        // =========================  public properties  ===========================//
        
        public bool DidCancel { 
            get { return didCancel; }
        }
        public int SelectedIndex {
            get { return selectedIndex; }
        }

	    // =========================  public methods  ===========================//

        public StartScreenExitDialog(MyGame game) : base(game, "pixel_white") 
        {
            inputManager = game.InputManager;
            Alpha = 0.9f;
            Color = Color.Black;
            Position = new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY);
            // The white pixel is stretched to 800×450 and tinted black to form the panel.
            ScaleX = 800;
            ScaleY = 450;

            icon = new Sprite(base.Game, "alt_girl_died_0045");
            icon.Position = new Vector2(
                ScreenDimensions.MidX - 125,
                ScreenDimensions.MidY - 25);
            components.Add(icon);
        }
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ((MyGame)Game).spriteBatch;
            titleLabel.Draw(spriteBatch);
            foreach (TextHelper t in choiceLabels)
                t.Draw(spriteBatch);
            base.Draw(gameTime);
        }
        /// <summary>
        /// base.Initialize comes first because it triggers LoadContent, which fills choiceLabels.
        /// SelectItem(1) indexes into that list, making "No" the default choice.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            SelectItem(1);
        }

        protected override void LoadContent()
        {
            SpriteFont mediumFont = base.Game.Content.Load<SpriteFont>("MediumFont");
            SpriteFont scoreFont = base.Game.Content.Load<SpriteFont>("ScoreFont");

            titleLabel = new TextHelper(
                mediumFont,
                "EXIT THE GAME?",
                new Vector2(ScreenDimensions.MidX-20, ScreenDimensions.MidY-120),  
                1,
                Color.White);	    
            choiceLabels.Add(new TextHelper(
                scoreFont,
                "Yes",
                new Vector2(ScreenDimensions.MidX + 20, ScreenDimensions.MidY - 20),
                1,
                Color.White));	    
            choiceLabels.Add(new TextHelper(
                scoreFont,
                "No",
                new Vector2(ScreenDimensions.MidX + 20, ScreenDimensions.MidY + 30),
                1,
                Color.White));	    
            base.LoadContent();
        }
        /// <summary>
        /// Greys every label and whites the chosen one. The index must be 0 or 1, or the list
        /// access throws.
        /// </summary>
        public void SelectItem(int index)
        {
            selectedIndex = index;
            foreach (TextHelper t in choiceLabels) {
                t.fontColor = Color.Gray;
            }
            choiceLabels[index].fontColor = Color.White;
        }
        public void Show()
        {
            this.Enabled = true;
            this.Visible = true;
            inputManager.Reset();
        }
        public override void Update(GameTime gameTime)
        {
            // Keeps the icon and labels just in front of the panel at whatever depth the owner
            // gives it.
            icon.Depth = Depth - 0.001f;
            titleLabel.Depth = Depth - 0.001f;
            foreach (TextHelper t in choiceLabels) {
                t.Depth = Depth - 0.001f;
            }
            
            if (this.inputManager.DidMoveUp(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One))) {
                // Moving up from 0 wraps to the last item, and moving down from the last item
                // wraps to 0.
                int newItem = selectedIndex - 1;
                if (newItem < 0)
                    newItem = choiceLabels.Count - 1;
                SelectItem(newItem);
            }
            if (this.inputManager.DidMoveDown(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One))) {
                int newItem = selectedIndex + 1;
                if (newItem >= choiceLabels.Count)
                    newItem = 0;
                SelectItem(newItem);
            }
            // Gives a brightness between 128 and 255 that rises and falls over each 256 ms. For
            // example, 200 ms gives 72 + 128 = 200, and 0 gives 256, which the Color constructor
            // clamps to 255.
            int colorWave = gameTime.TotalGameTime.Milliseconds % 256;
            colorWave = Math.Abs(colorWave - 128) + 128;
            choiceLabels[selectedIndex].fontColor = new Color(colorWave, colorWave, colorWave);

            // Show does not reset the selection, so it carries over from the last time the dialog
            // was used.
            if (this.inputManager.DidPressButton(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), Buttons.A)) {
                this.didCancel = false;
                this.Enabled = false;
                this.Visible = false;
            }
            if (this.inputManager.DidPressButton(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), Buttons.B)) {
                this.didCancel = true;
                this.Enabled = false;
                this.Visible = false;
            }
            base.Update(gameTime);
        }
    }
}
