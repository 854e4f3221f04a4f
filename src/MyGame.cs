/*
 * Sets up input, audio volume and the screen components, then runs a small state machine in Update
 * that passes control between the intro, start, level and ending screens. Each screen signals that
 * it is done by turning off its own Enabled flag. Update polls that flag, hands over data such as
 * scores or the upgrade request, and calls Activate on the next screen. All screens are registered
 * in Components, so base.Update and base.Draw run whichever ones are enabled and visible, and
 * every draw goes into the one SpriteBatch opened in Draw. The level and ending screens exist only
 * after DelayLoad, which has to have run before the start screen leads into a level.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace RighteousAxe
{
    public class MyGame : Microsoft.Xna.Framework.Game
    {
        enum GameModeType { GameModeStartup, GameModeStartScreen, GameModePlayerSelect, GameModeGuitarScreen, GameModeIntro, GameModeTitle, GameModeWorldSelect, GameModeLevelSelect, GameModePlaying, GameModeWorldComplete, GameModeEnding };

	    private InputManager inputManager;

	    IntroScreen introScreen;
	    EndingScreen endingScreen;
        GameLevelScreen gameLevelScreen;
        StartScreen startScreen;
        GameModeType gameMode;
	    GraphicsDeviceManager graphics;

        public bool IsPaused;

	    public SpriteBatch spriteBatch;
        public InputManager InputManager { get { return inputManager; } }

	    public MyGame()
	    {
		    graphics = new GraphicsDeviceManager(this);
		    Content.RootDirectory = "Content";

		    graphics.PreferredBackBufferWidth = (int)ScreenDimensions.Width;
		    graphics.PreferredBackBufferHeight = (int)ScreenDimensions.Height;
		    // The Guide calls made by the start screen (trial check, marketplace, sign-in) depend
		    // on this gamer services component being registered.
		    Components.Add(new GamerServicesComponent(this));   

		    inputManager = new InputManager(this);
		    Components.Add(this.inputManager);

            MediaPlayer.Volume = 0.80f;  // 80% volume of music
            SoundEffect.MasterVolume = 0.50f; // 50% volume of sound effects

            introScreen = new IntroScreen(this);
		    Components.Add(introScreen);

            // Created disabled and hidden so it neither updates nor draws until the intro has
            // finished and Update calls Activate.
            startScreen = new StartScreen(this);
            startScreen.Enabled = false;
            startScreen.Visible = false;
		    Components.Add(startScreen);

            HighScoreData.Initialize();

            gameMode = GameModeType.GameModeStartup;	
	    }
        /// <summary>
        /// Creates the level and ending screens switched off, registers them, and initializes them
        /// at once. The ending screen also gets its background initialization started.
        /// </summary>
        public void DelayLoad()
        {
            gameLevelScreen = new GameLevelScreen(this);
            gameLevelScreen.Enabled = false;
            gameLevelScreen.Visible = false;
            Components.Add(gameLevelScreen);
            gameLevelScreen.Initialize();

            endingScreen = new EndingScreen(this);
            endingScreen.Enabled = false;
            endingScreen.Visible = false;
            Components.Add(endingScreen);
            endingScreen.Initialize();
            endingScreen.InitializeInBackground();
        }
	    protected override void Initialize()
	    {
		    base.Initialize();
	    }
	    protected override void LoadContent()
	    {
		    spriteBatch = new SpriteBatch(GraphicsDevice);
	    }
	    protected override void UnloadContent()
	    {
	    }
	    protected override void Update(GameTime gameTime)
	    {


		    // Polls the active screen each frame. A screen that has set Enabled to false is
		    // finished, and the matching case activates its successor.
		    switch(gameMode) {
			    case GameModeType.GameModeStartup:

				    if(introScreen.Enabled == false) {
					    gameMode = GameModeType.GameModeStartScreen;
					    introScreen.Visible = false;
                        introScreen.UnLoad();
                        startScreen.Activate();                                             
				    }
				    break;

            case GameModeType.GameModeStartScreen:

                if (startScreen.Enabled == false) {
                    switch (startScreen.NextGameScreen) {
                        case StartScreen.GameScreenType.GameLevel:
                            // The start screen has already bound the controller that pressed Start
                            // to logical player one, so a level always runs with a single player.
                            LogicalGamer.NumPlayers = 1;
                            gameMode = GameModeType.GameModePlaying;
                            gameLevelScreen.Activate();
                            break;
                        case StartScreen.GameScreenType.Exit:
                            Exit();
                            break;
                    }
                }

                break;

            case GameModeType.GameModePlaying:
                if (gameLevelScreen.Enabled == false) {
                    // A finished level either goes to the ending screen, carrying its score and
                    // high score, or returns to the start screen, carrying ShouldUpgrade so the
                    // start screen can open the marketplace.
                    if (gameLevelScreen.DidReachEnding) {
                        gameMode = GameModeType.GameModeEnding;
                        endingScreen.HighScore = gameLevelScreen.HighScore;
                        endingScreen.Score = gameLevelScreen.Score;
                        endingScreen.Activate();
                    }
                    else {
                        gameMode = GameModeType.GameModeStartScreen;
                        startScreen.ShouldUpgrade = gameLevelScreen.ShouldUpgrade;
                        startScreen.Activate();
                    }
                }
                break;

            case GameModeType.GameModeEnding:
                if (endingScreen.Enabled == false) {
                    gameMode = GameModeType.GameModeStartScreen;
                    startScreen.Activate();
                }
                break;

            case GameModeType.GameModeWorldComplete:
                break;
		    }
		    // Runs after the switch, so a screen activated above gets its first Update in this
		    // same frame.
		    base.Update(gameTime);
	    }
	    protected override void Draw(GameTime gameTime)
	    {
		    GraphicsDevice.Clear(Color.Black);
            // BackToFront sorting makes each sprite's Depth decide the layering: larger depths
            // such as backgrounds are drawn behind smaller ones such as dialogs.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
		    // Every component draws between Begin and End, into the shared spriteBatch.
		    base.Draw(gameTime);
            spriteBatch.End();
	    }
    }
}
