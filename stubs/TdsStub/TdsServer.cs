// Stand-in for Microsoft SQL Server: the TDS 7.4 protocol side (packets, pre-login, LOGIN7, SQL batch, RPC, tokens).
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TdsStub
{
    class TdsServer
    {
        private readonly ServerState state;

        public TdsServer(ServerState state)
        {
            this.state = state;
        }

        public void run(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on " + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new TdsConnection(client, state).run()) { IsBackground = true }.Start();
            }
        }
    }

    class TdsConnection
    {
        private const byte PRELOGIN = 0x12, LOGIN7 = 0x10, SQL_BATCH = 0x01, RPC = 0x03, ATTENTION = 0x06, REPLY = 0x04;
        private readonly TcpClient client;
        private readonly NetworkStream net;
        private readonly ServerState state;
        private Session session;
        private int packetSize = 4096;

        public TdsConnection(TcpClient client, ServerState state)
        {
            this.client = client;
            this.state = state;
            net = client.GetStream();
        }

        public void run()
        {
            try
            {
                byte type, status;
                byte[] msg;
                while ((msg = readMessage(out type, out status)) != null)
                {
                    if (type == PRELOGIN)
                        send(preLoginReply());
                    else if (type == LOGIN7)
                    {
                        if (!login(msg))
                            return;
                    }
                    else if (session != null && (type == SQL_BATCH || type == RPC))
                    {
                        if ((status & 0x08) != 0)
                            session.Db = session.LoginDb; // sp_reset_connection of a pooled connection
                        execute(type == RPC, msg);
                    }
                    else if (type == ATTENTION)
                        send(new Tokens().done(0x20, 0, 0));
                    else
                        return;
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("connection dropped: " + e); // a request it cannot read
            }
            finally
            {
                client.Close();
                if (session != null)
                    state.endSession(session);
            }
        }

        // A message: the packets up to the one with the end-of-message status bit
        private byte[] readMessage(out byte type, out byte status)
        {
            var body = new MemoryStream();
            type = status = 0;
            byte[] header = new byte[8];
            bool first = true;
            while (true)
            {
                if (!readFully(header, 8))
                    return null;
                if (first)
                {
                    type = header[0];
                    status = header[1];
                    first = false;
                }
                int length = (header[2] << 8) | header[3];
                byte[] data = new byte[length - 8];
                if (!readFully(data, data.Length))
                    return null;
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0)
                    return body.ToArray();
            }
        }

        private bool readFully(byte[] buf, int count)
        {
            for (int got = 0; got < count;)
            {
                int n = net.Read(buf, got, count - got);
                if (n <= 0)
                    return false;
                got += n;
            }
            return true;
        }

        // Sends a reply in packets of the negotiated size; the time it takes is an ASYNC_NETWORK_IO wait
        private void send(Tokens tokens)
        {
            byte[] data = tokens.toArray();
            var watch = Stopwatch.StartNew();
            int max = packetSize - 8, packetId = 1;
            for (int offset = 0; offset < data.Length || offset == 0; offset += max)
            {
                int n = Math.Min(max, data.Length - offset);
                bool last = offset + n >= data.Length;
                byte[] packet = new byte[n + 8];
                packet[0] = REPLY;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[5] = (byte)(session == null ? 0 : session.Spid);
                packet[6] = (byte)packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, n);
                net.Write(packet, 0, packet.Length);
                if (last)
                    break;
            }
            state.addWait("ASYNC_NETWORK_IO", watch);
        }

        private Tokens preLoginReply()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, MARS (off), terminator, then their data
            int[] v = state.versionParts();
            var t = new Tokens();
            int dataOffset = 4 * 5 + 1;
            byte[][] options = {
                new byte[] { (byte)v[0], (byte)v[1], (byte)(v[2] >> 8), (byte)v[2], 0, 0 },
                new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            for (int i = 0; i < options.Length; i++)
            {
                t.u8((byte)(i == 3 ? 4 : i)).u8((byte)(dataOffset >> 8)).u8((byte)dataOffset).u8(0).u8((byte)options[i].Length);
                dataOffset += options[i].Length;
            }
            t.u8(0xFF);
            foreach (byte[] o in options)
                t.bytes(o);
            return t;
        }

        private bool login(byte[] msg)
        {
            var watch = Stopwatch.StartNew();
            packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(msg, 8)));
            Func<int, string> field = i => Encoding.Unicode.GetString(msg, BitConverter.ToUInt16(msg, 36 + i * 4), BitConverter.ToUInt16(msg, 38 + i * 4) * 2);
            byte[] pwd = Encoding.Unicode.GetBytes(field(2));
            for (int i = 0; i < pwd.Length; i++)
            {
                int b = pwd[i] ^ 0xA5;
                pwd[i] = (byte)(((b << 4) | (b >> 4)) & 0xFF);
            }
            string user = field(1), database = field(8);
            var t = new Tokens();
            string error;
            session = state.login(user, Encoding.Unicode.GetString(pwd), field(0), field(3), database.Length == 0 ? "master" : database, out error);
            state.addWait("PREEMPTIVE_OS_AUTHENTICATIONOPS", watch);
            if (session == null)
            {
                t.message(0xAA, error.StartsWith("Cannot open") ? 4060 : 18456, 1, 14, error, state.Name).done(0x02, 0, 0);
                send(t);
                return false;
            }
            t.envChange(1, session.Db.Name, "master");
            t.u8(0xE3).u16(8).u8(7).u8(5).bytes(ServerState.Collation).u8(0);
            byte[] prog = Encoding.Unicode.GetBytes("Microsoft SQL Server");
            int[] v = state.versionParts();
            t.u8(0xAD).u16(1 + 4 + 1 + prog.Length + 4).u8(1).bytes(new byte[] { 0x74, 0, 0, 4 })
             .u8((byte)(prog.Length / 2)).bytes(prog).bytes(new byte[] { (byte)v[0], (byte)v[1], (byte)(v[2] >> 8), (byte)v[2] });
            t.envChange(4, packetSize.ToString(), "4096").done(0, 0, 0);
            send(t);
            return true;
        }

        private void execute(bool isRpc, byte[] msg)
        {
            var r = new Reader(msg);
            r.pos = BitConverter.ToInt32(msg, 0); // ALL_HEADERS
            string text;
            var parameters = new Dictionary<string, Value>(StringComparer.OrdinalIgnoreCase);
            if (!isRpc)
                text = Encoding.Unicode.GetString(msg, r.pos, msg.Length - r.pos);
            else
            {
                int nameLength = r.u16();
                string proc = nameLength == 0xFFFF ? "#" + r.u16() : r.str(nameLength);
                r.u16(); // option flags
                text = null;
                while (r.pos < msg.Length)
                {
                    string name = r.str(r.u8());
                    r.u8(); // status flags
                    Value value = r.typedValue();
                    if (text == null)
                        text = (string)value.V; // sp_executesql @stmt, then @params, then the parameters
                    else if (name.Length > 0 && !name.Equals("@params", StringComparison.OrdinalIgnoreCase))
                        parameters[name] = value;
                }
                if (proc != "#10" && !proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    send(new Tokens().message(0xAA, 2812, 62, 16, "Could not find stored procedure '" + proc + "'.", state.Name).done(0x02, 0, 0));
                    return;
                }
            }
            var t = new Tokens();
            new SqlEngine(state, session, parameters).runBatch(text, t, isRpc, msg.Length);
            if (isRpc)
                t.u8(0x79).i32(0).u8(0xFE).u16((ushort)(t.failed ? 2 : 0)).u16(0).u64(0);
            send(t);
        }
    }

    // A token stream being built (little-endian, as TDS writes everything but packet headers)
    class Tokens
    {
        private readonly MemoryStream s = new MemoryStream();
        public bool failed;

        public Tokens u8(byte b) { s.WriteByte(b); return this; }
        public Tokens bytes(byte[] b) { s.Write(b, 0, b.Length); return this; }
        public Tokens u16(int v) { return bytes(BitConverter.GetBytes((ushort)v)); }
        public Tokens i32(int v) { return bytes(BitConverter.GetBytes(v)); }
        public Tokens u64(long v) { return bytes(BitConverter.GetBytes(v)); }
        public int length { get { return (int)s.Length; } }
        public byte[] toArray() { return s.ToArray(); }

        public Tokens bVarChar(string v) { byte[] b = Encoding.Unicode.GetBytes(v); return u8((byte)(b.Length / 2)).bytes(b); }
        public Tokens usVarChar(string v) { byte[] b = Encoding.Unicode.GetBytes(v); return u16(b.Length / 2).bytes(b); }

        public Tokens envChange(byte type, string newValue, string oldValue)
        {
            return u8(0xE3).u16(1 + 2 + 2 * (newValue.Length + oldValue.Length)).u8(type).bVarChar(newValue).bVarChar(oldValue);
        }

        public Tokens done(int status, int curCmd, long rowCount)
        {
            return u8(0xFD).u16(status).u16(curCmd).u64(rowCount);
        }

        // ERROR (0xAA) or INFO (0xAB)
        public Tokens message(byte token, int number, byte state, byte severity, string text, string server)
        {
            int len = 4 + 1 + 1 + 2 + 2 * text.Length + 1 + 2 * server.Length + 1 + 4;
            return u8(token).u16(len).i32(number).u8(state).u8(severity).usVarChar(text).bVarChar(server).u8(0).i32(1);
        }

        public Tokens columns(List<Column> cols)
        {
            u8(0x81).u16(cols.Count);
            foreach (Column c in cols)
            {
                i32(0).u16(0x0001); // user type, flags: nullable
                SqlType t = c.Type;
                switch (t.K)
                {
                    case K.TinyInt: case K.SmallInt: case K.Int: case K.BigInt: u8(0x26).u8((byte)t.size()); break;
                    case K.Bit: u8(0x68).u8(1); break;
                    case K.Real: u8(0x6D).u8(4); break;
                    case K.Float: u8(0x6D).u8(8); break;
                    case K.Decimal: u8(0x6A).u8((byte)(t.size() + 1)).u8(t.P).u8(t.S); break;
                    case K.DateTime: u8(0x6F).u8(8); break;
                    case K.Guid: u8(0x24).u8(16); break;
                    case K.VarBinary: u8(0xA5).u16(t.Len); break;
                    default: u8((byte)(t.K == K.NChar ? 0xEF : 0xE7)).u16(t.Len * 2).bytes(ServerState.Collation); break;
                }
                bVarChar(c.Name);
            }
            return this;
        }

        public Tokens row(List<Column> cols, object[] values)
        {
            u8(0xD1);
            for (int i = 0; i < cols.Count; i++)
            {
                SqlType t = cols[i].Type;
                object v = values[i];
                bool isVar = t.K == K.NVarChar || t.K == K.NChar || t.K == K.VarBinary;
                if (v == null)
                {
                    if (isVar) u16(0xFFFF); else u8(0);
                    continue;
                }
                switch (t.K)
                {
                    case K.TinyInt: u8(1).u8((byte)(long)v); break;
                    case K.SmallInt: u8(2).u16((int)(long)v); break;
                    case K.Int: u8(4).i32((int)(long)v); break;
                    case K.BigInt: u8(8).u64((long)v); break;
                    case K.Bit: u8(1).u8((byte)((long)v != 0 ? 1 : 0)); break;
                    case K.Real: u8(4).bytes(BitConverter.GetBytes((float)(double)v)); break;
                    case K.Float: u8(8).bytes(BitConverter.GetBytes((double)v)); break;
                    case K.DateTime:
                        var dt = new SqlDateTime((DateTime)v);
                        u8(8).i32(dt.DayTicks).i32(dt.TimeTicks);
                        break;
                    case K.Guid: u8(16).bytes(((Guid)v).ToByteArray()); break;
                    case K.Decimal:
                        SqlDecimal d = SqlDecimal.ConvertToPrecScale(new SqlDecimal((decimal)v), t.P, t.S);
                        u8((byte)(t.size() + 1)).u8((byte)(d.IsPositive ? 1 : 0));
                        for (int k = 0; k < t.size() / 4; k++)
                            i32(d.Data[k]);
                        break;
                    case K.VarBinary: u16(((byte[])v).Length).bytes((byte[])v); break;
                    default:
                        string str = (string)v;
                        if (str.Length > t.Len) str = str.Substring(0, t.Len);
                        if (t.K == K.NChar) str = str.PadRight(t.Len);
                        byte[] chars = Encoding.Unicode.GetBytes(str);
                        u16(chars.Length).bytes(chars);
                        break;
                }
            }
            return this;
        }
    }

    // Reads the parts of a request: RPC names and typed parameter values
    class Reader
    {
        private readonly byte[] b;
        public int pos;

        public Reader(byte[] b) { this.b = b; }
        public int u8() { return b[pos++]; }
        public int u16() { pos += 2; return BitConverter.ToUInt16(b, pos - 2); }
        public int i32() { pos += 4; return BitConverter.ToInt32(b, pos - 4); }
        public long i64() { pos += 8; return BitConverter.ToInt64(b, pos - 8); }
        public string str(int chars) { pos += chars * 2; return Encoding.Unicode.GetString(b, pos - chars * 2, chars * 2); }
        private byte[] take(int n) { var r = new byte[n]; Buffer.BlockCopy(b, pos, r, 0, n); pos += n; return r; }

        // TYPE_INFO and value of an RPC parameter: the integer and character types the monitor's parameters have
        public Value typedValue()
        {
            int type = u8();
            switch (type)
            {
                case 0x26:
                    {
                        int size = u8(), n = u8();
                        long v = n == 1 ? u8() : n == 2 ? (short)u16() : n == 4 ? i32() : n == 8 ? i64() : 0;
                        SqlType t = size == 1 ? SqlType.TinyInt : size == 2 ? SqlType.SmallInt : size == 4 ? SqlType.Int : SqlType.BigInt;
                        return new Value(n == 0 ? null : (object)v, t);
                    }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: case 0x63: case 0x23:
                    {
                        bool isLong = type == 0x63 || type == 0x23, isBinary = type == 0xA5 || type == 0xAD;
                        int maxLen = isLong ? i32() : u16();
                        if (!isBinary) pos += 5; // collation
                        byte[] data;
                        if (maxLen == 0xFFFF && !isLong)
                        {
                            long total = i64();
                            var all = new MemoryStream();
                            for (int chunk; total != -1 && (chunk = i32()) > 0;)
                                all.Write(take(chunk), 0, chunk);
                            data = total == -1 ? null : all.ToArray();
                        }
                        else
                        {
                            int n = isLong ? i32() : u16();
                            data = (isLong ? n == -1 : n == 0xFFFF) ? null : take(n);
                        }
                        if (isBinary) return new Value(data, SqlType.varBinary(8000));
                        bool unicode = type == 0xE7 || type == 0xEF || type == 0x63;
                        string s = data == null ? null : unicode ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(28591).GetString(data);
                        return new Value(s, SqlType.nvarchar(4000));
                    }
                default:
                    throw new SqlError(8016, 16, "The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Parameter type 0x" + type.ToString("X2") + " is not supported.");
            }
        }
    }
}
