using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using static RighteousAxe.Tests.Driver;

namespace RighteousAxe.Tests
{
	/// <summary>
	/// What a player does for each job, played through the stand-in pad; each yields the game
	/// seconds to wait before it goes on.
	/// </summary>
	public static class Scenarios
	{
		static MyGame Game1 { get { return Driver.Game1; } }
		static StartScreen Title { get { return Get<StartScreen>(Game1, "startScreen"); } }
		static GameLevelScreen Level { get { return Get<GameLevelScreen>(Game1, "gameLevelScreen"); } }
		static Pad[] pads;

		/// <summary>
		/// Attaches the stand-in pads and waits through the intro until the title screen opens.
		/// </summary>
		static IEnumerable<float> ToTitle(int numPads = 1)
		{
			pads = new Pad[numPads];
			for (int i = 0; i < numPads; i++)
				pads[i] = new Pad();
			foreach (var w in Until(() => Title.Enabled, 90, "the title screen")) yield return w;
			yield return 0.5f;
		}

		// =========================  job 1  ===========================//

		public static IEnumerable<float> Start()
		{
			IntroScreen intro = Get<IntroScreen>(Game1, "introScreen");
			yield return 0;
			TextHelper copyright = Get<TextHelper>(intro, "centerLabel");
			Check(copyright.Visible && copyright.FontText.StartsWith("Copyright"), "the intro opens on the copyright line");
			foreach (var w in Until(() => Get<int>(intro, "sceneIndex") == 5, 20, "the instructions scene")) yield return w;
			Check(Get<TextHelper>(intro, "loadingLabel").Visible, "the loading label shows");
			Check(Get<TextHelper>(intro, "titleLabel").FontText.StartsWith("RIGHTEOUS CONTROLS"), "the first instructions caption");
			foreach (var w in Until(() => Get<int>(intro, "sceneIndex") == 11, 40, "the multiplayer scene")) yield return w;
			Check(Get<TextHelper>(intro, "titleLabel").FontText == "RIGHTEOUS MULTIPLAYER", "the multiplayer caption");
			foreach (var w in Until(() => !intro.Enabled, 40, "the end of the intro")) yield return w;
			Check(Now >= 60, "the intro lasted 60 s");
			Check(Level != null && Get<EndingScreen>(Game1, "endingScreen") != null, "DelayLoad built the level and ending screens");
			yield return 0;
			Check(Title.Enabled && Title.Visible, "the title screen opened");
		}
	}
}
