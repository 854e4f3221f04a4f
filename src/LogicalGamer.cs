/*
 * Maps logical gamer slots to physical gamepad indices, starting with slot n on pad n, and holds
 * the shared player count that the screens read and set.
 */
using Microsoft.Xna.Framework;

namespace RighteousAxe
{
	public static class LogicalGamer
	{
		private static readonly PlayerIndex[] playerIndices =
			new PlayerIndex[] { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four };

		public static int NumPlayers;

		public static PlayerIndex GetPlayerIndex(LogicalGamerIndex index)
		{
			return playerIndices[(int)index];
		}

		public static void SetPlayerIndex(LogicalGamerIndex gamerIndex, PlayerIndex playerIndex)
		{
			playerIndices[(int)gamerIndex] = playerIndex;
		}
	}
}
