/*
 * Drives the whole game through the gamepad, menu by menu, as a player would. It covers the start
 * screen, sign-in with storage and progress loading, the main menu and quitting, the play menu
 * with locked levels and difficulties, leaderboards, options that persist, credits, other games,
 * trial and purchase, sign-out, and sharing high scores with a second copy over a network session.
 * All tests touch static state such as GameProgress, LevelTimes and the volumes, so several of
 * them reset it before returning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace GrowingPains.Tests
{
    [Collection("Game")]
    public class JobsTests : JobsTestBase
    {
        public JobsTests(GameFixture fixture)
            : base(fixture)
        {
        }

        [Fact]
        public void StartShowsTheStartScreenWithTheTitleMusic()
        {
            f.Step(2);
            // No player index is set until someone signs in from the start screen.
            Assert.Null(Input.player);
            Assert.True(Lit() > 0.01f);
            // The placeholder songs are short tones, so only the song chosen and its volume are
            // checked, not whether it is still sounding.
            Assert.Same(ContentStore.Music.title, MediaPlayer.Queue.ActiveSong);
            // The volume must be above zero, so the title music would be heard.
            Assert.True(MediaPlayer.Volume > 0);
        }

        [Fact]
        public void SignInChoosesStorageLoadsProgressAndShowsTheMainMenu()
        {
            // Progress from an earlier run of this profile.
            GameProgress.Reset();
            // The save is written by hand in the order GameProgress reads: an int, done_tutorial,
            // nine medal ints with 2 for the first level, two floats, a bool and an int, then the
            // LevelTimes block. If the order or any field were wrong, Load would throw the whole
            // file away and the checks below would fail.
            GameProgress.medalswon[0] = 2;
            Directory.CreateDirectory(Path.GetDirectoryName(SaveFile));
            using (BinaryWriter writer = new BinaryWriter(File.Create(SaveFile)))
            {
                writer.Write(1);
                writer.Write(true);
                for (int i = 0; i < 9; i++)
                    writer.Write(i == 0 ? 2 : 0);
                writer.Write(0.5f);
                writer.Write(0.5f);
                writer.Write(true);
                writer.Write(0);
                // SaveInfo appends the times in LevelTimes' own format, so the end of the file is
                // valid too.
                LevelTimes.SaveInfo(writer);
            }
            // The progress is cleared again, so the 2 checked after sign-in can only have come
            // from the file.
            GameProgress.Reset();

            SignIn();
            Assert.Equal(PlayerIndex.One, Input.player);
            Assert.True(Input.PlayerSignedIn(PlayerIndex.One));
            Assert.NotNull(Global.device);
            Assert.Equal(2, GameProgress.medalswon[0]);
            Assert.True(GameProgress.done_tutorial);
        }

        [Fact]
        public void MainMenuMovesTheBarOpensEachMenuAndAsksBeforeQuitting()
        {
            SignIn();
            MainMenu main = (MainMenu)Current;
            f.Press(Buttons.DPadDown);
            f.Press(Buttons.DPadDown);
            f.Press(Buttons.DPadUp);
            // Down, Down, Up from the top row leaves the bar on row 1.
            Assert.Equal(1, Field<int>(main, "selected"));

            // These are main menu rows 0 to 3. Elsewhere row 4 is Unlock full game and row 5 is
            // Quit in trial.
            Type[] submenus = { typeof(PlayMenu), typeof(OptionsMenu), typeof(OtherGamesMenu), typeof(CreditsMenu) };
            // Set before the Play row is chosen, as every test that opens PlayMenu does.
            GameProgress.done_tutorial = true;
            for (int row = 0; row < submenus.Length; row++)
            {
                f.Press(Buttons.DPadUp);
                f.Press(Buttons.DPadUp);
                Choose(row);
                Assert.IsType(submenus[row], Current);
                f.Press(Buttons.B);
                Assert.Same(main, Current);
            }

            // Quit (the last row in trial): No stays, Yes shows the upsell screen first, and A on
            // it quits.
            Choose(5);
            Assert.NotNull(Field<PopUpMenu>(main, "quitmenu"));
            f.Press(Buttons.DPadDown);
            f.Press(Buttons.A);
            // Down then A picks the second option, No: the pop-up closes and the main menu stays
            // current.
            Assert.Null(Field<PopUpMenu>(main, "quitmenu"));
            Assert.Same(main, Current);
            f.Press(Buttons.A);
            // The bar is still on Quit, so the first A reopens the pop-up and the second picks its
            // first option, Yes, which brings up the upsell screen instead of quitting.
            f.Press(Buttons.A);
            Assert.NotNull(Field<Upsell>(main, "upsell"));
            Assert.False(Exiting());
            f.Press(Buttons.A);
            // Exiting only becomes true after A is pressed on the upsell screen.
            Assert.True(Exiting());
        }

        [Fact]
        public void PlayMenuMovesAlongLevelsOffersUnlockedDifficultiesAndZoomsThePreview()
        {
            // In the full game the play menu can move to any level, so only the medals decide what
            // is open.
            Guide.SetFullGameForTest(true);
            SignIn();
            GameProgress.done_tutorial = true;
            GameProgress.medalswon[0] = 1;
            Choose(0);
            PlayMenu play = (PlayMenu)Current;
            float zoom = Field<float>(play, "mapscale");
            f.Step(10);
            // mapscale is taken as the menu opens, and ten updates later it is smaller: the
            // preview zooms out over time.
            Assert.True(Field<float>(play, "mapscale") < zoom);

            // Level 3 is locked (level 2 has no medal): A starts nothing.
            f.Press(Buttons.DPadRight);
            f.Press(Buttons.DPadRight);
            // Two Rights from level 0 reach level 2.
            Assert.Equal(2, Field<int>(play, "level"));
            // medalswon[1] is 0, so level 2 is shut.
            Assert.False(GameProgress.LevelOpen(2));
            f.Press(Buttons.A);
            f.Step(3);
            Assert.Null(Game<Level>("level"));
            Assert.Same(play, Current);

            // Level 1 has a medal: the pop-up offers Easy and Medium, Hard is disabled.
            f.Press(Buttons.DPadLeft);
            f.Press(Buttons.DPadLeft);
            f.Press(Buttons.A);
            PopUpMenu difficulty = Field<PopUpMenu>(play, "selectdiff");
            // The flags are Easy, Medium, Hard. With medalswon[0] set to 1 (the Easy medal), Easy
            // and Medium are enabled and Hard is not.
            Assert.Equal(new[] { true, true, false }, Field<bool[]>(difficulty, "enabled"));
            f.Press(Buttons.B);
            Assert.Null(Field<PopUpMenu>(play, "selectdiff"));
        }

        [Fact]
        public void LeaderboardSwitchesListsShowsMyTimeAndScrolls()
        {
            SignIn();
            string me = Input.GetGamer().Gamertag;
            LevelTimes.Reset();
            for (int i = 0; i < 15; i++)
                LevelTimes.New(0, Difficulty.Easy, new LevelTimes.Entry("Gamer" + i, TimeSpan.FromSeconds(10 + i), null));
            LevelTimes.New(0, Difficulty.Easy, new LevelTimes.Entry(me, TimeSpan.FromSeconds(30), null));
            LevelTimes.New(0, Difficulty.Medium, new LevelTimes.Entry(me, TimeSpan.FromSeconds(50), null));
            LevelTimes.FoldInNewEntries();
            GameProgress.done_tutorial = true;
            Choose(0);
            PlayMenu play = (PlayMenu)Current;

            f.Press(Buttons.X);
            Assert.Equal(15, Field<int>(play, "leader_select"));
            f.Press(Buttons.DPadUp);
            Assert.Equal(14, Field<int>(play, "leader_select"));
            f.Press(Buttons.DPadDown);
            f.Press(Buttons.DPadDown);
            // There are 16 entries, so index 15 is the last. The second Down leaves the selection
            // at 15.
            Assert.Equal(15, Field<int>(play, "leader_select"));

            f.Press(Buttons.LeftShoulder);
            Assert.Equal(LevelTimes.Filter.Friends, Field<LevelTimes.Filter>(play, "leader_filter"));
            // The friends list holds only this gamer, so switching to it resets the selection to
            // 0, and X finds the gamer there too.
            Assert.Equal(0, Field<int>(play, "leader_select"));
            f.Press(Buttons.X);
            Assert.Equal(0, Field<int>(play, "leader_select"));
            f.Press(Buttons.RightShoulder);
            Assert.Equal(Difficulty.Medium, Field<Difficulty>(play, "leader_diff"));
            f.Press(Buttons.RightShoulder);
            f.Press(Buttons.RightShoulder);
            // RightShoulder steps the difficulty Easy, Medium, Hard and back to Easy, so three
            // presses return to the start.
            Assert.Equal(Difficulty.Easy, Field<Difficulty>(play, "leader_diff"));
            f.Press(Buttons.LeftShoulder);
            Assert.Equal(LevelTimes.Filter.Everyone, Field<LevelTimes.Filter>(play, "leader_filter"));
            LevelTimes.Reset();
        }

        [Fact]
        public void OptionsChangeWithLeftRightAndAreKeptWhenLeftAndAfterARestart()
        {
            SignIn();
            Choose(1);
            float sound = Sound.SoundVolume;
            // Ten presses raise the volume by 0.1, so each press adds 0.01. The check allows three
            // decimal places for float rounding.
            f.Press(Buttons.DPadRight, 10);
            Assert.Equal(sound + 0.1f, Sound.SoundVolume, 3);
            f.Press(Buttons.DPadDown);
            f.Press(Buttons.DPadLeft, 20);
            // The music volume is read after twenty Lefts instead of being worked out, so whatever
            // value the presses reach is what must come back.
            float music = Sound.MusicVolume;
            f.Press(Buttons.DPadDown);
            // One Right on the sharing row turns sharing off from its default of on.
            f.Press(Buttons.DPadRight);
            Assert.False(GameProgress.share_high_scores);
            f.Press(Buttons.DPadDown);
            f.Press(Buttons.DPadRight);
            f.Press(Buttons.DPadRight);
            // The auto restart row is a number that two Rights raise to 2.
            Assert.Equal(2, GameProgress.auto_restart);

            f.Press(Buttons.B);
            Assert.IsType<MainMenu>(Current);
            // Leaving the options saves on a background thread. The loop waits up to 100 updates
            // for the file, then gives ten more so the write can finish.
            for (int i = 0; i < 100 && !File.Exists(SaveFile); i++)
                f.Step(1);
            f.Step(10);

            // The game forgets them when the profile signs out, and loads them back on sign-in.
            Guide.SignOutForTest(PlayerIndex.One);
            f.Step(3);
            // The progress and sound volume are wiped after sign-out, so the checks that follow
            // can only pass if sign-in loads them from the file.
            GameProgress.Reset();
            Sound.SoundVolume = 0.5f;
            SignIn();
            Assert.Equal(sound + 0.1f, Sound.SoundVolume, 3);
            Assert.Equal(music, Sound.MusicVolume, 3);
            Assert.False(GameProgress.share_high_scores);
            Assert.Equal(2, GameProgress.auto_restart);
            GameProgress.Reset();
            // The volumes go back to the 0.5 the other tests expect.
            Sound.SoundVolume = Sound.MusicVolume = 0.5f;
        }

        [Fact]
        public void CreditsShowAndBReturns()
        {
            SignIn();
            // Lit is taken on the main menu, so a different value after 60 updates shows that the
            // credits screen changed what is drawn.
            float menu = Lit();
            Choose(3);
            f.Step(60);
            Assert.IsType<CreditsMenu>(Current);
            Assert.NotEqual(menu, Lit());
            f.Press(Buttons.B);
            Assert.IsType<MainMenu>(Current);
        }

        [Fact]
        public void OtherGamesMovesBetweenPicturesAndBReturns()
        {
            SignIn();
            Choose(2);
            OtherGamesMenu games = (OtherGamesMenu)Current;
            f.Press(Buttons.DPadRight);
            f.Press(Buttons.DPadRight);
            f.Press(Buttons.DPadLeft);
            // Right, Right, Left from 0 gives 0, 1, 2, 1, so there are at least three pictures.
            Assert.Equal(1, Field<int>(games, "game"));
            f.Press(Buttons.DPadLeft);
            f.Press(Buttons.DPadLeft);
            // Two Lefts from 1 stop at 0 rather than wrapping to the last picture.
            Assert.Equal(0, Field<int>(games, "game"));
            f.Press(Buttons.B);
            Assert.IsType<MainMenu>(Current);
        }

        [Fact]
        public void TrialPlaysOnlyLevelOneAndStaysTrialUntilBought()
        {
            SignIn();
            Menus menus = Game<Menus>("menus");
            // wastrial is true in trial mode, and it later flips when the game is bought.
            Assert.True(Field<bool>(menus, "wastrial"));
            GameProgress.done_tutorial = true;
            GameProgress.medalswon[0] = 1;

            // Level 2 in trial: A opens the upsell screen, A again leaves it.
            Choose(0);
            PlayMenu play = (PlayMenu)Current;
            f.Press(Buttons.DPadRight);
            // Right moves to level index 1, the second level, which trial mode does not allow, so
            // A opens the upsell screen instead of starting it.
            f.Press(Buttons.A);
            Assert.NotNull(Field<Upsell>(play, "upsell"));
            f.Press(Buttons.A);
            Assert.Null(Field<Upsell>(play, "upsell"));
            Assert.Null(Game<Level>("level"));
            f.Press(Buttons.B);

            // Unlock full game opens the marketplace stand-in, which sells nothing.
            f.Press(Buttons.DPadUp);
            Choose(4);
            // Choosing Unlock full game buys nothing, so the game stays in trial and the main menu
            // stays current.
            Assert.True(Guide.IsTrialMode);
            Assert.IsType<MainMenu>(Current);

            // A purchase (only a test can make one) brings the full menus back, and level 2 plays.
            Guide.SetFullGameForTest(true);
            f.Step(2);
            // Two updates are enough for Menus to notice that trial mode has ended.
            Assert.False(Field<bool>(menus, "wastrial"));
            for (int i = 0; i < 4; i++)
                f.Press(Buttons.DPadUp);
            // The play menu is still on level 2.
            Choose(0);
            f.Press(Buttons.A);
            f.Step(2);
            // Level index 1 now starts, since medalswon[0] opens it and trial no longer blocks it.
            Assert.NotNull(Game<Level>("level"));
            GameProgress.Reset();
        }

        [Fact]
        public void SignOutShowsTheMessageAndReturnsToTheStartScreen()
        {
            SignIn();
            StringWriter console = new StringWriter();
            TextWriter stdout = Console.Out;
            // Console output is captured only during the updates that handle the sign-out, and is
            // put back before the checks.
            Console.SetOut(console);
            Guide.SignOutForTest(PlayerIndex.One);
            f.Step(3);
            Console.SetOut(stdout);
            Assert.Contains("Returning to the title screen", console.ToString());
            Assert.IsType<StartMenu>(Current);
            // The player index is cleared along with the return to the start screen.
            Assert.Null(Input.player);
        }

        [Fact]
        public void HighScoresAreSharedWithAnotherCopy()
        {
            // This copy, from its start, holds a time and hosts a session while sharing is on.
            SignIn();
            string me = Input.GetGamer().Gamertag;
            LevelTimes.New(0, Difficulty.Easy, new LevelTimes.Entry(me, TimeSpan.FromSeconds(12), null));
            // Folding the time in puts it in the list this copy shares.
            LevelTimes.FoldInNewEntries();

            // The other copy, played through the replacement, finds it, and joins it under its own
            // gamertag. The swap of profiles comes only then, or this copy would host under it.
            // This copy's first session is given up at once for a look round; the next one stays open.
            f.Step(30);
            AvailableNetworkSession found = null;
            // Sessions are searched for once per update, up to 1000 times, until one hosted under
            // this gamertag shows up.
            for (int i = 0; i < 1000 && found == null; i++)
            {
                f.Step(1);
                using (AvailableNetworkSessionCollection sessions = NetworkSession.EndFind(NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, 1, null, null, null)))
                    found = sessions.FirstOrDefault(s => s.HostGamertag == me);
            }
            // The signed-in gamers and the GROWINGPAINS_GAMERTAG variable are saved first. The
            // sign-in reads the variable, so the joining gamer is "Other". Both are restored right
            // after BeginJoin, so this copy is signed in as before.
            List<SignedInGamer> signedin = new List<SignedInGamer>(Gamer.SignedInGamers);
            string gamertag = Environment.GetEnvironmentVariable("GROWINGPAINS_GAMERTAG");
            Environment.SetEnvironmentVariable("GROWINGPAINS_GAMERTAG", "Other");
            Gamer.signedin.Clear();
            Guide.ShowSignIn(1, false);
            IAsyncResult join = NetworkSession.BeginJoin(found, null, null);
            Gamer.signedin.Clear();
            Gamer.signedin.AddRange(signedin);
            Environment.SetEnvironmentVariable("GROWINGPAINS_GAMERTAG", gamertag);

            for (int i = 0; i < 1000 && !join.IsCompleted; i++)
                f.Step(1);
            List<string> received = new List<string>();
            using (NetworkSession other = NetworkSession.EndJoin(join))
            {
                PacketWriter writer = new PacketWriter();
                // Each entry is a level byte, a difficulty byte and a saved Entry. The byte 255
                // ends the list.
                writer.Write((byte)0);
                writer.Write((byte)Difficulty.Easy);
                new LevelTimes.Entry("Other", TimeSpan.FromSeconds(9), null).Save(writer);
                writer.Write((byte)255);
                other.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder, other.RemoteGamers[0]);
                PacketReader reader = new PacketReader();
                // The loop runs until the game leaves the session, which leaves one gamer, or 300
                // updates have passed.
                for (int i = 0; i < 300 && other.AllGamers.Count > 1; i++)
                {
                    f.Step(1);
                    other.Update();
                    while (other.LocalGamers[0].IsDataAvailable)
                    {
                        NetworkGamer sender;
                        other.LocalGamers[0].ReceiveData(reader, out sender);
                        while (reader.Position < reader.Length)
                        {
                            if (reader.ReadByte() == 255)
                            {
                                // On the end marker this side sets IsReady, then goes on reading
                                // anything left in the packet.
                                other.LocalGamers[0].IsReady = true;
                                continue;
                            }
                            // The difficulty byte is skipped, because only the gamertag is
                            // checked.
                            reader.ReadByte();
                            received.Add(new LevelTimes.Entry(reader).gamertag);
                        }
                    }
                }
                Assert.Single(other.AllGamers);
            }
            Assert.Equal(new[] { me }, received);

            // The menus fold new entries in every 4096 ticks, and save when one came.
            Global.ticker = (Global.ticker / 4096 + 1) * 4096 - 2;
            f.Step(3);
            for (int i = 0; i < 100 && !File.Exists(SaveFile); i++)
                f.Step(1);
            f.Step(10);
            // Other's 9 seconds beat this gamer's 12, so Other is first. The save file is read as
            // UTF-8 text to find the gamertag.
            Assert.Equal(0, LevelTimes.Find(0, Difficulty.Easy, LevelTimes.Filter.Everyone, "Other"));
            Assert.Contains("Other", System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(SaveFile)));
            LevelTimes.Reset();
        }
    }
}
