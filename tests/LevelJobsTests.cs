using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace GrowingPains.Tests
{
    [Collection("Game")]
    public class LevelJobsTests : JobsTestBase
    {
        public LevelJobsTests(GameFixture fixture)
            : base(fixture)
        {
        }

        [Fact]
        public void TutorialShowsItsPopUpsInOrderAndReturnsToTheMenusAtTheGoal()
        {
            // The tutorial in legs, each from the A that dismisses a pop-up to the next pop-up (the
            // fifth climbs the shaft), the last to the goal.
            string[] route = {
                "0:- 31:A 32:- 34:A 35:> 138:>A 151:> 213:>",
                "0:A 1:> 123:>A 126:- 157:-",
                "0:>A 10:> 189:>",
                "0:A 1:> 184:>",
                "0:A 1:> 40:- 41:> 76:- 77:> 86:- 88:< 104:- 106:A 117:>A 149:- 151:> 171:- 172:< 205:- 207:> 220:A 231:<A 265:- 267:< 281:- 282:> 312:- 315:< 326:A 337:>A 362:A 364:> 387:- 388:< 417:- 419:> 430:- 431:A 441:<A 467:A 469:< 488:- 489:> 516:- 518:< 529:- 530:A 540:>A 565:A 568:> 589:- 590:< 615:- 642:> 650:- 651:A 662:<A 692:- 694:< 703:- 704:> 728:- 730:< 738:- 739:A 750:>A 782:- 784:> 788:- 789:< 810:- 813:A 824:<A 856:- 858:< 859:- 860:> 879:- 881:A 890:>A 915:A 917:> 927:- 928:< 946:- 948:A 959:<A 991:- 994:> 1014:- 1016:< 1025:A 1037:>A 1067:- 1070:< 1086:- 1088:A 1097:<A 1124:A 1145:- 1157:>A 1189:< 1207:A 1217:<A 1303:< 1376:<",
                "0:A 1:< 95:-" };
            SignIn();
            Choose(0);
            Level level = Game<Level>("level");
            Assert.True(Field<bool>(level, "tutorial"));
            for (int i = 0; i < route.Length; i++)
            {
                Assert.Equal(TextMan.GetText("TUTORIAL_0" + i), Field<string>(Field<Tutorial>(level, "tutorial_popup"), "text"));
                Play(route[i]);
            }
            Assert.True(Field<Objects>(level, "objects").Player.ReachedGoal);
            StepWhileInLevel();
            Assert.IsType<MainMenu>(Current);
        }

        [Fact]
        public void WinningGivesTheMedalAndTimeWhichAreKeptAndItsReplayReachesTheGoal()
        {
            SignIn();
            GameProgress.done_tutorial = true;
            Choose(0);
            // Level 1 has no medal yet, so A starts it on Easy.
            f.Press(Buttons.A);
            Level level = Game<Level>("level");
            Play("2:A 3:> 76:>A 89:> 198:>A 211:> 436:>A 456:> 810:-");
            Assert.True(Field<Objects>(level, "objects").Player.ReachedGoal);
            StepWhileInLevel();

            // Win: the medal, the time with its recording in the leaderboard, and the save file.
            Assert.IsType<PlayMenu>(Current);
            Assert.Equal(1, GameProgress.medalswon[0]);
            LevelTimes.Entry entry = LevelTimes.GetList(0, Difficulty.Easy, LevelTimes.Filter.Everyone, 0, 1)[0];
            Assert.Equal(Input.GetGamer().Gamertag, entry.gamertag);
            Assert.Equal(Field<TimeSpan>(level, "leveltime"), entry.time);
            Assert.True(entry.time > TimeSpan.FromSeconds(10));
            Assert.True(entry.recording.Length > 0);
            WaitForSave();
            using (BinaryReader reader = new BinaryReader(File.OpenRead(SaveFile)))
            {
                reader.ReadInt32();
                Assert.True(reader.ReadBoolean());
                Assert.Equal(1, reader.ReadInt32());
            }

            // An option changed and saved too (auto restart, the options' fourth row).
            f.Press(Buttons.B);
            Choose(1);
            for (int i = 0; i < 3; i++)
                f.Press(Buttons.DPadDown);
            f.Press(Buttons.DPadRight);
            f.Press(Buttons.B);
            WaitForSave();

            // Progress kept: a test can't quit and start the process again, so signing out and in
            // stands for it: everything is forgotten and loaded back from the save file.
            Guide.SignOutForTest(PlayerIndex.One);
            f.Step(3);
            GameProgress.Reset();
            LevelTimes.Reset();
            SignIn();
            Assert.Equal(1, GameProgress.medalswon[0]);
            Assert.Equal(1, GameProgress.auto_restart);
            LevelTimes.Entry kept = LevelTimes.GetList(0, Difficulty.Easy, LevelTimes.Filter.Everyone, 0, 1)[0];
            Assert.Equal(entry.time, kept.time);

            // Replay: Y on the kept entry plays its recording from A to the goal in the same time;
            // a replay ends as a quit, so nothing is won or saved.
            File.Delete(SaveFile);
            Choose(0);
            f.Press(Buttons.Y);
            Level replay = Game<Level>("level");
            Assert.NotSame(level, replay);
            f.Press(Buttons.A);
            StepWhileInLevel();
            Assert.True(Field<Objects>(replay, "objects").Player.ReachedGoal);
            Assert.Equal(entry.time, Field<TimeSpan>(replay, "leveltime"));
            Assert.Equal(1, LevelTimes.GetCount(0, Difficulty.Easy, LevelTimes.Filter.Everyone));
            Assert.False(File.Exists(SaveFile));
            GameProgress.Reset();
            LevelTimes.Reset();
        }

        void StepWhileInLevel()
        {
            for (int i = 0; i < 2000 && Game<Level>("level") != null; i++)
                f.Step(1);
            Assert.Null(Game<Level>("level"));
        }

        static void WaitForSave()
        {
            Thread save = (Thread)typeof(GameProgress).GetField("savethread", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            save.Join();
        }
    }
}
