// Stand-in for Microsoft.Xna.Framework.GamerServices (Xbox LIVE sign-in and marketplace), which
// MonoGame does not have. Nobody can sign in or buy here: every run is in trial, the marketplace
// refuses as it does for a player who cannot buy, and the sign-in guide only says it was asked for.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>
        /// True (not bought) in every run; only a test's own call sets the full version.
        /// </summary>
        public static bool IsTrialMode { get; internal set; } = true;

        public static void ShowMarketplace(PlayerIndex player)
        {
            throw new GamerPrivilegeException();
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Console.WriteLine("Guide.ShowSignIn(" + paneCount + ", " + onlineOnly + "): sign-in guide asked for; no profile is signed in");
        }
    }

    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException() : base("No signed-in profile has the privilege to use the marketplace.")
        {
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }
}
