/*
 * The title screen: a layered backdrop with a fader, an exit dialog and a buy button that appears
 * only in trial mode. Activate has to be called each time MyGame shows the screen. Update works
 * only while the screen is in Normal mode and its Alpha is 1, and it checks all four controllers.
 * Start binds that controller to logical player one, sets NextGameScreen to GameLevel and disables
 * the screen so MyGame moves on. B opens the exit dialog, and X or a pending ShouldUpgrade opens
 * the marketplace. In ExitDialog mode it waits for the dialog to close, then either returns to
 * Normal or exits the game.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RighteousAxe
{
    class StartScreen : Sprite
    {
        public enum GameScreenType { GameLevel, Guitar, Exit };
        enum StartScreenModeType { Normal, ExitDialog };

        /// <summary>
        /// With back-to-front sorting, 0.900 is the rearmost layer and 0.100 (the dialog) is in
        /// front of everything.
        /// </summary>
        const float DEPTH_TITLE_BACKGROUND = 0.900f;
        const float DEPTH_TITLE_FLOOR = 0.800f;
        const float DEPTH_TITLE_GIRL = 0.700f;
        const float DEPTH_TITLE_TEXT = 0.400f; 
        const float DEPTH_TITLE_DIALOG = 0.100f; 

        StartScreenModeType mode;

        // layers
        Sprite background;
        Sprite buyButton;
        /// <summary>
        /// The rotating background copies are kept in this list so Update can cycle their scale and
        /// alpha.
        /// </summary>
        List<Sprite> backgrounds = new List<Sprite>();
        Sprite floor;
        Sprite girl;
        InputManager inputManager;
        Sprite pressStart;
        ScreenFader screenFader;
        StartScreenExitDialog startScreenExitDialog;
        Sprite text;
        TextHelper creditLabel;
        
        // =========================  constants  ===========================//
        
        Vector2 GIRL_POSITION = new Vector2(900, 400);

        // =========================  public fields  ===========================//

        public GameScreenType NextGameScreen;
        public bool ShouldUpgrade = false;
        
        // =========================  public methods  ===========================//

        public StartScreen(MyGame game)
            :base(game, null)
        {
            this.inputManager = game.InputManager;
            this.position = new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY);
            background = new Sprite(base.Game, "title_background");
            background.Position = new Vector2(ScreenDimensions.MidX, ScreenDimensions.MidY);
            background.Depth = DEPTH_TITLE_BACKGROUND;
            components.Add(background);
            // The four copies start at rotations pi, 5pi/4, 3pi/2 and 7pi/4 and scales 2.0, 2.125,
            // 2.25 and 2.375. Because i / 4 is integer division and is 0 here, all four grow at
            // 0.700.
            for (int i = 0; i < 4; i++) {
                Sprite s = new Sprite(base.Game, "title_background");
                s.Depth = DEPTH_TITLE_BACKGROUND - 0.010f;
                s.Position = new Vector2(400, ScreenDimensions.MidY);
                s.Rotation = MathHelper.Pi + MathHelper.Pi * i / 4;
                s.RotationVelocity = 0.010f;
                s.Scale = 2.0f + 0.5f * i / 4;
                s.ScaleVelocity = 0.700f + 0.5f * (i / 4);
                backgrounds.Add(s);
                components.Add(s);
            }

            floor = new Sprite(base.Game, "title_floor");
            floor.Depth = DEPTH_TITLE_FLOOR;
            floor.Position = new Vector2(971, 691);
            components.Add(floor);

            girl = new Sprite(base.Game, "alt_title_girl");
            girl.Depth = DEPTH_TITLE_GIRL;
            girl.Position = GIRL_POSITION + new Vector2(2, 5);
            components.Add(girl);

            text = new Sprite(base.Game, "title_text");
            text.Depth = DEPTH_TITLE_TEXT;
            text.Position = new Vector2(441, 294);
            text.Rotation = -0.07f;
            components.Add(text);

            pressStart = new Sprite(base.Game, "title_pressstart");
            pressStart.Depth = DEPTH_TITLE_TEXT;
            pressStart.Position = new Vector2(1084, 332);
            pressStart.Rotation = -0.12f;
            components.Add(pressStart);

            screenFader = new ScreenFader(base.Game);
            // Placed just behind the text layer, so it sits over the background, floor and girl
            // but under the title text.
            screenFader.Depth = DEPTH_TITLE_TEXT + 0.001f;
            components.Add(screenFader);

            startScreenExitDialog = new StartScreenExitDialog(game);
            startScreenExitDialog.Depth = DEPTH_TITLE_DIALOG;
            startScreenExitDialog.Enabled = false;
            startScreenExitDialog.Visible = false;
            components.Add(startScreenExitDialog);

            // Whether this is visible is decided every frame in Update from Guide.IsTrialMode.
            this.buyButton = new Sprite(base.Game, "buy_button_xbox");
            this.buyButton.Position = new Vector2(
                ScreenDimensions.MidX - 200,
                ScreenDimensions.MaxY - 100);
            components.Add(this.buyButton);
        }
        /// <summary>
        /// Puts the screen back in Normal mode and resets this sprite and the shared input manager.
        /// It also hides any open exit dialog and starts a half-second FadeOut on the fader.
        /// </summary>
        public void Activate()
        {
            this.Enabled = true;
            this.mode = StartScreenModeType.Normal;
            this.Visible = true;
            Reset();
            this.inputManager.Reset();
            this.startScreenExitDialog.Enabled = false;
            this.startScreenExitDialog.Visible = false;
            if (Guide.IsTrialMode) { // trial mode
                this.buyButton.Visible = true;
            }
            else {
                this.buyButton.Visible = false;
            }
            this.screenFader.FadeOut(0.5f);
        }
        protected override void LoadContent()
        {
            SpriteFont smallFont = base.Game.Content.Load<SpriteFont>("CreditsFont");

            creditLabel = new TextHelper(
                smallFont,
                "copyright (c) 2011 Example Games LLC\n" +
                "background images: NASA/courtesy of nasaimages.org",
                new Vector2(ScreenDimensions.MaxX, ScreenDimensions.MidY),
                TextAlignment.BottomLeft,
                1f,
                Color.LightGray);	    
            creditLabel.Depth = DEPTH_TITLE_TEXT;
            // Replaces the constructor's position with a point 10% of the screen in from the left
            // edge and 10% up from the bottom.
            creditLabel.fontPosition = new Vector2(
                ScreenDimensions.MinX + ScreenDimensions.Width * 0.1f,
                ScreenDimensions.MaxY - ScreenDimensions.Height * 0.1f);
            creditLabel.Visible = false;

            base.LoadContent();
        }
        /// <summary>
        /// Opens the marketplace for player one's controller. If that throws
        /// GamerPrivilegeException, it shows a one-pane, online-only sign-in instead. Either way
        /// the screen is then reactivated.
        /// </summary>
        void Buy()
        {
            try {
                Guide.ShowMarketplace(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
            }
            catch (GamerPrivilegeException) {
                Guide.ShowSignIn(1, true);
            }
            this.Activate();
        }
        /// <summary>
        /// Draws each visible child itself, then the credit label, then the base sprite.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ((MyGame)Game).spriteBatch;
            foreach (DrawableGameComponent d in components) {
                if (!d.Visible)
                    continue;
                else
                    d.Draw(gameTime);
            }
            this.creditLabel.Draw(spriteBatch);
            base.Draw(gameTime);
        }
        public override void Update(GameTime gameTime)
        {
            // Rechecked every frame, so the buy button disappears as soon as trial mode ends.
            if (Guide.IsTrialMode) { // trial mode
                this.buyButton.Visible = true;
            }
            else {
                this.buyButton.Visible = false;
            }
            switch (mode) {
                case StartScreenModeType.Normal:
                    if (this.Alpha == 1.0f) {
                        // All four controllers are scanned. If several press Start in the same
                        // frame, the last one in the loop ends up as logical player one.
                        for (PlayerIndex playerIndex = PlayerIndex.One; playerIndex <= PlayerIndex.Four; playerIndex++) {
                            if (this.inputManager.DidPressButton(playerIndex, Buttons.Start)) {
                                LogicalGamer.SetPlayerIndex(LogicalGamerIndex.One, playerIndex);
                                this.NextGameScreen = GameScreenType.GameLevel;
                                this.Enabled = false;
                                this.Visible = false;
                            }
                        }
                    }

                    if (this.Alpha == 1.0f) {
                        for (PlayerIndex playerIndex = PlayerIndex.One; playerIndex <= PlayerIndex.Four; playerIndex++) {
                            if (this.inputManager.DidPressButton(playerIndex, Buttons.B)) {
                                LogicalGamer.SetPlayerIndex(LogicalGamerIndex.One, playerIndex);
                                mode = StartScreenModeType.ExitDialog;
                                startScreenExitDialog.Show();
                            }
                        }
                    }

                    if (this.Alpha == 1.0f) {
                        for (PlayerIndex playerIndex = PlayerIndex.One; playerIndex <= PlayerIndex.Four; playerIndex++) {
                            if (this.inputManager.DidPressButton(playerIndex, Buttons.X)) {
                                LogicalGamer.SetPlayerIndex(LogicalGamerIndex.One, playerIndex);
                                Buy();
                            }
                        }
                    }
                    // Set by MyGame when a level ends with an upgrade request. It is cleared
                    // before Buy runs, so it fires only once.
                    if (this.ShouldUpgrade) {
                        this.ShouldUpgrade = false;
                        Buy();
                    }
                    break;
                case StartScreenModeType.ExitDialog:
                    // The dialog disables itself on A or B. Cancelling or choosing index 1 ("No")
                    // returns to Normal, and A on index 0 ("Yes") exits the game.
                    if (!startScreenExitDialog.Enabled) {
                        if (startScreenExitDialog.DidCancel || startScreenExitDialog.SelectedIndex == 1)
                            mode = StartScreenModeType.Normal;
                        else
                            Game.Exit();
                    }
                    break;
            }
            // Each copy grows until it reaches a scale of 2.5 and then restarts at 2.0. Alpha is
            // (0.25 - |scale - 2.25|) * 2, which is 0 at 2.0, 0.5 at 2.25 and 0 again at 2.5, so
            // the restart happens while the copy is invisible.
            foreach (Sprite s in backgrounds) {
                if (s.Scale >= 2.500f) {
                    s.Enabled = true;
                    s.Visible = true;
                    s.Scale = 2.000f;
                }
                s.Alpha = (float)((0.25 - Math.Abs(s.Scale - 2.25)) * 2);
            }

            base.Update(gameTime);
        }
    }
}
