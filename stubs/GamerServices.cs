// Stand-in for Microsoft.Xna.Framework.GamerServices (the Xbox LIVE sign-in, guide and marketplace
// service), which MonoGame does not have. Only the members the game calls.
// - Guide.ShowSignIn signs a local profile in on the asking pad (the first connected pad without a
//   profile). Its gamertag is the setting GROWINGPAINS_GAMERTAG (default: the OS user name); its
//   friends are the comma-separated gamertags in GROWINGPAINS_FRIENDS (default: none).
// - The marketplace answers unpaid: IsTrialMode is true and ShowMarketplace changes nothing. Only a
//   test's own call to SetFullGameForTest changes it, as only a test's call to SignOutForTest signs out.
// - The guide is never visible; message boxes are written to the console and complete at once.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public static class Guide
    {
        static bool trialmode = true;

        public static bool IsVisible { get { return false; } }

        public static bool IsTrialMode { get { return trialmode; } }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
            {
                if (GamePad.GetState(index).IsConnected && SignedInGamer.Find(index) == null)
                {
                    string gamertag = Environment.GetEnvironmentVariable("GROWINGPAINS_GAMERTAG");
                    if (string.IsNullOrEmpty(gamertag))
                        gamertag = Environment.UserName;
                    Gamer.signedin.Add(new SignedInGamer(gamertag, index));
                    return;
                }
            }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text);
            return new CompletedAsyncResult(state, callback);
        }

        /// <summary>
        /// For tests only: the purchase that the marketplace stand-in never makes.
        /// </summary>
        public static void SetFullGameForTest(bool full)
        {
            trialmode = !full;
        }

        /// <summary>
        /// For tests only: the profile on this pad signs out.
        /// </summary>
        public static void SignOutForTest(PlayerIndex index)
        {
            Gamer.signedin.Remove(SignedInGamer.Find(index));
        }
    }

    public abstract class Gamer
    {
        internal static readonly List<SignedInGamer> signedin = new List<SignedInGamer>();

        protected Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public string Gamertag { get; private set; }

        public static IEnumerable<SignedInGamer> SignedInGamers { get { return signedin.ToArray(); } }
    }

    public class SignedInGamer : Gamer
    {
        internal SignedInGamer(string gamertag, PlayerIndex index)
            : base(gamertag)
        {
            PlayerIndex = index;
            Privileges = new GamerPrivileges();
        }

        public PlayerIndex PlayerIndex { get; private set; }

        public bool IsSignedInToLive { get { return true; } }

        public GamerPrivileges Privileges { get; private set; }

        public FriendCollection GetFriends()
        {
            List<FriendGamer> friends = new List<FriendGamer>();
            string setting = Environment.GetEnvironmentVariable("GROWINGPAINS_FRIENDS") ?? "";
            foreach (string gamertag in setting.Split(','))
            {
                if (gamertag.Trim().Length > 0)
                    friends.Add(new FriendGamer(gamertag.Trim()));
            }
            return new FriendCollection(friends);
        }

        internal static SignedInGamer Find(PlayerIndex index)
        {
            return signedin.Find(g => g.PlayerIndex == index);
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return true; } }
    }

    public class FriendGamer : Gamer
    {
        internal FriendGamer(string gamertag)
            : base(gamertag)
        {
        }
    }

    public class FriendCollection : System.Collections.ObjectModel.ReadOnlyCollection<FriendGamer>
    {
        internal FriendCollection(IList<FriendGamer> list)
            : base(list)
        {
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
