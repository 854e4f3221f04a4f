/*
 * Holds every rule check in one Rules game session, which an xUnit class fixture builds once and
 * shares with each test. Each test then asserts only that its named checks printed their "ok: "
 * lines. Check throws on the first failure, so a failing rule leaves its own line and every later
 * one out of the output.
 */
using Xunit;

namespace RighteousAxe.Tests
{
	/// <summary>
	/// The rules the jobs rest on, checked in one game session (the Rules scenario); each test
	/// looks for its own checks there.
	/// </summary>
	public class RuleTests : IClassFixture<RuleTests.RulesSession>
	{
		/// <summary>
		/// xUnit creates this once for the class and passes the same instance to each test's
		/// constructor, so the game runs a single time.
		/// </summary>
		public class RulesSession
		{
			/// <summary>
			/// With an empty second argument the stored high scores stay in place, because
			/// Driver.Main deletes them only on "fresh".
			/// </summary>
			public readonly Session Session = new Session("Rules", "", false);
		}

		readonly Session session;

		public RuleTests(RulesSession rules)
		{
			session = rules.Session;
		}

		/// <summary>
		/// Looks for each message exactly as Check prints it on success; when one is missing, the
		/// whole output goes into the failure text.
		/// </summary>
		void Passed(params string[] checks)
		{
			foreach (string check in checks)
				Assert.True(session.Output.Contains("ok: " + check), "missing 'ok: " + check + "' in:\n" + session.Output);
		}

		[Fact]
		public void TextSitsByItsAlignment()
		{
			Passed("text placement TopLeft", "text placement MiddleCenter", "text placement BottomRight", "text placement TopCenter", "text placement MiddleRight", "text placement BottomLeft");
		}

		[Fact]
		public void InputManagerSeesEdgesOnly()
		{
			Passed("input: a press counts on the frame it goes down", "input: a press counts after the first update", "input: a held button is no new press", "input: a release counts on the frame it goes up",
				"input: the stick crossing half way moves up", "input: the stick crossing half way moves down", "input: a held stick does not repeat");
		}

		[Fact]
		public void GuitarFrameFollowsThePowerUpCounters()
		{
			// One check for each guitar frame from 0 to 7, named as the Rules scenario builds it.
			for (int frame = 0; frame < 8; frame++)
				Passed("power-ups: guitar frame " + frame + " and its icons");
		}

		[Fact]
		public void EachShotSpendsItsFramesCounters()
		{
			for (int frame = 0; frame < 8; frame++)
				Passed("power-ups: a shot on frame " + frame + " spends powerupShotsRemainingWide", "power-ups: a shot on frame " + frame + " spends powerupShotsRemainingThru",
					"power-ups: a shot on frame " + frame + " spends powerupShotsRemainingRainbow", "power-ups: notes fired on frame " + frame);
		}

		[Fact]
		public void MatchingNotesSplitOrDestroyByScale()
		{
			Passed("a matching note splits a large enemy and scores by its scale", "a matching note is spent", "a matching note destroys a small enemy for 5000",
				"a thru note passes through and hits each piece once");
		}

		[Fact]
		public void WrongColoursBounceAndWallsSwallow()
		{
			Passed("a wrong-coloured note bounces off", "a wall swallows a wrong-coloured note");
		}

		[Fact]
		public void ShootersFireOneNoteOrAFanOfFive()
		{
			Passed("shooter 1 fires 1 notes at once", "shooter 2 fires 5 notes at once");
		}

		[Fact]
		public void EachLevelAppliesItsSettings()
		{
			// Four checks for each of levels 1 to 11, each one a setting that startLevel applies.
			for (int level = 1; level <= 11; level++)
				Passed("level " + level + ": shooters", "level " + level + ": tunnel walls", "level " + level + ": extra lives", "level " + level + ": the boss");
		}
	}
}
