/*
 * Keeps a best-time table for every level at each of three difficulty values, where each table
 * holds at most one entry per gamertag with its fastest time and, optionally, an input recording.
 * Incoming results are only queued by New and become visible after FoldInNewEntries merges them.
 * Reads then lazily sort the table, drop surplus recordings and rebuild the friends view. Every
 * static entry point takes leveltimeslock before touching the shared levels grid. SaveInfo and
 * LoadInfo write and read all tables in one fixed level-then-difficulty order behind a version
 * number.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace GrowingPains
{
  static class LevelTimes
  {
    /// <summary>
    /// One leaderboard row: the player, the time, and a recording that may be null.
    /// </summary>
    public class Entry
    {
      public string gamertag;
      public TimeSpan time;
      public InputRecord recording;

      public Entry(string gamertag, TimeSpan time, InputRecord recording)
      {
        this.gamertag = gamertag;
        this.time = time;
        // Recordings of 32*1024 or more in Length are dropped, so the entry keeps its time but has
        // no replay.
        if (recording != null && recording.Length < 32*1024)
          this.recording = recording;
      }

      public Entry(BinaryReader reader)
      {
        Load(reader);
      }
      
      /// <summary>
      /// Stream layout is gamertag string, Int64 tick count, then a bool flag; the recording data
      /// follows only when the flag is true, and Load reads the fields back in this same order.
      /// </summary>
      public void Save(BinaryWriter writer)
      {
        writer.Write(gamertag);
        writer.Write(time.Ticks);
        if (recording != null)
        {
          writer.Write(true);
          recording.Save(writer);
        }
        else
          writer.Write(false);
      }

      void Load(BinaryReader reader)
      {
        gamertag = reader.ReadString();
        time = new TimeSpan(reader.ReadInt64());
        if (reader.ReadBoolean())
          recording = new InputRecord(reader);
      }
    }

    /// <summary>
    /// LoadInfo rejects a stream whose leading Int32 differs from this value.
    /// </summary>
    const int SAVE_GAME_VERSION = 0;

    public enum Filter { Everyone, Friends };

    /// <summary>
    /// Table for one level and difficulty, sorted by time when it is read.
    /// </summary>
    class Level
    {
      const int MAX_RECORDINGS = 20;
      
      List<Entry> entries;
      List<Entry> friends;
      /// <summary>
      /// Queued entries wait here until FoldInNewEntries merges them, so reads never see them
      /// before that call.
      /// </summary>
      List<Entry> newentries;
      /// <summary>
      /// False means entries may be out of order and friends may be stale; ProcessList rebuilds
      /// both and sets it back to true.
      /// </summary>
      bool processed;
      
      public Level()
      {
        entries = new List<Entry>();
        friends = new List<Entry>();
        newentries = new List<Entry>();        
      }
      
      TimeSpan RandomTime()
      {
        // Returns a tick count from this constant up to this constant plus 0x1fffffff - 1, as
        // Random.Next(n) excludes n.
        long val = 1610612733;
        val += Global.rnd.Next(0x1fffffff);
        return new TimeSpan(val);
      }
      
      string RandomName()
      {
        var sb = new StringBuilder();
        // Builds 1 to 3 space-separated words, each a capital letter followed by 4 to 9 lowercase
        // letters, for example "Qwerty Abcde".
        int size = 1 + Global.rnd.Next(3);
        for (int i = 0; i<size; i++)
        {
          sb.Append((char)('A' + Global.rnd.Next('Z'-'A'+1)));
          int length = 4 + Global.rnd.Next(6);
          for (int j=0; j<length; j++)
            sb.Append((char)('a' + Global.rnd.Next('z'-'a'+1)));
          if (i < size-1)
            sb.Append(" ");
        }
        return sb.ToString();
      }

      public void New(Entry newentry)
      {
        newentries.Add(newentry);
      }

      /// <summary>
      /// Returns true if any queued entry added a player or beat a stored time. The list is marked
      /// unprocessed even when nothing changed, so the next read sorts and trims again.
      /// </summary>
      public bool FoldInNewEntries()
      {
        bool changed = false;
        
        for (int i=0; i<newentries.Count; i++)
          if (InsertNewEntry(newentries[i]))
            changed = true;
        newentries.Clear();
        processed = false;
        ProcessList();
        return changed;
      }
      
      /// <summary>
      /// A new time replaces a stored one only when it is strictly smaller; an equal or slower time
      /// leaves the old time and recording in place. A gamertag not yet present is appended, and
      /// ProcessList sorts it later.
      /// </summary>
      bool InsertNewEntry(Entry newentry)
      {
        bool found = false;
        bool changed = false;
        for (int i=0; i<entries.Count; i++)
        {
          if (entries[i].gamertag == newentry.gamertag)
          {
            if (newentry.time < entries[i].time)
            {
              entries[i].time = newentry.time;
              entries[i].recording = newentry.recording;
              changed = true;
            }
            found = true;
          }
        }
        if (!found)
        {
          entries.Add(newentry);
          changed = true;
        }
        return changed;
      }

      public Entry[] GetList(int first, int count, Filter filter)
      {
        ProcessList();
        
        // The array always has count slots, and indexes outside the list stay null; e.g. first=-1,
        // count=4 over 2 entries gives [null, e0, e1, null].
        var ret = new Entry[count];
        
        for (int i=0; i<count; i++)
        {
          int index = first+i;
          if (filter == Filter.Everyone)
          {
            if (index >= 0 && index < entries.Count)
              ret[i] = entries[index];
          }
          else
          {
            if (index >= 0 && index < friends.Count)
              ret[i] = friends[index];
          }
        }
        return ret;
      }
      
      public int GetCount(Filter filter)
      {
        ProcessList();

        if (filter == Filter.Everyone)
          return entries.Count;
        else
          return friends.Count;
      }
      
      /// <summary>
      /// Returns the zero-based rank in the sorted view chosen by filter, or null when the gamertag
      /// is not in it.
      /// </summary>
      public int? Find(Filter filter, string gamertag)
      {
        ProcessList();
        
        if (filter == Filter.Everyone)
        {
          for (int i=0; i<entries.Count; i++)
            if (entries[i].gamertag == gamertag)
              return i;
        }
        else
        {
          for (int i=0; i<friends.Count; i++)
            if (friends[i].gamertag == gamertag)
              return i;
        }
        
        return null;
      }
      
      public void Save(BinaryWriter writer)
      {
        // Pending entries are merged first so queued times are written too; this also sorts the
        // list and trims recordings before they are saved.
        FoldInNewEntries();
        
        writer.Write(entries.Count);
        for (int i=0; i<entries.Count; i++)
          entries[i].Save(writer);
      }
      
      public void Load(BinaryReader reader)
      {
        entries.Clear();
        friends.Clear();
        newentries.Clear();
        // The friends list is left empty here and is rebuilt on the next read, because processed
        // is false.
        processed = false;
          
        int count = reader.ReadInt32();
        for (int i=0; i<count; i++)
          entries.Add(new Entry(reader));
      }
      
      void ProcessList()
      {
        if (!processed)
        {
          // Sorts by ascending time, so index 0 is the fastest. List.Sort is not stable, so
          // entries with equal times may swap places.
          entries.Sort(CompareEntries);
          TrimRecordings();
          GenerateFriendsList();
          
          processed = true;
        }
      }
      
      static int CompareEntries(Entry e0, Entry e1)
      {
        return e0.time.CompareTo(e1.time);
      }
      
      /// <summary>
      /// Entries at ranks 0 to 2 always keep their recordings. After that, a shared budget of 16
      /// goes first to friends in rank order and then to other players, and each entry past the
      /// budget loses its recording. The signed-in player's entry is skipped in the second pass.
      /// </summary>
      void TrimRecordings()
      {
        int count = 16;
        
        string selfgamertag = "";
        var signedingamer = Input.GetGamer();
        if (signedingamer != null)
          selfgamertag = signedingamer.Gamertag;
          
        // Example: with 10 friends ranked 3 or lower, they keep 10 recordings and 6 remain for
        // non-friends.
        for (int i = 3; i<entries.Count; i++)
        {
          if (Network.friends.ContainsKey(entries[i].gamertag))
          {
            if (count == 0)
              entries[i].recording = null;
            else
              count--;
          }
        }

        for (int i = 3; i<entries.Count; i++)
        {
          if (entries[i].gamertag != selfgamertag && !Network.friends.ContainsKey(entries[i].gamertag))
          {
            if (count == 0)
              entries[i].recording = null;
            else
              count--;
          }
        }
      }
      
      void GenerateFriendsList()
      {
        friends.Clear();
        var signedingamer = Input.GetGamer();
        // With no signed-in gamer the friends view stays empty, so Friends lookups return nothing.
        if (signedingamer == null)
          return;
          
        // Entries are visited in sorted order, so the friends view keeps the same ranking as the
        // full list.
        for (int i=0; i<entries.Count; i++)
        {
          if (entries[i].gamertag == signedingamer.Gamertag ||
              Network.friends.ContainsKey(entries[i].gamertag))
            friends.Add(entries[i]);
        }
      }
    }
    
    /// <summary>
    /// Indexed [level, difficulty value], with one Level per cell, created by Reset.
    /// </summary>
    static Level[,] levels;
    static object leveltimeslock;
    
    static LevelTimes()
    {
      leveltimeslock = new object();
      Reset();
    }
    
    public static void Reset()
    {
      lock (leveltimeslock)
      {
        // Replaces the whole grid, so all times and queued entries are discarded.
        levels = new Level[LevelStore.LEVEL_COUNT,3];
        for (int i=0; i<LevelStore.LEVEL_COUNT; i++)
          for (int j=0; j<3; j++)
          {
            levels[i,j] = new Level();
          }
      }
    }
    
    public static void New(int level, Difficulty difficulty, Entry newentry)
    {
      if (level >= LevelStore.LEVEL_COUNT)
        return;
      
      lock (leveltimeslock)
      {
        int diff = Global.DifficultyToValue(difficulty);
        levels[level, diff].New(newentry);
      }
    }
      
    public static bool FoldInNewEntries()
    {
      bool changed = false;
      for (int i=0; i<LevelStore.LEVEL_COUNT; i++)
      {
        for (int j=0; j<3; j++)
        {
          // The lock is taken per table, not for the whole loop, so other threads can run between
          // tables.
          lock (leveltimeslock)
          {
            if (levels[i, j].FoldInNewEntries())
              changed = true;
          }
        }
      }
      return changed;
    }
        
    public static Entry[] GetList(int level, Difficulty difficulty, Filter filter, int first, int count)
    {
      lock (leveltimeslock)
      {
        int diff = Global.DifficultyToValue(difficulty);
        return levels[level, diff].GetList(first, count, filter);
      }
    }

    public static int GetCount(int level, Difficulty difficulty, Filter filter)
    {
      lock (leveltimeslock)
      {
        int diff = Global.DifficultyToValue(difficulty);
        return levels[level, diff].GetCount(filter);
      }
    }
    
    public static int? Find(int level, Difficulty difficulty, Filter filter, string gamertag)
    {
      lock (leveltimeslock)
      {
        int diff = Global.DifficultyToValue(difficulty);
        return levels[level, diff].Find(filter, gamertag);
      }
    }
    
    public static void SaveInfo(BinaryWriter writer)
    {
      lock (leveltimeslock)
      {
        // The version goes first, then LEVEL_COUNT*3 tables in the same nested order LoadInfo
        // reads them.
        writer.Write(SAVE_GAME_VERSION);

        for (int i=0; i<LevelStore.LEVEL_COUNT; i++)
          for (int j=0; j<3; j++)
            levels[i, j].Save(writer);
      }
    }
    
    public static bool LoadInfo(BinaryReader reader)
    {
      lock (leveltimeslock)
      {      
        int save_game_version = reader.ReadInt32();
        // On a mismatch nothing is read further and the tables in memory are left as they were.
        if (save_game_version != SAVE_GAME_VERSION)
          return false;
        
        for (int i=0; i<LevelStore.LEVEL_COUNT; i++)
          for (int j=0; j<3; j++)
            levels[i, j].Load(reader);
            
        return true;
      }
    }
  }
}
