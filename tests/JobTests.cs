/*
 * Runs each job as an xUnit fact. Every test builds a Session named after a Scenarios method, and
 * two of them also assert on its Output. Where the second argument is "fresh", which Driver.Main
 * treats as leave to delete the stored high scores first, an earlier run's best score cannot hide
 * the one the job checks.
 */
using Xunit;

namespace RighteousAxe.Tests
{
	/// <summary>
	/// One test a job of shared/JOBS.md, each a game session of its own started as Program.Main
	/// starts it and played with the stand-in pad.
	/// </summary>
	public class JobTests
	{
		[Fact]
		public void StartPlaysTheIntroThenOpensTheTitle() { new Session("Start"); }

		[Fact]
		public void StartOnAnyPadBeginsAOnePlayerGame() { new Session("TitleScreen"); }

		[Fact]
		public void ExitDialogAsksAndEndsTheProgramOnYes() { new Session("ExitDialog"); }

		[Fact]
		public void BuyAsksForSignInAndTheTitleComesBack()
		{
			// The line Guide.ShowSignIn writes for a one-pane, online-only request must appear in
			// the session's output.
			Assert.Contains("Guide.ShowSignIn(1, True)", new Session("Buy").Output);
		}

		[Fact]
		public void PlayALevel() { new Session("PlayLevel"); }

		[Fact]
		public void LivesRunOutIntoGameOver() { new Session("LivesAndGameOver", "fresh"); }

		[Fact]
		public void LevelEndsWithAGestureAndTheNextLevel() { new Session("LevelProgression"); }

		[Fact]
		public void PowerUpsAndExtraLife() { new Session("PowerUpsAndExtraLife"); }

		[Fact]
		public void ShootersFireAndDropTheirGuitar() { new Session("ShootersOnBoards"); }

		[Fact]
		public void TunnelWalls() { new Session("Tunnel"); }

		[Fact]
		public void BossFightEndsTheGame() { new Session("Boss"); }

		[Fact]
		public void EndingRollsTheCredits() { new Session("Ending"); }

		[Fact]
		public void PauseDialog() { new Session("Pause", "fresh"); }

		[Fact]
		public void SecondPlayerJoinsOnlyInTheFullVersion()
		{
			// Here the same sign-in line must show up on the trial's upgrade path.
			Assert.Contains("Guide.ShowSignIn(1, True)", new Session("SecondPlayer").Output);
		}

		[Fact]
		public void BestScoreIsStoredOnlyWhenBeaten() { new Session("BestScore", "fresh"); }
	}
}
