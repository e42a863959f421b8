/*
 * Shares high-score tables with other players over a two-player PlayerMatch session, using a state
 * machine that advances once per Update call. Idle creates a hosted session when sharing is
 * enabled, and Listening waits for someone to join before tearing the session down after a random
 * wait to search instead. Finding picks the first joinable session, and Joining connects to it.
 * Connected streams every local score entry to the peer, merges the peer's entries, and closes
 * once both sides have finished. All session work runs inside Update's try block, so any exception
 * resets the machine to Idle and leaves its message for Draw.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace GrowingPains
{
    static class Network
    {
        /// <summary>
        /// Ticks that must pass after an exchange with a gamertag before that host may be joined
        /// again: 108,000.
        /// </summary>
        const int RESHARE_TIME = 60 * 60 * 30;
        /// <summary>
        /// Entries stop being added to a packet once it reaches 16 KB; the last entry may push it
        /// slightly over.
        /// </summary>
        const int PACKET_SIZE_CUTOFF = 16*1024;

        static SpriteBatch batch;

        enum State { Idle, Listening, Finding, Joining, Connected }
        static State state = State.Idle;

        /// <summary>
        /// Maps each gamertag to the Global.ticker value of the last exchange with that gamer;
        /// CanIJoin reads it.
        /// </summary>
        static Dictionary<string, int> sharedlist;
        public static Dictionary<string, bool> friends;
        static string networkerror = null;

        static NetworkSession session = null;
        static IAsyncResult createresult = null;
        static IAsyncResult findresult = null;
        static IAsyncResult joinresult = null;

        static PacketReader reader = new PacketReader();
        static PacketWriter writer = new PacketWriter();
        /// <summary>
        /// Ticks left to host before searching. It starts at 0, so the first Listening pass
        /// searches at once.
        /// </summary>
        static int lookcounter = 0;
        /// <summary>
        /// Send cursor over the outgoing scores: level, difficulty and entry index, plus the ticks
        /// to wait before the next packet.
        /// </summary>
        static int sendlevel = 0;
        static Difficulty senddifficulty = Difficulty.Easy;
        static int sendentry = 0;
        static int senddelay = 0;

        static Network()
        {
            friends = new Dictionary<string, bool>();
            batch = new SpriteBatch(Global.graphics.GraphicsDevice);
            sharedlist = new Dictionary<string, int>();
        }

        public static void GenerateFriendsHash()
        {
            friends = new Dictionary<string, bool>();
            SignedInGamer local = Input.GetGamer();
            if (local == null || !local.IsSignedInToLive)
                return;
            FriendCollection flist = local.GetFriends();
            for (int i = 0; i < flist.Count; i++)
                friends.Add(flist[i].Gamertag, true);
        }

        public static void Update()
        {
            // Without an active player, any session is dropped and the state machine does not
            // advance.
            if (Input.player == null)
            {
                if (session != null)
                {
                    session.Dispose();
                    session = null;
                    state = State.Idle;
                }
                return;
            }
            try
            {
                // session.Update runs before the state handler so that the gamer lists and
                // received data are current.
                if (session != null)
                    session.Update();
                switch (state)
                {
                    case State.Idle:
                        Idle(); break;
                    case State.Listening:
                        Listening(); break;
                    case State.Finding:
                        Finding(); break;
                    case State.Joining:
                        Joining(); break;
                    case State.Connected:
                        Connected(); break;
                }
            }
            catch (Exception e)
            {
                // Dispose may itself throw on a broken session, so it is guarded; session is
                // cleared either way.
                try
                {
                    networkerror = e.Message + "\n" + e.StackTrace;
                    if (session != null)
                        session.Dispose();
                }
                catch(Exception)
                { }
                session = null;
                state = State.Idle;
            }
        }

        static void Idle()
        {
            // A pending create is polled until it completes. Success moves to Listening, and the
            // result is cleared on failure as well, so a later Idle call starts again.
            if (createresult != null)
            {
                if (createresult.IsCompleted)
                {
                    if (EndCreate(createresult, out session))
                        state = State.Listening;
                    createresult = null;
                    return;
                }
            }
            else if (GameProgress.share_high_scores)
            {
                // If BeginCreate throws, createresult stays null and creation is tried again on
                // the next call.
                BeginCreate(out createresult);
                return;
            }
        }

        static void Listening()
        {
            if (!GameProgress.share_high_scores)
            {
                session.Dispose();
                session = null;
                state = State.Idle;
                return;
            }
            // More than one gamer means someone has joined this hosted session.
            if (session.AllGamers.Count > 1)
            {
                Connect();
                return;
            }
            // Hosting alternates with searching: the first search starts immediately, and each
            // later hosting period lasts 4000 to 5999 ticks. The hosted session is disposed before
            // searching, because only one session is held at a time.
            if (lookcounter == 0)
            {
                session.Dispose();
                session = null;
                if (BeginFind(out findresult))
                    state = State.Finding;
                else
                    state = State.Idle;
                lookcounter = 4000 + Global.rnd.Next(2000);
            }
            else
                lookcounter--;
        }

        static void Finding()
        {
            if (!findresult.IsCompleted)
                return;

            AvailableNetworkSessionCollection netlist;
            // Picks the first session that CanIJoin accepts. If there is none, or the find or join
            // start fails, the list is disposed and the state returns to Idle.
            if (EndFind(findresult, out netlist))
            {
                int i;
                for (i = 0; i < netlist.Count; i++)
                {
                    if (CanIJoin(netlist[i]))
                        break;
                }

                if (i < netlist.Count && BeginJoin(netlist[i], out joinresult))
                {
                    netlist.Dispose();
                    state = State.Joining;
                    return;
                }
            }
            if (state == State.Finding)
            {
                if (netlist != null)
                    netlist.Dispose();
                state = State.Idle;
            }
        }

        static bool CanIJoin(AvailableNetworkSession session)
        {
            SignedInGamer local = Input.GetGamer();
            // Rejects a session hosted by the local gamer, and any host shared with less than
            // RESHARE_TIME ago: a share at tick 1000 allows rejoining only after tick 109,000.
            if (session.HostGamertag == local.Gamertag)
                return false;
            if (sharedlist.ContainsKey(session.HostGamertag))
                return (Global.ticker > sharedlist[session.HostGamertag] + RESHARE_TIME);
            else
                return true;
        }

        static void Joining()
        {
            if (!joinresult.IsCompleted)
                return;

            // The joiner connects here; the host connects from Listening.
            if (EndJoin(joinresult, out session))
            {
                Connect();
            }
            else
                state = State.Idle;
        }

        static void Connect()
        {
            sendlevel = 0;
            senddifficulty = Difficulty.Easy;
            // Set to -1 so that the first GetNextEntry lands on entry 0.
            sendentry = -1;
            senddelay = 0;
            state = State.Connected;
            // Voice to the peer is turned off; only score data is sent.
            session.LocalGamers[0].EnableSendVoice(session.RemoteGamers[0], false);
            // Dictionary.Add throws on a duplicate key, so any older timestamp is removed first.
            if (sharedlist.ContainsKey(session.RemoteGamers[0].Gamertag))
                sharedlist.Remove(session.RemoteGamers[0].Gamertag);
            sharedlist.Add(session.RemoteGamers[0].Gamertag, Global.ticker);
        }

        static void Connected()
        {
            // Ends the exchange when the peer has left or when both sides are ready; each side
            // marks itself ready on receiving the other's end marker.
            if (session.AllGamers.Count < 2 || session.IsEveryoneReady)
            {
                session.Dispose();
                session = null;
                state = State.Idle;
                return;
            }

            if (senddelay == 0 && sendlevel < LevelStore.LEVEL_COUNT)
            {
                SendDataOptions options = SendDataOptions.Reliable;
                // Packs records, each a level byte, a difficulty byte and an entry, until the size
                // cutoff is reached or the cursor runs out; a null entry is skipped.
                while (writer.Length < PACKET_SIZE_CUTOFF && GetNextEntry())
                {
                    LevelTimes.Entry[] entries = LevelTimes.GetList(sendlevel, senddifficulty, LevelTimes.Filter.Everyone, sendentry, 1);
                    if (entries[0] != null)
                    {
                        writer.Write((byte)sendlevel);
                        writer.Write((byte)senddifficulty);
                        entries[0].Save(writer);
                    }
                }
                // After the last level a single 255 byte marks the end. Because sendlevel then
                // stays at LEVEL_COUNT, this branch runs only once, and that final packet is sent
                // ReliableInOrder instead of Reliable. Level numbers share this byte, so
                // LevelStore.LEVEL_COUNT must stay below 255.
                if (sendlevel >= LevelStore.LEVEL_COUNT)
                {
                    writer.Write((byte)255);
                    options = SendDataOptions.ReliableInOrder;
                }
                // Paces sending by size at about one tick per 100 bytes, rounded: 16,384 bytes
                // waits 164 ticks, and an empty writer waits 0.
                senddelay = (writer.Length + 50) / 100;
                if (writer.Length > 0)
                    session.LocalGamers[0].SendData(writer, options, session.RemoteGamers[0]);
            }
            else
                senddelay--;

            if (session.LocalGamers[0].IsDataAvailable)
            {
                NetworkGamer sender;
                session.LocalGamers[0].ReceiveData(reader, out sender);
                while (reader.Position < reader.Length)
                {
                    // A level byte of 255 is the peer's end marker and carries no payload.
                    int level = reader.ReadByte();
                    if (level == 255)
                    {
                        session.LocalGamers[0].IsReady = true;
                        continue;
                    }
                    Difficulty diff = (Difficulty)reader.ReadByte();
                    // The entry is read before the checks below, so a rejected record is still
                    // consumed and the next record stays aligned.
                    LevelTimes.Entry entry = new LevelTimes.Entry(reader);
                    if (level >= LevelStore.LEVEL_COUNT)
                        continue;
                    if (diff != Difficulty.Easy && diff != Difficulty.Medium && diff != Difficulty.Hard)
                        continue;
                    LevelTimes.New(level, diff, entry);
                }
            }
        }

        static bool GetNextEntry()
        {
            // Advances to the next entry, rolling to Medium, then Hard, then the next level's Easy
            // whenever the index passes the count; the while loop skips empty lists. For example,
            // Easy with 2 entries, Medium with 0 and Hard with 1 visits Easy 0, Easy 1, then Hard
            // 0. It returns false once every level is done.
            sendentry++;
            while (sendentry >= LevelTimes.GetCount(sendlevel, senddifficulty, LevelTimes.Filter.Everyone))
            {
                sendentry = 0;
                if (senddifficulty == Difficulty.Easy)
                    senddifficulty = Difficulty.Medium;
                else if (senddifficulty == Difficulty.Medium)
                    senddifficulty = Difficulty.Hard;
                else if (senddifficulty == Difficulty.Hard)
                {
                    senddifficulty = Difficulty.Easy;
                    sendlevel++;
                    if (sendlevel == LevelStore.LEVEL_COUNT)
                        return false;
                }
            }
            return true;
        }

        #region Async Session I/O methods
        /// <summary>
        /// Each wrapper turns an exception into false with a null result, so callers branch on the
        /// return value instead of catching.
        /// </summary>
        static bool BeginCreate(out IAsyncResult result)
        {
            try
            {
                // Allows up to 2 gamers, 1 of them local.
                result = NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch, 1, 2, null, null);
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }
        static bool EndCreate(IAsyncResult result, out NetworkSession session)
        {
            try
            {
                session = NetworkSession.EndCreate(result);
                return true;
            }
            catch (Exception)
            {
                session = null;
                return false;
            }
        }
        static bool BeginFind(out IAsyncResult result)
        {
            try
            {
                // Searches for PlayerMatch sessions with 1 local gamer and no search properties.
                result = NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, 1, null, null, null);
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }
        static bool EndFind(IAsyncResult result, out AvailableNetworkSessionCollection sessions)
        {
            try
            {
                sessions = NetworkSession.EndFind(result);
                return true;
            }
            catch (Exception)
            {
                sessions = null;
                return false;
            }
        }
        static bool BeginJoin(AvailableNetworkSession session, out IAsyncResult result)
        {
            try
            {
                result = NetworkSession.BeginJoin(session, null, null);
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }
        static bool EndJoin(IAsyncResult result, out NetworkSession session)
        {
            try
            {
                session = NetworkSession.EndJoin(result);
                return true;
            }
            catch (Exception)
            {
                session = null;
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Shows the current state at the lower right and, when set, the last exception text and
        /// stack trace at the upper left.
        /// </summary>
        public static void Draw()
        {
            batch.Begin();
            Vector2 pos = new Vector2(Global.screenWidth * 0.90f, Global.screenHeight*0.8f);
            string msg = null;
            switch (state)
            {
                case State.Idle: msg = "Idle"; break;
                case State.Finding: msg = "Finding"; break;
                case State.Listening: msg = "Listening"; break;
                case State.Joining: msg = "Joining"; break;
                case State.Connected: msg = "Connected"; break;
            }
            TextMan.DrawDropText(ContentStore.gamefont, batch, msg, pos, Color.White, 0.3f, TextMan.DrawFlags.HorRight);
            if (networkerror != null)
            {
                pos = new Vector2(Global.screenWidth * 0.10f, Global.screenHeight*0.2f);
                TextMan.DrawDropText(ContentStore.gamefont, batch, networkerror, pos, Color.White, 0.2f, TextMan.DrawFlags.None);
            }
            batch.End();
        }
    }
}
