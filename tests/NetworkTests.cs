/*
 * The fields capture the player, the signed-in gamers and GROWINGPAINS_GAMERTAG before the
 * constructor signs in "Me" and turns sharing on. Dispose clears the player so one Network.Update
 * leaves any session, then restores all three. Host creates the other copy's session under another
 * gamertag and signs "Me" back in. LookCounter zeros Network's private countdown. Share runs
 * Network.Update and the other session in turn until Network has joined, swapped entries and left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace GrowingPains.Tests
{
    /// <summary>
    /// The game's Network, updated here in the test process, shares level times with another copy that
    /// the test plays: a session made through the Net replacement, speaking Network's wire format.
    /// </summary>
    [Collection("Game")]
    public class NetworkTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so these hold the state from before
        /// "Me" is signed in.
        /// </summary>
        readonly PlayerIndex? player = Input.player;
        readonly List<SignedInGamer> signedin = new List<SignedInGamer>(Gamer.SignedInGamers);
        readonly string gamertag = Environment.GetEnvironmentVariable("GROWINGPAINS_GAMERTAG");

        public NetworkTests(GameFixture fixture)
        {
            SignIn("Me");
            Input.SetPlayer(PlayerIndex.One);
            GameProgress.share_high_scores = true;
            // Reset leaves only the times each test adds.
            LevelTimes.Reset();
        }

        public void Dispose()
        {
            // With no player Network leaves its session.
            Input.SetPlayer(null);
            Network.Update();
            Input.SetPlayer(player);
            Gamer.signedin.Clear();
            Gamer.signedin.AddRange(signedin);
            Environment.SetEnvironmentVariable("GROWINGPAINS_GAMERTAG", gamertag);
            LevelTimes.Reset();
        }

        static void SignIn(string gamertag)
        {
            // Signing out first makes ShowSignIn sign in again, and it then uses the gamertag just
            // set in the variable.
            Guide.SignOutForTest(PlayerIndex.One);
            Environment.SetEnvironmentVariable("GROWINGPAINS_GAMERTAG", gamertag);
            Guide.ShowSignIn(1, false);
        }

        /// <summary>
        /// The other copy's session, hosted by its own gamer.
        /// </summary>
        static NetworkSession Host(string gamertag)
        {
            SignIn(gamertag);
            // The session is created synchronously, as a player match with one local gamer and
            // room for two.
            NetworkSession session = NetworkSession.EndCreate(NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch, 1, 2, null, null));
            SignIn("Me");
            return session;
        }

        /// <summary>
        /// Network looks for sessions at its next update instead of some thousands of ticks on.
        /// </summary>
        static FieldInfo LookCounter()
        {
            FieldInfo lookcounter = typeof(Network).GetField("lookcounter", BindingFlags.NonPublic | BindingFlags.Static);
            // The FieldInfo is returned so a caller can watch the countdown start again after a
            // look.
            lookcounter.SetValue(null, 0);
            return lookcounter;
        }

        static void Add(PacketWriter writer, int level, Difficulty difficulty, string gamertag)
        {
            writer.Write((byte)level);
            writer.Write((byte)difficulty);
            // Every entry is given 70 seconds, so only the level, difficulty and gamertag vary
            // between tests.
            new LevelTimes.Entry(gamertag, TimeSpan.FromSeconds(70), null).Save(writer);
        }

        /// <summary>
        /// Plays the other copy: hosts a session, sends entries (ended by 255) once Network has joined,
        /// and returns the entries Network sends ("level difficulty gamertag") when Network has left.
        /// </summary>
        static List<string> Share(string gamertag, PacketWriter entries)
        {
            // The end marker is appended to the caller's writer, so each writer is used for one
            // Share only.
            entries.Write((byte)255);
            List<string> received = new List<string>();
            PacketReader reader = new PacketReader();
            bool joined = false;
            using (NetworkSession other = Host(gamertag))
            {
                LookCounter();
                // The loop stops once Network has joined and then left, leaving one gamer. The cap
                // is 1000 rounds of about 10 ms each.
                for (int i = 0; i < 1000 && !(joined && other.AllGamers.Count == 1); i++)
                {
                    Network.Update();
                    other.Update();
                    LocalNetworkGamer me = other.LocalGamers[0];
                    // The entries are sent once, on the first round in which Network appears as
                    // the remote gamer.
                    if (!joined && other.RemoteGamers.Count == 1)
                    {
                        joined = true;
                        me.SendData(entries, SendDataOptions.ReliableInOrder, other.RemoteGamers[0]);
                    }
                    while (me.IsDataAvailable)
                    {
                        NetworkGamer sender;
                        me.ReceiveData(reader, out sender);
                        while (reader.Position < reader.Length)
                        {
                            int level = reader.ReadByte();
                            if (level == 255)
                            {
                                me.IsReady = true;
                                continue;
                            }
                            Difficulty diff = (Difficulty)reader.ReadByte();
                            received.Add(level + " " + diff + " " + new LevelTimes.Entry(reader).gamertag);
                        }
                    }
                    // The pause gives packets time to arrive between updates.
                    Thread.Sleep(10);
                }
                Assert.True(joined && other.AllGamers.Count == 1, "Network joined and left");
            }
            return received;
        }

        [Fact]
        public void LevelTimesAreSwappedWithAnotherCopy()
        {
            LevelTimes.New(2, Difficulty.Hard, new LevelTimes.Entry("Me", TimeSpan.FromSeconds(61), null));
            LevelTimes.FoldInNewEntries();
            PacketWriter entries = new PacketWriter();
            Add(entries, 3, Difficulty.Medium, "Other");

            List<string> received = Share("Other", entries);

            // Only "Me"'s own entry comes back. Other's entry is held back as a new entry until
            // the fold below, which then reports a change.
            Assert.Equal(new[] { "2 Hard Me" }, received);
            Assert.True(LevelTimes.FoldInNewEntries());
            Assert.Equal(0, LevelTimes.Find(3, Difficulty.Medium, LevelTimes.Filter.Everyone, "Other"));
        }

        [Fact]
        public void EntriesOfLevelNineOrMoreOrUnknownDifficultyAreDropped()
        {
            PacketWriter entries = new PacketWriter();
            Add(entries, 9, Difficulty.Easy, "Nine");
            Add(entries, 1, Difficulty.None, "Unknown");
            Add(entries, 1, Difficulty.Easy, "Kept");

            // Only what Network took in matters here, so the returned list is ignored.
            Share("Second", entries);

            LevelTimes.FoldInNewEntries();
            // The entry after the two dropped ones is still read in the right place and kept.
            Assert.Equal(0, LevelTimes.Find(1, Difficulty.Easy, LevelTimes.Filter.Everyone, "Kept"));
        }

        [Fact]
        public void HostSharedWithRecentlyIsNotJoinedAgain()
        {
            // This first share makes "Third" a host that Network shared with recently.
            Share("Third", new PacketWriter());

            using (NetworkSession again = Host("Third"))
            {
                // Network looks, passes the session by, and hosts its own again.
                FieldInfo lookcounter = LookCounter();
                bool hosting = false;
                // The loop ends when Network hosts its own session. If Network joined instead,
                // again would hold two gamers and the loop would stop early.
                for (int i = 0; i < 1000 && !hosting && again.AllGamers.Count == 1; i++)
                {
                    Network.Update();
                    again.Update();
                    // A nonzero countdown means Network has finished a look and started counting
                    // again, so only then are the sessions listed.
                    if ((int)lookcounter.GetValue(null) != 0)
                    {
                        using (AvailableNetworkSessionCollection found = NetworkSession.EndFind(NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, 1, null, null, null)))
                            hosting = found.Count == 2;
                    }
                    Thread.Sleep(10);
                }
                Assert.True(hosting);
                // Third's session still holds only its host, so Network never joined it.
                Assert.Single(again.AllGamers);
            }
        }
    }
}
