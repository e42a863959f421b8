/*
 * Tests LevelTimes directly. New times are held back until FoldInNewEntries merges them, sorted by
 * time, with one entry per gamertag. The Friends filter keeps only the signed-in gamer and the
 * names in Network.friends. Recordings beyond the top three share a limited budget. SaveInfo and
 * LoadInfo round-trip the times and recordings. The constructor and Dispose both Reset, so each
 * test starts and ends empty, and Dispose also clears the friends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace GrowingPains.Tests
{
    [Collection("Game")]
    public class LevelTimesTests : IDisposable
    {
        public LevelTimesTests(GameFixture fixture)
        {
            LevelTimes.Reset();
        }

        public void Dispose()
        {
            LevelTimes.Reset();
            Network.friends = new Dictionary<string, bool>();
        }

        /// <summary>
        /// A recorded entry gets a one-frame recording, so its Length is 1 after a save and load.
        /// </summary>
        static LevelTimes.Entry Entry(string gamertag, int seconds, bool recorded = false)
        {
            InputRecord recording = null;
            if (recorded)
            {
                recording = new InputRecord();
                recording.Write(new GamePadState());
                recording.StopRecording();
            }
            return new LevelTimes.Entry(gamertag, TimeSpan.FromSeconds(seconds), recording);
        }

        static string[] Gamertags(int level, Difficulty difficulty, LevelTimes.Filter filter)
        {
            int count = LevelTimes.GetCount(level, difficulty, filter);
            // The whole list is fetched, from index 0 up to the count, so the array shows the
            // sorted order.
            return Array.ConvertAll(LevelTimes.GetList(level, difficulty, filter, 0, count), e => e.gamertag);
        }

        [Fact]
        public void NewTimesShowOnceFoldedInSortedOnePerGamertag()
        {
            LevelTimes.New(2, Difficulty.Medium, Entry("Slow", 50));
            LevelTimes.New(2, Difficulty.Medium, Entry("Quick", 20));
            Assert.Equal(0, LevelTimes.GetCount(2, Difficulty.Medium, LevelTimes.Filter.Everyone));

            // FoldInNewEntries returns true only when the lists changed.
            Assert.True(LevelTimes.FoldInNewEntries());
            Assert.Equal(new[] { "Quick", "Slow" }, Gamertags(2, Difficulty.Medium, LevelTimes.Filter.Everyone));
            Assert.Equal(0, LevelTimes.GetCount(2, Difficulty.Easy, LevelTimes.Filter.Everyone));

            // A slower repeat changes nothing; a faster one replaces the time and moves up.
            LevelTimes.New(2, Difficulty.Medium, Entry("Slow", 60));
            // 60 seconds is slower than the kept 50, so nothing changes and false comes back.
            Assert.False(LevelTimes.FoldInNewEntries());
            LevelTimes.New(2, Difficulty.Medium, Entry("Slow", 10));
            Assert.True(LevelTimes.FoldInNewEntries());
            Assert.Equal(new[] { "Slow", "Quick" }, Gamertags(2, Difficulty.Medium, LevelTimes.Filter.Everyone));
            Assert.Equal(TimeSpan.FromSeconds(10), LevelTimes.GetList(2, Difficulty.Medium, LevelTimes.Filter.Everyone, 0, 1)[0].time);
            // Find gives the position in the filtered list, or null when the gamertag is absent.
            Assert.Equal(1, LevelTimes.Find(2, Difficulty.Medium, LevelTimes.Filter.Everyone, "Quick"));
            Assert.Null(LevelTimes.Find(2, Difficulty.Medium, LevelTimes.Filter.Everyone, "Nobody"));

            // Level 9 and above are not kept.
            LevelTimes.New(9, Difficulty.Easy, Entry("Slow", 1));
            // Level 9 is dropped, so the fold reports no change.
            Assert.False(LevelTimes.FoldInNewEntries());
        }

        [Fact]
        public void FriendsListHoldsTheSignedInGamerAndFriends()
        {
            PlayerIndex? oldplayer = Input.player;
            bool signedin = Input.PlayerSignedIn(PlayerIndex.One);
            // Player One is signed in only if nobody was, and the finally block signs out only in
            // that case, leaving the profiles as they were found.
            if (!signedin)
                Guide.ShowSignIn(1, false);
            Input.SetPlayer(PlayerIndex.One);
            string me = Input.GetGamer().Gamertag;
            try
            {
                Network.friends = new Dictionary<string, bool> { { "Pal", true } };
                LevelTimes.New(0, Difficulty.Easy, Entry("Pal", 30));
                LevelTimes.New(0, Difficulty.Easy, Entry("Stranger", 10));
                LevelTimes.New(0, Difficulty.Easy, Entry(me, 40));
                LevelTimes.FoldInNewEntries();

                // Friends holds Pal at 30 and this gamer at 40, but not Stranger.
                Assert.Equal(new[] { "Pal", me }, Gamertags(0, Difficulty.Easy, LevelTimes.Filter.Friends));
                Assert.Equal(0, LevelTimes.Find(0, Difficulty.Easy, LevelTimes.Filter.Friends, "Pal"));
                // In the full list, Stranger's 10 seconds come first, so Pal moves to index 1.
                Assert.Equal(1, LevelTimes.Find(0, Difficulty.Easy, LevelTimes.Filter.Everyone, "Pal"));
            }
            finally
            {
                Input.SetPlayer(oldplayer);
                if (!signedin)
                    Guide.SignOutForTest(PlayerIndex.One);
            }
        }

        [Fact]
        public void RecordingsBeyondTheTopThreeShareABudgetOfSixteenFriendsFirst()
        {
            Network.friends = new Dictionary<string, bool> { { "Pal", true } };
            for (int i = 0; i < 25; i++)
                LevelTimes.New(1, Difficulty.Hard, Entry("Gamer" + i, 10 + i, true));
            // The 25 strangers take 10 to 34 seconds. Pal, at 100, is last at index 25.
            LevelTimes.New(1, Difficulty.Hard, Entry("Pal", 100, true));
            LevelTimes.FoldInNewEntries();

            LevelTimes.Entry[] list = LevelTimes.GetList(1, Difficulty.Hard, LevelTimes.Filter.Everyone, 0, 26);
            // The friend, slowest of all, keeps its recording before the strangers take the rest.
            Assert.NotNull(list[25].recording);
            for (int i = 0; i < 25; i++)
                Assert.Equal(i < 3 + 15, list[i].recording != null);
        }

        [Fact]
        public void TimesAndRecordingsSurviveSaveAndLoad()
        {
            LevelTimes.New(8, Difficulty.Hard, Entry("Keeper", 42, true));
            MemoryStream stream = new MemoryStream();
            // The entry is saved without being folded in, yet after loading it is in the list.
            LevelTimes.SaveInfo(new BinaryWriter(stream));

            LevelTimes.Reset();
            stream.Position = 0;
            Assert.True(LevelTimes.LoadInfo(new BinaryReader(stream)));
            LevelTimes.Entry entry = LevelTimes.GetList(8, Difficulty.Hard, LevelTimes.Filter.Everyone, 0, 1)[0];
            Assert.Equal("Keeper", entry.gamertag);
            Assert.Equal(TimeSpan.FromSeconds(42), entry.time);
            Assert.Equal(1, entry.recording.Length);

            // Another version is refused before anything is read.
            Assert.False(LevelTimes.LoadInfo(new BinaryReader(new MemoryStream(BitConverter.GetBytes(7)))));
        }
    }
}
