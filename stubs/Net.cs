// Stand-in for XNA's Microsoft.Xna.Framework.Net (System Link over loopback), with only the
// members the game calls. Xbox LIVE (PlayerMatch sessions, invites) is not rebuilt.
//
// Sessions run over TCP on 127.0.0.1 only. Every session (host or client) listens on the first
// free port of the range MOOXNA_NET_PORT .. MOOXNA_NET_PORT+31 (environment variable, default
// 31000), and Find probes that whole range. The topology is a star: clients talk only to the
// host, and the host relays. Every SendDataOptions value is delivered reliably and in order.
// Host migration: when the host's link drops, the remaining peers all pick the earliest-joined
// peer as the new host. It is already listening, and the others reconnect to its port.
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum SendDataOptions { None = 0, Reliable = 1, InOrder = 2, ReliableInOrder = 3 }

    /// <summary>
    /// Only two of XNA's session types exist here: Local and Ranked do not. Create, Find and Join
    /// accept SystemLink alone.
    /// </summary>
    public enum NetworkSessionType { SystemLink, PlayerMatch }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream()) { }
        public int Length { get { return (int)BaseStream.Length; } }
        public int Position { get { return (int)BaseStream.Position; } set { BaseStream.Position = value; } }

        internal void Fill(byte[] data)
        {
            MemoryStream ms = (MemoryStream)BaseStream;
            ms.SetLength(0);
            ms.Write(data, 0, data.Length);
            ms.Position = 0;
        }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream()) { }
        public int Length { get { return (int)BaseStream.Length; } }

        /// <summary>Returns everything written so far and leaves the writer empty.</summary>
        internal byte[] Take()
        {
            Flush();
            MemoryStream ms = (MemoryStream)BaseStream;
            byte[] data = ms.ToArray();
            ms.SetLength(0);
            ms.Position = 0;
            return data;
        }
    }

    public class NetworkSessionProperties
    {
        private readonly int?[] values = new int?[8];

        public int? this[int index] { get { return values[index]; } set { values[index] = value; } }

        internal void Write(BinaryWriter w)
        {
            foreach (int? v in values) { w.Write(v.HasValue); w.Write(v ?? 0); }
        }

        internal static NetworkSessionProperties Read(BinaryReader r)
        {
            NetworkSessionProperties p = new NetworkSessionProperties();
            for (int i = 0; i < 8; i++) { bool has = r.ReadBoolean(); int v = r.ReadInt32(); if (has) p.values[i] = v; }
            return p;
        }

        /// <summary>True when every slot set in the search holds the same value here.</summary>
        internal bool Matches(NetworkSessionProperties search)
        {
            for (int i = 0; i < 8 && search != null; i++)
            {
                if (search.values[i].HasValue && values[i] != search.values[i]) return false;
            }
            return true;
        }
    }

    /// <summary>Read-only gamer list. The session swaps in a new snapshot on every change, so any
    /// thread may enumerate it.</summary>
    public class GamerCollection<T> : IEnumerable<T> where T : NetworkGamer
    {
        private volatile List<T> items = new List<T>();
        public int Count { get { return items.Count; } }
        public T this[int index] { get { return items[index]; } }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        internal void Set(IEnumerable<T> gamers) { items = new List<T>(gamers); }
    }

    public class NetworkGamer : Gamer
    {
        internal readonly NetworkSession Session;
        internal readonly int PeerId;        // the machine (session link) this gamer plays on
        internal readonly bool Local;
        internal TimeSpan Rtt;

        internal NetworkGamer(NetworkSession session, string gamertag, int peerId, bool local)
        {
            Session = session;
            Gamertag = gamertag;
            PeerId = peerId;
            Local = local;
        }

        public bool IsLocal { get { return Local; } }
        public bool IsHost { get { return Session.Host == this; } }
        /// <summary>
        /// This is always false because no voice chat is carried. XNA reports whether the gamer is
        /// speaking.
        /// </summary>
        public bool IsTalking { get { return false; } }
        public TimeSpan RoundtripTime { get { return Rtt; } }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        private readonly ConcurrentQueue<KeyValuePair<NetworkGamer, byte[]>> inbox = new ConcurrentQueue<KeyValuePair<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session, string gamertag, int peerId) : base(session, gamertag, peerId, true) { }

        public bool IsDataAvailable { get { return !inbox.IsEmpty; } }

        /// <summary>Puts the next packet into data at Position 0 and returns its length. Returns 0
        /// and a null sender when nothing is queued.</summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            if (data == null) throw new ArgumentNullException("data");
            KeyValuePair<NetworkGamer, byte[]> packet;
            if (!inbox.TryDequeue(out packet)) packet = new KeyValuePair<NetworkGamer, byte[]>(null, new byte[0]);
            data.Fill(packet.Value);
            sender = packet.Key;
            return packet.Value.Length;
        }

        /// <summary>Sends to every gamer in the session, this one included.</summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            SendData(data, options, null);
        }

        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            if (data == null) throw new ArgumentNullException("data");
            Session.Send(this, data.Take(), recipient);
        }

        internal void Deliver(NetworkGamer sender, byte[] data)
        {
            inbox.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(sender, data));
        }
    }

    public class AvailableNetworkSession
    {
        internal int Port;
        internal long SessionId;
        internal NetworkSessionProperties Properties;
        internal List<string> LocalTags;     // the gamers given to Find; Join brings them in
        public string HostGamertag { get; internal set; }
        public int CurrentGamerCount { get; internal set; }
        public int OpenPublicGamerSlots { get; internal set; }
    }

    public class AvailableNetworkSessionCollection : IEnumerable<AvailableNetworkSession>, IDisposable
    {
        private readonly List<AvailableNetworkSession> items;
        internal AvailableNetworkSessionCollection(List<AvailableNetworkSession> found) { items = found; }
        public int Count { get { return items.Count; } }
        public AvailableNetworkSession this[int index] { get { return items[index]; } }
        public IEnumerator<AvailableNetworkSession> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public void Dispose() { }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        internal GamerLeftEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class HostChangedEventArgs : EventArgs
    {
        internal HostChangedEventArgs(NetworkGamer oldHost) { OldHost = oldHost; }
        public NetworkGamer OldHost { get; private set; }
    }

    public sealed class NetworkSession : IDisposable
    {
        // ---- settings and wire format ----
        private const int PortRange = 32;
        private const int MaxFrame = 1 << 20;
        private const int LinkTimeoutMs = 15000;     // nothing heard for this long: the link is dead
        private const int RejoinWindowMs = 5000;     // after a migration, how long peers get to reconnect
        private const byte MsgQuery = 1, MsgInfo = 2, MsgJoin = 3, MsgRejoin = 4, MsgWelcome = 5, MsgRefuse = 6,
            MsgRoster = 7, MsgData = 8, MsgPing = 9, MsgPong = 10, MsgRejoinFailed = 11;

        private static int BasePort
        {
            get
            {
                int port;
                string text = Environment.GetEnvironmentVariable("MOOXNA_NET_PORT");
                return int.TryParse(text, out port) && port > 0 && port + PortRange <= 65536 ? port : 31000;
            }
        }

        // ---- state: everything below is guarded by sync ----
        private readonly object sync = new object();
        private readonly ConcurrentQueue<KeyValuePair<Connection, byte[]>> incoming = new ConcurrentQueue<KeyValuePair<Connection, byte[]>>();
        private readonly List<Connection> conns = new List<Connection>();
        private List<Action> events = new List<Action>();          // raised by Update, outside the lock
        private SortedDictionary<int, Peer> peers = new SortedDictionary<int, Peer>();   // by join order
        private Peer me;
        private Connection hostConn;                                 // clients only: the link to the host
        private int hostPeerId;
        private volatile NetworkGamer hostGamer;
        private bool isHost, ended, disposed, rosterDirty, allowHostMigration;
        private long sessionId, rejoinDeadline, lastTick, bytesIn, bytesOut;
        private int maxGamers, privateSlots, nextPeerId = 1, rejoinGen, listenPort, rateIn, rateOut;
        private NetworkSessionProperties properties = new NetworkSessionProperties();
        private TcpListener listener;

        /// <summary>One machine in the session: its gamers, its listening port and, on the host,
        /// the link to it (null while a rejoin after a migration is awaited).</summary>
        private sealed class Peer
        {
            public int Id, Port;
            public Connection Conn;
            public List<NetworkGamer> Gamers = new List<NetworkGamer>();
        }

        private NetworkSession() { lastTick = Environment.TickCount64; }

        // ---- public surface ----

        /// <summary>Invites need Xbox LIVE, so this is never raised.</summary>
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted { add { } remove { } }

        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<HostChangedEventArgs> HostChanged;

        public GamerCollection<NetworkGamer> AllGamers { get; } = new GamerCollection<NetworkGamer>();
        public GamerCollection<NetworkGamer> RemoteGamers { get; } = new GamerCollection<NetworkGamer>();
        public GamerCollection<LocalNetworkGamer> LocalGamers { get; } = new GamerCollection<LocalNetworkGamer>();
        public NetworkGamer Host { get { return hostGamer; } }
        public int BytesPerSecondReceived { get { return rateIn; } }
        public int BytesPerSecondSent { get { return rateOut; } }
        public bool AllowJoinInProgress { get; set; }               // stored only: there is no lobby state

        /// <summary>The host's value counts; clients get it with the roster.</summary>
        public bool AllowHostMigration
        {
            get { lock (sync) return allowHostMigration; }
            set { lock (sync) { allowHostMigration = value; rosterDirty = true; } }
        }

        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            List<string> tags = LocalTags(localGamers);
            if (maxGamers < 2 || maxGamers > 31) throw new ArgumentOutOfRangeException("maxGamers", "maxGamers must be 2 to 31.");
            if (privateGamerSlots < 0 || privateGamerSlots > maxGamers) throw new ArgumentOutOfRangeException("privateGamerSlots");
            if (tags.Count > maxGamers) throw new ArgumentException("More local gamers than maxGamers.");
            CheckSystemLink(sessionType);

            NetworkSession s = new NetworkSession();
            s.StartListening();
            lock (s.sync)
            {
                s.sessionId = BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0);
                s.maxGamers = maxGamers;
                s.privateSlots = privateGamerSlots;
                if (sessionProperties != null) s.properties = sessionProperties;
                s.isHost = true;
                s.hostPeerId = 0;
                s.me = s.AddPeer(0, s.listenPort, tags, null, true);
                s.Rebuild();
            }
            return s;
        }

        /// <summary>Probes every port of the range on 127.0.0.1. Keeps the hosts that match every
        /// set search property and have an open public slot.</summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType,
            IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties)
        {
            List<string> tags = LocalTags(localGamers);
            CheckSystemLink(sessionType);
            Task<AvailableNetworkSession>[] probes = new Task<AvailableNetworkSession>[PortRange];
            for (int i = 0; i < PortRange; i++) probes[i] = ProbeAsync(BasePort + i);
            try { Task.WaitAll(probes, 900); } catch (AggregateException) { }

            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            foreach (Task<AvailableNetworkSession> t in probes)
            {
                AvailableNetworkSession a = t.IsCompletedSuccessfully ? t.Result : null;
                if (a == null || a.OpenPublicGamerSlots <= 0 || !a.Properties.Matches(searchProperties)) continue;
                a.LocalTags = tags;
                found.Add(a);
            }
            return new AvailableNetworkSessionCollection(found);
        }

        /// <summary>Joins with the local gamers that were given to Find. Throws when the host is
        /// gone, the session is full or a gamertag is already in it.</summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            if (availableSession == null) throw new ArgumentNullException("availableSession");
            NetworkSession s = new NetworkSession();
            TcpClient client = null;
            try
            {
                byte[] body;
                try
                {
                    client = Connect(availableSession.Port, 1000);
                    s.StartListening();
                    NetworkStream stream = client.GetStream();
                    stream.Write(Frame(MsgJoin, w =>
                    {
                        w.Write(availableSession.SessionId);
                        w.Write(s.listenPort);
                        w.Write(availableSession.LocalTags.Count);
                        foreach (string tag in availableSession.LocalTags) w.Write(tag);
                    }));
                    do { body = ReadFrame(stream); } while (body[0] == MsgPing || body[0] == MsgPong);
                    client.ReceiveTimeout = 0;
                }
                catch (Exception e)
                {
                    throw new InvalidOperationException("Could not join the session: the host is gone or did not answer.", e);
                }
                BinaryReader r = Body(body);
                // A refusal surfaces as an InvalidOperationException that carries the host's
                // reason text. XNA throws a NetworkSessionJoinException with a join error code
                // instead.
                if (body[0] != MsgWelcome) throw new InvalidOperationException("Join refused: " + (body[0] == MsgRefuse ? r.ReadString() : "bad reply"));
                lock (s.sync)
                {
                    s.me = s.AddPeer(r.ReadInt32(), s.listenPort, availableSession.LocalTags, null, true);
                    s.ApplyRoster(r);
                    s.hostConn = new Connection(s, client);
                    s.conns.Add(s.hostConn);
                    s.hostConn.Start();
                }
                return s;
            }
            catch
            {
                if (client != null && s.hostConn == null) client.Close();
                s.Dispose();
                throw;
            }
        }

        public static NetworkSession JoinInvited(int maxLocalGamers)
        {
            throw new InvalidOperationException("There is no accepted invite: invites need Xbox LIVE.");
        }

        /// <summary>Handles what arrived (the host relays), does the once-a-second work (ping,
        /// byte rates, timeouts), then raises the queued events outside the lock.</summary>
        public void Update()
        {
            List<Action> fire;
            lock (sync)
            {
                if (disposed) return;
                KeyValuePair<Connection, byte[]> item;
                while (incoming.TryDequeue(out item))
                {
                    try { Handle(item.Key, item.Value); }
                    catch (Exception) { if (item.Key != null) item.Key.Close(); }   // malformed frame: drop that link
                }
                long now = Environment.TickCount64;
                if (isHost && rejoinDeadline != 0 && now > rejoinDeadline)
                {
                    rejoinDeadline = 0;
                    foreach (Peer p in peers.Values.Where(p => p != me && p.Conn == null).ToList()) RemovePeer(p);
                }
                if (now - lastTick >= 1000) Tick(now);
                if (isHost && rosterDirty)
                {
                    rosterDirty = false;
                    byte[] roster = Frame(MsgRoster, WriteRoster);
                    foreach (Peer p in peers.Values) if (p.Conn != null) p.Conn.Send(roster);
                }
                fire = events;
                events = new List<Action>();
            }
            foreach (Action a in fire) a();
        }

        /// <summary>Leaves the session. The links close, and peers see that as this machine leaving.</summary>
        public void Dispose()
        {
            lock (sync)
            {
                if (disposed) return;
                disposed = true;
                if (listener != null) listener.Stop();
                foreach (Connection c in conns) c.Close();
                conns.Clear();
            }
        }

        // ---- sending (any thread) ----

        internal void Send(LocalNetworkGamer sender, byte[] data, NetworkGamer recipient)
        {
            lock (sync)
            {
                if (disposed) throw new ObjectDisposedException("NetworkSession");
                if (recipient != null && recipient.Local)
                {
                    if (recipient.Session == this) ((LocalNetworkGamer)recipient).Deliver(sender, data);
                    return;
                }
                byte[] frame = Frame(MsgData, w =>
                {
                    w.Write(sender.Gamertag);
                    w.Write(recipient == null ? "" : recipient.Gamertag);
                    w.Write(data.Length);
                    w.Write(data);
                });
                if (recipient == null) foreach (LocalNetworkGamer g in me.Gamers) g.Deliver(sender, data);
                Peer p;
                if (!isHost) { if (hostConn != null) hostConn.Send(frame); }
                else if (recipient == null) { foreach (Peer q in peers.Values) if (q.Conn != null) q.Conn.Send(frame); }
                else if (peers.TryGetValue(recipient.PeerId, out p) && p.Conn != null) p.Conn.Send(frame);
            }
        }

        // ---- handling frames (in Update, or on a reader thread for Join/Rejoin; always under sync) ----

        /// <summary>Join and Rejoin are answered at once on the reader thread, so joining does not
        /// wait for the host's next Update. Their events still fire from Update.</summary>
        private void HandleNow(Connection conn, byte[] body)
        {
            lock (sync)
            {
                if (disposed) { conn.Close(); return; }
                try { Handle(conn, body); } catch (Exception) { conn.Close(); }
            }
        }

        private void Handle(Connection conn, byte[] body)
        {
            if (body == null) { LinkLost(conn); return; }
            BinaryReader r = Body(body);
            switch (body[0])
            {
                case MsgJoin: AcceptJoin(conn, r); break;
                case MsgRejoin: AcceptRejoin(conn, r); break;
                case MsgData: if (isHost ? conn.PeerId >= 0 : conn == hostConn) HandleData(conn, r, body); break;
                case MsgRoster: if (conn == hostConn) ApplyRoster(r); break;
                case MsgWelcome:
                    // A reconnect to the new host has finished (see StartRejoin).
                    if (!isHost && hostConn == null && conn.Gen == rejoinGen && conn.PeerId == hostPeerId)
                    {
                        hostConn = conn;
                        r.ReadInt32();
                        ApplyRoster(r);
                    }
                    else conn.Close();
                    break;
                case MsgRejoinFailed:
                    int id = r.ReadInt32(), gen = r.ReadInt32();
                    Peer gone;
                    if (gen == rejoinGen && !isHost && hostConn == null && id == hostPeerId && peers.TryGetValue(id, out gone)) Migrate(gone);
                    break;
            }
        }

        private void AcceptJoin(Connection conn, BinaryReader r)
        {
            if (conn.PeerId >= 0) return;
            long sid = r.ReadInt64();
            int port = r.ReadInt32(), n = r.ReadInt32();
            List<string> tags = new List<string>();
            for (int i = 0; i < n; i++) tags.Add(r.ReadString());
            HashSet<string> present = new HashSet<string>(peers.Values.SelectMany(p => p.Gamers).Select(g => g.Gamertag));
            string refusal = null;
            if (!isHost || ended) refusal = "this machine is not hosting";
            else if (sid != sessionId) refusal = "the session no longer exists";
            else if (n < 1) refusal = "no gamers";
            else if (tags.Any(present.Contains) || tags.Distinct().Count() != n) refusal = "a gamertag is already in the session";
            else if (present.Count + n > maxGamers - privateSlots) refusal = "the session is full";
            if (refusal != null) { Refuse(conn, refusal); return; }

            Peer peer = AddPeer(nextPeerId++, port, tags, conn, false);
            conn.PeerId = peer.Id;
            conn.Send(Frame(MsgWelcome, w => { w.Write(peer.Id); WriteRoster(w); }));
            rosterDirty = true;
            Rebuild();
        }

        private void AcceptRejoin(Connection conn, BinaryReader r)
        {
            if (conn.PeerId >= 0) return;
            long sid = r.ReadInt64();
            int id = r.ReadInt32();
            Peer p;
            if (!isHost || ended || sid != sessionId || !peers.TryGetValue(id, out p) || p == me || p.Conn != null)
            {
                Refuse(conn, "not the host of that session");   // the rejoiner retries: this machine may not have noticed yet
                return;
            }
            p.Conn = conn;
            conn.PeerId = id;
            conn.Send(Frame(MsgWelcome, w => { w.Write(id); WriteRoster(w); }));
            rosterDirty = true;
        }

        private static void Refuse(Connection conn, string reason)
        {
            conn.Send(Frame(MsgRefuse, w => w.Write(reason)));
            conn.Close();
        }

        /// <summary>Delivers to the local gamers it is for; the host also passes it on.</summary>
        private void HandleData(Connection conn, BinaryReader r, byte[] body)
        {
            string from = r.ReadString(), to = r.ReadString();
            byte[] data = r.ReadBytes(r.ReadInt32());
            NetworkGamer sender = FindGamer(from);
            if (sender == null || sender.Local) return;
            if (to.Length == 0)
            {
                foreach (LocalNetworkGamer g in me.Gamers) g.Deliver(sender, data);
                if (!isHost) return;
                byte[] frame = FrameOf(body);
                foreach (Peer p in peers.Values) if (p.Conn != null && p.Conn != conn) p.Conn.Send(frame);
                return;
            }
            NetworkGamer target = FindGamer(to);
            Peer owner;
            if (target == null) return;
            if (target.Local) ((LocalNetworkGamer)target).Deliver(sender, data);
            else if (isHost && peers.TryGetValue(target.PeerId, out owner) && owner.Conn != null && owner.Conn != conn) owner.Conn.Send(FrameOf(body));
        }

        private void LinkLost(Connection conn)
        {
            conns.Remove(conn);
            Peer p;
            if (isHost)
            {
                p = peers.Values.FirstOrDefault(x => x.Conn == conn);
                if (p != null) RemovePeer(p);
            }
            else if (conn == hostConn)
            {
                hostConn = null;
                if (!peers.TryGetValue(hostPeerId, out p)) return;
                if (allowHostMigration && !ended) Migrate(p);
                else
                {
                    // Without migration the session ends: every remote gamer leaves.
                    ended = true;
                    // XNA ends the session here and reports it through a SessionEnded event. This
                    // session has no such event: each remote gamer only raises GamerLeft on the
                    // next Update, and the object stays open until Dispose.
                    foreach (Peer q in peers.Values.Where(x => x != me).ToList()) RemovePeer(q);
                }
            }
        }

        /// <summary>The host 'old' is gone. The earliest-joined remaining peer (lowest id) hosts
        /// next; every peer works out the same answer from the same roster.</summary>
        private void Migrate(Peer old)
        {
            NetworkGamer oldHost = old.Gamers.Count > 0 ? old.Gamers[0] : hostGamer;
            peers.Remove(old.Id);
            Peer next = peers.Values.First();
            hostPeerId = next.Id;
            Rebuild();
            events.Add(() => { EventHandler<HostChangedEventArgs> h = HostChanged; if (h != null) h(this, new HostChangedEventArgs(oldHost)); });
            foreach (NetworkGamer g in old.Gamers) RaiseLeft(g);
            rejoinGen++;
            if (next == me)
            {
                isHost = true;
                nextPeerId = peers.Keys.Max() + 1;
                foreach (Peer p in peers.Values) p.Conn = null;
                rejoinDeadline = Environment.TickCount64 + RejoinWindowMs;
                rosterDirty = true;
            }
            else StartRejoin(next.Id, next.Port, rejoinGen);
        }

        /// <summary>Reconnects to the new host on a background thread. Reports back through the
        /// incoming queue: a Welcome on success, or RejoinFailed, and then the next peer in line
        /// is tried.</summary>
        private void StartRejoin(int peerId, int port, int gen)
        {
            long sid = sessionId;
            int myId = me.Id;
            Thread t = new Thread(() =>
            {
                long deadline = Environment.TickCount64 + RejoinWindowMs - 1000;
                while (Environment.TickCount64 < deadline)
                {
                    TcpClient client = null;
                    try
                    {
                        client = Connect(port, 500);
                        NetworkStream stream = client.GetStream();
                        stream.Write(Frame(MsgRejoin, w => { w.Write(sid); w.Write(myId); }));
                        byte[] body;
                        do { body = ReadFrame(stream); } while (body[0] == MsgPing || body[0] == MsgPong);
                        if (body[0] == MsgWelcome)
                        {
                            client.ReceiveTimeout = 0;
                            Connection conn = new Connection(this, client) { PeerId = peerId, Gen = gen };
                            lock (sync)
                            {
                                if (disposed) { client.Close(); return; }
                                conns.Add(conn);
                                incoming.Enqueue(new KeyValuePair<Connection, byte[]>(conn, body));
                            }
                            conn.Start();
                            return;
                        }
                    }
                    catch (Exception) { }
                    if (client != null) client.Close();
                    Thread.Sleep(100);
                }
                incoming.Enqueue(new KeyValuePair<Connection, byte[]>(null, Frame(MsgRejoinFailed, w => { w.Write(peerId); w.Write(gen); }).Skip(4).ToArray()));
            });
            t.IsBackground = true;
            t.Name = "NetworkSession rejoin";
            t.Start();
        }

        private void Tick(long now)
        {
            long elapsed = Math.Max(1, now - lastTick);
            lastTick = now;
            rateIn = (int)(Interlocked.Exchange(ref bytesIn, 0) * 1000 / elapsed);
            rateOut = (int)(Interlocked.Exchange(ref bytesOut, 0) * 1000 / elapsed);
            byte[] ping = Frame(MsgPing, w => w.Write(Stopwatch.GetTimestamp()));
            foreach (Connection c in conns)
            {
                if (now - Interlocked.Read(ref c.LastHeard) > LinkTimeoutMs) c.Close();
                else if (c == hostConn || (isHost && c.PeerId >= 0)) c.Send(ping);
            }
            foreach (Peer p in peers.Values)
            {
                // A client measures only its own link to the host, so every remote gamer it sees
                // gets that one round-trip time, and its own gamers get zero. The value is
                // refreshed once a second. XNA measures the time to each remote gamer's machine.
                Connection link = isHost ? p.Conn : hostConn;
                TimeSpan rtt = TimeSpan.FromMilliseconds(p == me || link == null ? 0 : link.RttMs);
                foreach (NetworkGamer g in p.Gamers) g.Rtt = rtt;
            }
        }

        // ---- roster ----

        private Peer AddPeer(int id, int port, List<string> tags, Connection conn, bool local)
        {
            Peer p = new Peer { Id = id, Port = port, Conn = conn };
            foreach (string tag in tags)
            {
                NetworkGamer g = local ? new LocalNetworkGamer(this, tag, id) : new NetworkGamer(this, tag, id, false);
                p.Gamers.Add(g);
            }
            peers[id] = p;
            return p;
        }

        private void RemovePeer(Peer p)
        {
            peers.Remove(p.Id);
            if (p.Conn != null) p.Conn.Close();
            foreach (NetworkGamer g in p.Gamers) RaiseLeft(g);
            if (isHost) rosterDirty = true;
            Rebuild();
        }

        private void RaiseLeft(NetworkGamer g)
        {
            events.Add(() => { EventHandler<GamerLeftEventArgs> h = GamerLeft; if (h != null) h(this, new GamerLeftEventArgs(g)); });
        }

        private void WriteRoster(BinaryWriter w)
        {
            w.Write(sessionId);
            w.Write(hostPeerId);
            w.Write(allowHostMigration);
            w.Write(maxGamers);
            w.Write(privateSlots);
            properties.Write(w);
            w.Write(peers.Count);
            foreach (Peer p in peers.Values)
            {
                w.Write(p.Id);
                w.Write(p.Port);
                w.Write(p.Gamers.Count);
                foreach (NetworkGamer g in p.Gamers) w.Write(g.Gamertag);
            }
        }

        /// <summary>Client side: takes over the host's roster. Existing gamer objects are kept, and
        /// the differences become joined, left and host-changed events.</summary>
        private void ApplyRoster(BinaryReader r)
        {
            sessionId = r.ReadInt64();
            int newHostId = r.ReadInt32();
            allowHostMigration = r.ReadBoolean();
            maxGamers = r.ReadInt32();
            privateSlots = r.ReadInt32();
            properties = NetworkSessionProperties.Read(r);
            Dictionary<string, NetworkGamer> old = peers.Values.Where(p => p != me).SelectMany(p => p.Gamers).ToDictionary(g => g.Gamertag);
            SortedDictionary<int, Peer> fresh = new SortedDictionary<int, Peer>();
            fresh[me.Id] = me;
            int n = r.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                int id = r.ReadInt32(), port = r.ReadInt32(), count = r.ReadInt32();
                List<string> tags = new List<string>();
                for (int k = 0; k < count; k++) tags.Add(r.ReadString());
                if (id == me.Id) continue;
                Peer p = new Peer { Id = id, Port = port };
                foreach (string tag in tags)
                {
                    NetworkGamer g;
                    if (old.TryGetValue(tag, out g) && g.PeerId == id) old.Remove(tag);
                    else g = new NetworkGamer(this, tag, id, false);
                    p.Gamers.Add(g);
                }
                fresh[id] = p;
            }
            NetworkGamer oldHost = hostGamer;
            bool hostMoved = oldHost != null && newHostId != hostPeerId && fresh.ContainsKey(newHostId);
            peers = fresh;
            hostPeerId = newHostId;
            Rebuild();
            if (hostMoved) events.Add(() => { EventHandler<HostChangedEventArgs> h = HostChanged; if (h != null) h(this, new HostChangedEventArgs(oldHost)); });
            foreach (NetworkGamer g in old.Values) RaiseLeft(g);
        }

        private void Rebuild()
        {
            List<NetworkGamer> all = peers.Values.SelectMany(p => p.Gamers).ToList();
            AllGamers.Set(all);
            RemoteGamers.Set(all.Where(g => !g.Local));
            LocalGamers.Set(me.Gamers.Cast<LocalNetworkGamer>());
            Peer host;
            if (peers.TryGetValue(hostPeerId, out host) && host.Gamers.Count > 0) hostGamer = host.Gamers[0];
        }

        private NetworkGamer FindGamer(string tag)
        {
            foreach (Peer p in peers.Values)
            {
                foreach (NetworkGamer g in p.Gamers) if (g.Gamertag == tag) return g;
            }
            return null;
        }

        /// <summary>The answer to a Find probe; built on the link's reader thread.</summary>
        private byte[] InfoFrame()
        {
            lock (sync)
            {
                return Frame(MsgInfo, w =>
                {
                    bool hosting = isHost && !disposed && !ended && hostGamer != null;
                    w.Write(hosting);
                    if (!hosting) return;
                    int count = peers.Values.Sum(p => p.Gamers.Count);
                    w.Write(sessionId);
                    w.Write(hostGamer.Gamertag);
                    w.Write(count);
                    w.Write(Math.Max(0, maxGamers - privateSlots - count));
                    properties.Write(w);
                });
            }
        }

        // ---- sockets ----

        private void StartListening()
        {
            int basePort = BasePort;
            for (int i = 0; i < PortRange && listener == null; i++)
            {
                TcpListener l = new TcpListener(IPAddress.Loopback, basePort + i);
                try
                {
                    if (OperatingSystem.IsWindows()) l.ExclusiveAddressUse = true;
                    l.Start();
                    listener = l;
                    listenPort = basePort + i;
                }
                catch (SocketException) { }
            }
            if (listener == null) throw new InvalidOperationException("No free port in " + basePort + ".." + (basePort + PortRange - 1) + " (see MOOXNA_NET_PORT).");
            TcpListener mine = listener;
            Thread t = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = mine.AcceptTcpClient(); } catch (Exception) { return; }
                    Connection conn = new Connection(this, client);
                    lock (sync)
                    {
                        if (disposed) { client.Close(); return; }
                        conns.Add(conn);
                    }
                    conn.Start();
                }
            });
            t.IsBackground = true;
            t.Name = "NetworkSession listener";
            t.Start();
        }

        private static TcpClient Connect(int port, int timeoutMs)
        {
            TcpClient client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(IPAddress.Loopback, port).Wait(timeoutMs)) throw new TimeoutException("No answer on port " + port + ".");
                client.NoDelay = true;
                client.ReceiveTimeout = 3000;
                return client;
            }
            catch (AggregateException e)
            {
                client.Close();
                throw e.InnerException;
            }
            catch
            {
                client.Close();
                throw;
            }
        }

        private static async Task<AvailableNetworkSession> ProbeAsync(int port)
        {
            using (CancellationTokenSource cts = new CancellationTokenSource(600))
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    await client.ConnectAsync(IPAddress.Loopback, port, cts.Token).ConfigureAwait(false);
                    NetworkStream stream = client.GetStream();
                    await stream.WriteAsync(Frame(MsgQuery, null), cts.Token).ConfigureAwait(false);
                    byte[] header = new byte[4];
                    await stream.ReadExactlyAsync(header, cts.Token).ConfigureAwait(false);
                    int length = BinaryPrimitives.ReadInt32LittleEndian(header);
                    if (length < 2 || length > MaxFrame) return null;
                    byte[] body = new byte[length];
                    await stream.ReadExactlyAsync(body, cts.Token).ConfigureAwait(false);
                    BinaryReader r = Body(body);
                    if (body[0] != MsgInfo || !r.ReadBoolean()) return null;
                    AvailableNetworkSession a = new AvailableNetworkSession { Port = port, SessionId = r.ReadInt64() };
                    a.HostGamertag = r.ReadString();
                    a.CurrentGamerCount = r.ReadInt32();
                    a.OpenPublicGamerSlots = r.ReadInt32();
                    a.Properties = NetworkSessionProperties.Read(r);
                    return a;
                }
                catch (Exception) { return null; }
            }
        }

        /// <summary>A frame is a little-endian int32 length, then the body: a type byte and the payload.</summary>
        private static byte[] Frame(byte type, Action<BinaryWriter> payload)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(0);
            w.Write(type);
            if (payload != null) payload(w);
            w.Flush();
            byte[] frame = ms.ToArray();
            BinaryPrimitives.WriteInt32LittleEndian(frame, frame.Length - 4);
            return frame;
        }

        private static byte[] FrameOf(byte[] body)
        {
            byte[] frame = new byte[body.Length + 4];
            BinaryPrimitives.WriteInt32LittleEndian(frame, body.Length);
            Buffer.BlockCopy(body, 0, frame, 4, body.Length);
            return frame;
        }

        private static byte[] ReadFrame(Stream stream)
        {
            byte[] header = new byte[4];
            stream.ReadExactly(header);
            int length = BinaryPrimitives.ReadInt32LittleEndian(header);
            if (length < 1 || length > MaxFrame) throw new IOException("Bad frame length " + length + ".");
            byte[] body = new byte[length];
            stream.ReadExactly(body);
            return body;
        }

        /// <summary>A reader over a frame body, placed after the type byte.</summary>
        private static BinaryReader Body(byte[] body)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(body));
            r.ReadByte();
            return r;
        }

        private static List<string> LocalTags(IEnumerable<SignedInGamer> localGamers)
        {
            if (localGamers == null) throw new ArgumentNullException("localGamers");
            List<string> tags = new List<string>();
            foreach (SignedInGamer g in localGamers)
            {
                if (g == null || string.IsNullOrEmpty(g.Gamertag)) throw new ArgumentException("A local gamer is not signed in.", "localGamers");
                tags.Add(g.Gamertag);
            }
            if (tags.Count < 1 || tags.Count > 4 || tags.Distinct().Count() != tags.Count)
                throw new ArgumentException("One to four different local gamers are needed.", "localGamers");
            return tags;
        }

        private static void CheckSystemLink(NetworkSessionType sessionType)
        {
            if (sessionType != NetworkSessionType.SystemLink) throw new NotSupportedException("Xbox LIVE sessions are not available; use System Link.");
        }

        /// <summary>One TCP link. A reader thread answers pings and Find probes itself and queues
        /// the rest for Update. A writer thread drains an outbox, so sending never blocks.</summary>
        private sealed class Connection
        {
            private readonly NetworkSession session;
            private readonly TcpClient client;
            private readonly BlockingCollection<byte[]> outbox = new BlockingCollection<byte[]>();
            public int PeerId = -1, Gen;
            public volatile float RttMs;
            public long LastHeard = Environment.TickCount64;

            public Connection(NetworkSession session, TcpClient client)
            {
                this.session = session;
                this.client = client;
                client.NoDelay = true;
            }

            public void Start()
            {
                new Thread(ReadLoop) { IsBackground = true, Name = "NetworkSession reader" }.Start();
                new Thread(WriteLoop) { IsBackground = true, Name = "NetworkSession writer" }.Start();
            }

            public void Send(byte[] frame)
            {
                try { outbox.Add(frame); } catch (InvalidOperationException) { }   // already closing
            }

            /// <summary>Frames already queued still go out; then the socket closes.</summary>
            public void Close()
            {
                try { outbox.CompleteAdding(); } catch (ObjectDisposedException) { }
            }

            private void WriteLoop()
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    foreach (byte[] frame in outbox.GetConsumingEnumerable())
                    {
                        stream.Write(frame, 0, frame.Length);
                        Interlocked.Add(ref session.bytesOut, frame.Length);
                    }
                }
                catch (Exception) { }
                Close();
                try { client.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
                client.Close();
            }

            private void ReadLoop()
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    while (true)
                    {
                        byte[] body = ReadFrame(stream);
                        Interlocked.Exchange(ref LastHeard, Environment.TickCount64);
                        Interlocked.Add(ref session.bytesIn, body.Length + 4);
                        byte type = body[0];
                        if (type == MsgPing) { body[0] = MsgPong; Send(FrameOf(body)); }
                        else if (type == MsgPong) RttMs = (float)((Stopwatch.GetTimestamp() - BitConverter.ToInt64(body, 1)) * 1000.0 / Stopwatch.Frequency);
                        else if (type == MsgQuery) Send(session.InfoFrame());
                        else if (type == MsgJoin || type == MsgRejoin) session.HandleNow(this, body);
                        else session.incoming.Enqueue(new KeyValuePair<Connection, byte[]>(this, body));
                    }
                }
                catch (Exception) { }
                Close();
                try { client.Close(); } catch (Exception) { }
                session.incoming.Enqueue(new KeyValuePair<Connection, byte[]>(this, null));
            }
        }
    }
}
