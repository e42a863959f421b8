/*
 * Tests GameProgress saving and loading through a storage device. The constructor records the
 * previous device settings, selects a device, turns storage on and deletes any save file. Dispose
 * deletes the file again, reloads so the static progress is fresh, and puts the old settings back.
 * Saving runs on a background thread kept in a private static field, so SaveAndWait joins that
 * thread through reflection before anything reads the file back.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace GrowingPains.Tests
{
    [Collection("Game")]
    public class GameProgressTests : IDisposable
    {
        readonly string savefile;
        readonly StorageDevice olddevice;
        readonly bool oldusedevice;

        public GameProgressTests(GameFixture fixture)
        {
            olddevice = Global.device;
            oldusedevice = Global.usedevice;
            // The selector is opened for player 0 with no callback and finished at once by
            // EndShowSelector, so the device is ready before any test runs.
            Global.device = StorageDevice.EndShowSelector(StorageDevice.BeginShowSelector(0, null, null));
            Global.usedevice = true;
            // The device keeps its files under fixture.SaveDir, in a GrowingPains folder, so this
            // is the exact file Save writes and Load reads.
            savefile = Path.Combine(fixture.SaveDir, "GrowingPains", "GrowingPains.sav");
            if (File.Exists(savefile))
                File.Delete(savefile);
        }

        public void Dispose()
        {
            if (File.Exists(savefile))
                File.Delete(savefile);
            // With the file gone, Load gives fresh progress, as the second test shows, so values
            // set here do not leak into later tests.
            GameProgress.Load();
            Global.device = olddevice;
            Global.usedevice = oldusedevice;
        }

        static void SaveAndWait()
        {
            GameProgress.Save();
            ((Thread)typeof(GameProgress).GetField("savethread", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Join();
        }

        [Fact]
        public void ProgressOptionsAndTimesComeBackFromTheSaveFile()
        {
            GameProgress.Reset();
            GameProgress.medalswon[0] = (int)Difficulty.Easy;
            // The expected array at the check below has 1 at index 0 and 5 at index 8, so Easy
            // reads back as 1 and Easy|Hard as 5: the medals are kept as bit flags per level.
            GameProgress.medalswon[8] = (int)(Difficulty.Easy | Difficulty.Hard);
            GameProgress.done_tutorial = true;
            GameProgress.share_high_scores = false;
            GameProgress.auto_restart = 1;
            Sound.SoundVolume = 0.3f;
            LevelTimes.New(4, Difficulty.Medium, new LevelTimes.Entry("Saver", TimeSpan.FromSeconds(12), null));
            SaveAndWait();
            Assert.True(File.Exists(savefile));

            Sound.SoundVolume = 0.5f;
            GameProgress.Load();
            Assert.Equal(new[] { 1, 0, 0, 0, 0, 0, 0, 0, 5 }, GameProgress.medalswon);
            Assert.True(GameProgress.done_tutorial);
            Assert.False(GameProgress.share_high_scores);
            Assert.Equal(1, GameProgress.auto_restart);
            Assert.Equal(0.3f, Sound.SoundVolume);
            // Find gives the entry's position in the list, 0 here because "Saver" is the only time
            // for level 4 on Medium.
            Assert.Equal(0, LevelTimes.Find(4, Difficulty.Medium, LevelTimes.Filter.Everyone, "Saver"));
            // Level 1 opens because medalswon[0] holds a medal; level 2 stays shut because
            // medalswon[1] is 0.
            Assert.True(GameProgress.LevelOpen(1));
            Assert.False(GameProgress.LevelOpen(2));
        }

        [Fact]
        public void MissingOrShortSaveFileGivesFreshProgress()
        {
            GameProgress.medalswon[3] = 1;
            GameProgress.Load();
            Assert.Equal(new int[9], GameProgress.medalswon);
            Assert.True(GameProgress.share_high_scores);

            // A file cut off after the medals: what was read is thrown away.
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            // The bytes follow the order of a full save (an int, the tutorial bool, nine medal
            // ints) but stop there, so Load runs out of stream.
            writer.Write(1);
            writer.Write(true);
            for (int i = 0; i < 9; i++)
                writer.Write(1);
            File.WriteAllBytes(savefile, stream.ToArray());

            GameProgress.Load();
            Assert.Equal(new int[9], GameProgress.medalswon);
            Assert.False(GameProgress.done_tutorial);
        }

        [Fact]
        public void NothingIsSavedWhenStorageIsOff()
        {
            Global.usedevice = false;
            GameProgress.Save();
            // No thread is joined here, so the sleep leaves time for a background save to show up
            // if one had been started.
            Thread.Sleep(200);
            Assert.False(File.Exists(savefile));
        }
    }
}
