// Replacement for Microsoft.Xna.Framework.Net (Xbox LIVE sessions), which MonoGame does not have:
// two-gamer sessions between copies of the game on this machine, over TCP on loopback (127.0.0.1).
// - A session is hosted by the first signed-in gamer and listens on a free loopback port. While it is
//   open it is advertised by a file "<process id>.<port>.session" holding the host's gamertag, in the
//   folder named by the setting GROWINGPAINS_NET_DIR (default: growingpains-sessions in the temp folder).
// - Find lists the advertised sessions whose process still runs; Join connects to one. The Begin calls
//   run on the thread pool; End throws what the work threw (e.g. the host has gone).
// - On the link each message is a kind byte, a length and that many bytes: a hello with the sender's
//   gamertag, a packet of SendData, or a ready flag. A thread reads them; Update hands them over.
// Only the members the game calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType { Local, SystemLink, PlayerMatch, Ranked }

    public enum SendDataOptions { None, Reliable, InOrder, ReliableInOrder, Chat }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        public int Length { get { return (int)BaseStream.Length; } }

        /// <summary>
        /// The bytes written so far; the writer is then empty again.
        /// </summary>
        internal byte[] Take()
        {
            Flush();
            byte[] data = ((MemoryStream)BaseStream).ToArray();
            BaseStream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        public int Length { get { return (int)BaseStream.Length; } }

        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        internal void Fill(byte[] data)
        {
            BaseStream.SetLength(0);
            BaseStream.Write(data, 0, data.Length);
            BaseStream.Position = 0;
        }
    }

    public class NetworkGamer : Gamer
    {
        internal bool ready;

        internal NetworkGamer(string gamertag)
            : base(gamertag)
        {
        }

        public bool IsReady { get { return ready; } }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        readonly NetworkSession session;
        internal readonly Queue<byte[]> inbox = new Queue<byte[]>();

        internal LocalNetworkGamer(string gamertag, NetworkSession session)
            : base(gamertag)
        {
            this.session = session;
        }

        public new bool IsReady
        {
            get { return ready; }
            set
            {
                ready = value;
                session.SendReady();
            }
        }

        public bool IsDataAvailable { get { return inbox.Count > 0; } }

        public void EnableSendVoice(NetworkGamer remoteGamer, bool enable)
        {
        }

        /// <summary>
        /// The link is TCP, so every option arrives reliably and in order.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            session.Send(NetworkSession.DATA, data.Take());
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            byte[] packet = inbox.Dequeue();
            data.Fill(packet);
            sender = session.remote;
            return packet.Length;
        }
    }

    public class AvailableNetworkSession
    {
        internal int port;

        public string HostGamertag { get; internal set; }
    }

    public class AvailableNetworkSessionCollection : System.Collections.ObjectModel.ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list)
            : base(list)
        {
        }

        public void Dispose()
        {
        }
    }

    public class NetworkSession : IDisposable
    {
        internal const byte HELLO = 0, DATA = 1, READY = 2, LEFT = 3;

        readonly LocalNetworkGamer local;
        internal NetworkGamer remote;
        TcpListener listener;
        string advert;
        TcpClient link;
        readonly ConcurrentQueue<KeyValuePair<byte, byte[]>> incoming = new ConcurrentQueue<KeyValuePair<byte, byte[]>>();

        NetworkSession(string gamertag)
        {
            local = new LocalNetworkGamer(gamertag, this);
        }

        public IList<NetworkGamer> AllGamers { get { return remote == null ? new NetworkGamer[] { local } : new NetworkGamer[] { local, remote }; } }
        public IList<LocalNetworkGamer> LocalGamers { get { return new LocalNetworkGamer[] { local }; } }
        public IList<NetworkGamer> RemoteGamers { get { return remote == null ? new NetworkGamer[0] : new NetworkGamer[] { remote }; } }
        public bool IsEveryoneReady { get { return local.IsReady && (remote == null || remote.IsReady); } }

        static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("GROWINGPAINS_NET_DIR");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Path.GetTempPath(), "growingpains-sessions");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        static string SignedInGamertag()
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                return gamer.Gamertag;
            throw new InvalidOperationException("No gamer is signed in.");
        }

        static IAsyncResult Begin<T>(Func<T> work, AsyncCallback callback, object asyncState)
        {
            Task<T> task = Task.Factory.StartNew(state => work(), asyncState);
            if (callback != null)
                task.ContinueWith(t => callback(t));
            return task;
        }

        static T End<T>(IAsyncResult result)
        {
            return ((Task<T>)result).GetAwaiter().GetResult();
        }

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers, AsyncCallback callback, object asyncState)
        {
            string gamertag = SignedInGamertag();
            return Begin(() => Create(gamertag), callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers, object searchProperties, AsyncCallback callback, object asyncState)
        {
            SignedInGamertag();
            return Begin(Find, callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return End<AvailableNetworkSessionCollection>(result);
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            string gamertag = SignedInGamertag();
            return Begin(() => Join(availableSession, gamertag), callback, asyncState);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        static NetworkSession Create(string gamertag)
        {
            NetworkSession session = new NetworkSession(gamertag);
            session.listener = new TcpListener(IPAddress.Loopback, 0);
            session.listener.Start();
            int port = ((IPEndPoint)session.listener.LocalEndpoint).Port;
            session.advert = Path.Combine(Folder, Environment.ProcessId + "." + port + ".session");
            // Written whole under another name first, so Find never reads half a file.
            string temp = session.advert + ".new";
            File.WriteAllText(temp, gamertag);
            File.Move(temp, session.advert);
            return session;
        }

        static AvailableNetworkSessionCollection Find()
        {
            List<AvailableNetworkSession> list = new List<AvailableNetworkSession>();
            foreach (string file in Directory.GetFiles(Folder, "*.session"))
            {
                string[] parts = Path.GetFileName(file).Split('.');
                try
                {
                    Process.GetProcessById(int.Parse(parts[0])).Dispose();
                }
                catch (ArgumentException)
                {
                    // The copy that advertised it has ended without closing the session.
                    File.Delete(file);
                    continue;
                }
                try
                {
                    list.Add(new AvailableNetworkSession { port = int.Parse(parts[1]), HostGamertag = File.ReadAllText(file) });
                }
                catch (IOException)
                {
                    // Closed meanwhile.
                }
            }
            return new AvailableNetworkSessionCollection(list);
        }

        static NetworkSession Join(AvailableNetworkSession available, string gamertag)
        {
            NetworkSession session = new NetworkSession(gamertag);
            session.link = new TcpClient();
            try
            {
                session.link.Connect(IPAddress.Loopback, available.port);
                session.link.ReceiveTimeout = 10000;
                session.Greet();
                // A full session, or one that closes meanwhile, ends the link before its hello.
                BinaryReader reader = new BinaryReader(session.link.GetStream());
                session.remote = new NetworkGamer(Encoding.UTF8.GetString(Read(reader).Value));
                session.link.ReceiveTimeout = 0;
            }
            catch (Exception)
            {
                session.link.Close();
                throw;
            }
            session.StartReading();
            return session;
        }

        /// <summary>
        /// Accepts a gamer who joins, and hands over what the other gamer has sent.
        /// </summary>
        public void Update()
        {
            if (listener != null && listener.Pending())
            {
                TcpClient joiner = listener.AcceptTcpClient();
                if (link != null)
                    joiner.Close();
                else
                {
                    link = joiner;
                    Greet();
                    StartReading();
                }
            }

            KeyValuePair<byte, byte[]> message;
            while (incoming.TryDequeue(out message))
            {
                switch (message.Key)
                {
                    case HELLO:
                        remote = new NetworkGamer(Encoding.UTF8.GetString(message.Value)); break;
                    case DATA:
                        local.inbox.Enqueue(message.Value); break;
                    case READY:
                        remote.ready = message.Value[0] != 0; break;
                    case LEFT:
                        remote = null;
                        link.Close();
                        link = null;
                        break;
                }
            }
        }

        void Greet()
        {
            Send(HELLO, Encoding.UTF8.GetBytes(local.Gamertag));
            SendReady();
        }

        internal void SendReady()
        {
            Send(READY, new byte[] { (byte)(local.IsReady ? 1 : 0) });
        }

        internal void Send(byte kind, byte[] data)
        {
            if (link == null)
                return;
            MemoryStream message = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(message);
            writer.Write(kind);
            writer.Write(data.Length);
            writer.Write(data);
            link.GetStream().Write(message.ToArray());
        }

        static KeyValuePair<byte, byte[]> Read(BinaryReader reader)
        {
            byte kind = reader.ReadByte();
            int length = reader.ReadInt32();
            byte[] data = reader.ReadBytes(length);
            if (data.Length < length)
                throw new EndOfStreamException();
            return new KeyValuePair<byte, byte[]>(kind, data);
        }

        void StartReading()
        {
            BinaryReader reader = new BinaryReader(link.GetStream());
            Thread thread = new Thread(() =>
            {
                try
                {
                    while (true)
                        incoming.Enqueue(Read(reader));
                }
                catch (Exception)
                {
                    // The link has ended: the other gamer left, or this session was disposed.
                    incoming.Enqueue(new KeyValuePair<byte, byte[]>(LEFT, null));
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Leaves the session; a host stops advertising it.
        /// </summary>
        public void Dispose()
        {
            if (listener != null)
            {
                File.Delete(advert);
                listener.Stop();
                listener = null;
            }
            if (link != null)
            {
                link.Close();
                link = null;
            }
            remote = null;
        }
    }
}
