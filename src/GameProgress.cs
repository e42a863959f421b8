/*
 * Holds the player's saved progress (medals per level, tutorial flag, high-score sharing, auto
 * restart) and writes it to a storage container on a background thread. It also loads it back on
 * the calling thread and shows a fading save icon. SaveInfo and LoadInfo must use the same field
 * order, with LevelTimes data following. Load resets everything first, so a missing device, a
 * missing file or a failed read leaves defaults.
 */
using System;
using System.IO;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;

namespace GrowingPains
{
    static class GameProgress
    {
        const string Container = "GrowingPains";
        const string SaveFile = "GrowingPains.sav";
        const int SAVE_GAME_VERSION = 1;

        static Thread savethread = null;

        static int savedelay;
        static SpriteBatch batch;

        /// <summary>
        /// Medal count for each level; zero means no medal, which keeps the next level locked.
        /// </summary>
        public static int[] medalswon; //Index is level index

        public static bool done_tutorial;
        public static bool share_high_scores;
        public static int auto_restart;

        static GameProgress()
        {
            batch = new SpriteBatch(Global.graphics.GraphicsDevice);
            Reset();
        }

        public static void Reset()
        {
            medalswon = new int[LevelStore.LEVEL_COUNT];

            done_tutorial = false;
            share_high_scores = true;
            auto_restart = 0;
        }

        /// <summary>
        /// Level 0 is always open; any later level opens once the one before it has at least one
        /// medal.
        /// </summary>
        public static bool LevelOpen(int level)
        {
            if (level == 0)
                return true;
            return medalswon[level - 1] > 0;
        }
        
        public static void Update()
        {
            // Counts down once per update; Draw shows the save icon while this is above zero.
            if (savedelay > 0)
                savedelay--;
        }

        public static void Draw()
        {
            if (savedelay > 0)
            {
                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                Texture2D tex = ContentStore.saveicon;
                Vector2 pos = new Vector2(Global.screenWidth * 0.1f, Global.screenHeight * 0.9f);
                Vector2 origin = new Vector2(tex.Width / 2f, tex.Height / 2f);
                // Alpha is savedelay/50, so the icon fades out over its last 50 updates.
                Color col = new Color(1.0f, 1.0f, 1.0f, savedelay / 50.0f);
                batch.Draw(tex, pos, null, col, 0.0f, origin, Global.ScaleToScreen(0.4f), SpriteEffects.None, 0.0f);
                batch.End();
            }
        }

        public static void Save()
        {
            if (!Global.usedevice)
                return;

            if (Global.device != null)
            {
                // A disconnected device turns off storage use, so later saves return at once until
                // usedevice is set again.
                if (!Global.device.IsConnected)
                {
                    Global.usedevice = false;
                    return; //No storage device connected
                }
            }

            // Waits for any earlier save thread to finish, so two saves never write the file at
            // the same time.
            if (savethread != null)
                savethread.Join();
            savethread = new Thread(new ThreadStart(SaveThread));
            savethread.Start();
        }

        static StorageContainer OpenContainer(StorageDevice storageDevice, string saveGameName)
        {
            // Blocks the calling thread until the asynchronous open completes.
            IAsyncResult asyncResult = storageDevice.BeginOpenContainer(saveGameName, null, null);
            asyncResult.AsyncWaitHandle.WaitOne();

            StorageContainer container = storageDevice.EndOpenContainer(asyncResult);
            asyncResult.AsyncWaitHandle.Close();

            return container;
        }

        static void SaveThread()
        {
            // Polls every 100 ms until a device is chosen or storage use is turned off.
            while (Global.usedevice && Global.device == null)
                Thread.Sleep(100);

            if (!Global.usedevice)
                return;

            // Keeps the save icon showing for the whole write.
            savedelay = Int32.MaxValue;
            
            StorageContainer container = OpenContainer(Global.device, Container);
            
            Stream saveFile = null;
            BinaryWriter writer = null;
            // Any exception while writing is swallowed; the writer, stream and container are still
            // closed below.
            try
            {
                //Save the info
                saveFile = container.OpenFile(SaveFile, FileMode.Create, FileAccess.Write, FileShare.Write);
                writer = new BinaryWriter(saveFile);

                SaveInfo(writer);
                LevelTimes.SaveInfo(writer);
            }
            catch (Exception)
            {
                //Corruption or something
            }
            if (writer != null)
                writer.Close();
            if (saveFile != null)
                saveFile.Close();

            container.Dispose();
            // Icon stays for 150 updates after the save, fading over the last 50.
            savedelay = 150;
        }

        static void SaveInfo(BinaryWriter writer)
        {
            // The version comes first so that LoadInfo can report it.
            writer.Write(SAVE_GAME_VERSION);

            writer.Write(done_tutorial);

            for (int i = 0; i < LevelStore.LEVEL_COUNT; i++)
                writer.Write(medalswon[i]);

            writer.Write(Sound.SoundVolume);
            writer.Write(Sound.MusicVolume);

            writer.Write(share_high_scores);
            writer.Write(auto_restart);
        }

        public static void Load()
        {
            Reset();
            LevelTimes.Reset();

            if (Global.device == null)
                return;
            if (!Global.device.IsConnected)
                return;

            StorageContainer container = OpenContainer(Global.device, Container);

            if (!container.FileExists(SaveFile))
            {
                container.Dispose();
                return;
            }

            Stream saveFile = null;
            BinaryReader reader = null;
            try
            {
                saveFile = container.OpenFile(SaveFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                reader = new BinaryReader(saveFile);

                // LevelTimes data is read only when the stored version is above zero.
                if (LoadInfo(reader) > 0)
                    LevelTimes.LoadInfo(reader);
            }
            catch (Exception)
            {
                //Something died so throw out everything we have done
                Reset();
                LevelTimes.Reset();
            }
            if (reader != null)
                reader.Close();
            if (saveFile != null)
                saveFile.Close();

            container.Dispose();
        }

        /// <summary>
        /// Reads fields in SaveInfo's order and returns the version number from the first int.
        /// </summary>
        private static int LoadInfo(BinaryReader reader)
        {
            int ver = reader.ReadInt32();

            done_tutorial = reader.ReadBoolean();

            for (int i = 0; i < LevelStore.LEVEL_COUNT; i++)
                medalswon[i] = reader.ReadInt32();

            Sound.SoundVolume = reader.ReadSingle();
            Sound.MusicVolume = reader.ReadSingle();

            share_high_scores = reader.ReadBoolean();
            auto_restart = reader.ReadInt32();

            return ver;
        }
    }
}
