// Replacement for Microsoft.Xna.Framework.Net (Xbox LIVE sessions), which MonoGame does not have.
// Only the members the game calls. Sessions are not available yet: their calls throw
// NotSupportedException, which the game's Network class catches, so sharing stays idle.
// PacketWriter and PacketReader work.
using System;
using System.Collections.Generic;
using System.IO;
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
    }

    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(string gamertag)
            : base(gamertag)
        {
        }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        internal LocalNetworkGamer(string gamertag)
            : base(gamertag)
        {
        }

        public bool IsReady { get; set; }

        public bool IsDataAvailable { get { return false; } }

        public void EnableSendVoice(NetworkGamer remoteGamer, bool enable)
        {
        }

        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            throw new NotSupportedException();
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            throw new NotSupportedException();
        }
    }

    public class AvailableNetworkSession
    {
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
        NetworkSession()
        {
        }

        public IList<NetworkGamer> AllGamers { get { return new NetworkGamer[0]; } }
        public IList<LocalNetworkGamer> LocalGamers { get { return new LocalNetworkGamer[0]; } }
        public IList<NetworkGamer> RemoteGamers { get { return new NetworkGamer[0]; } }
        public bool IsEveryoneReady { get { return false; } }

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers, AsyncCallback callback, object asyncState)
        {
            throw new NotSupportedException();
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            throw new NotSupportedException();
        }

        public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers, object searchProperties, AsyncCallback callback, object asyncState)
        {
            throw new NotSupportedException();
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            throw new NotSupportedException();
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            throw new NotSupportedException();
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            throw new NotSupportedException();
        }

        public void Update()
        {
        }

        public void Dispose()
        {
        }
    }
}
