// Stand-in for Xbox LIVE's Microsoft.Xna.Framework.GamerServices (sign-in and marketplace), which
// MonoGame does not have. Nobody is ever signed in, the marketplace opens nothing, and the game is
// never bought: IsTrialMode answers trial. Only a test's own call (SetPurchased) may say otherwise.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("TowerVersus.Tests")]

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        private static bool purchased;

        public static bool SimulateTrialMode { get; set; }

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode || !purchased; }
        }

        // No guide overlay is ever shown here.
        public static bool IsVisible
        {
            get { return false; }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        internal static void SetPurchased(bool value)
        {
            purchased = value;
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent
        {
            get { return false; }
        }
    }

    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }
    }

    public class SignedInGamer : Gamer
    {
        private readonly GamerPrivileges privileges = new GamerPrivileges();

        public GamerPrivileges Privileges
        {
            get { return privileges; }
        }
    }

    public class SignedInGamerCollection
    {
        // Nobody signs in: no player index has a gamer.
        public SignedInGamer this[PlayerIndex index]
        {
            get { return null; }
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
