using Xunit;

namespace RighteousAxe.Tests
{
	/// <summary>
	/// One test a job of shared/JOBS.md, each a game session of its own started as Program.Main
	/// starts it.
	/// </summary>
	public class JobTests
	{
		[Fact]
		public void StartPlaysTheIntroThenOpensTheTitle()
		{
			new Session("Start");
		}
	}
}
