// Stands in for SQL Server: speaks TDS 7.4 on 127.0.0.1 to System.Data.SqlClient and runs the SQL on SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// A SQL Server on loopback: PRELOGIN without encryption, LOGIN7 with a SQL login, SQL batches, RPC and attention.
    /// </summary>
    public class TdsServer : IDisposable
    {
        /// <summary>
        /// Every text column is described with this collation and as nvarchar of 8000 bytes,
        /// whatever its type in the script, whereas SQL Server reports each column's own collation
        /// and declared length.
        /// </summary>
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        readonly SqlRewriter engine = new SqlRewriter();
        readonly string user, password;
        readonly int port;
        TcpListener listener;

        /// <summary>
        /// A server for the port (0 takes a free one) accepting the given SQL login, or any when user is null.
        /// </summary>
        public TdsServer(int port, string user, string password)
        {
            this.port = port;
            this.user = user;
            this.password = password;
        }

        public int Port
        {
            get { return listener == null ? port : ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void LoadScript(string path)
        {
            engine.LoadScript(File.ReadAllText(path));
        }

        /// <summary>
        /// Listens on 127.0.0.1 and serves each client on a background thread.
        /// </summary>
        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => new Connection(this, client).Run()) { IsBackground = true }.Start();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// One client: reads its messages and writes the answering token stream.
        /// </summary>
        class Connection
        {
            readonly TdsServer server;
            readonly TcpClient client;
            readonly NetworkStream net;
            readonly MemoryStream buf = new MemoryStream();
            readonly BinaryWriter w;
            readonly Session session = new Session();
            int packetSize = 4096;

            public Connection(TdsServer server, TcpClient client)
            {
                this.server = server;
                this.client = client;
                net = client.GetStream();
                w = new BinaryWriter(buf);
            }

            public void Run()
            {
                using (client)
                {
                    try
                    {
                        byte type;
                        byte[] m;
                        while ((m = Receive(out type)) != null)
                        {
                            bool refused = false;
                            if (type == 0x12) PreLogin();
                            else if (type == 0x10) refused = !Login(m);
                            else if (type == 0x01) Batch(m);
                            else if (type == 0x03) Rpc(m);
                            else Done(0xFD, type == 0x06 ? 0x20 : 0, 0, 0);
                            Send();
                            if (refused) return;
                        }
                    }
                    catch (IOException)
                    {
                    }
                }
            }

            /// <summary>
            /// Reads one message; a pooled connection's reset flag ends its SET FMTONLY ON, as on SQL Server.
            /// </summary>
            byte[] Receive(out byte type)
            {
                var msg = new MemoryStream();
                type = 0;
                while (true)
                {
                    byte[] h = Read(8);
                    if (h == null) return null;
                    type = h[0];
                    // A reset request clears only FmtOnly here, whereas SQL Server's connection
                    // reset also restores the session's other SET options and drops its temporary
                    // tables.
                    if ((h[1] & 0x18) != 0) session.FmtOnly = false;
                    byte[] body = Read((h[2] << 8 | h[3]) - 8);
                    if (body == null) return null;
                    msg.Write(body, 0, body.Length);
                    if ((h[1] & 1) != 0) return msg.ToArray();
                }
            }

            byte[] Read(int n)
            {
                var b = new byte[n];
                for (int o = 0, k; o < n; o += k)
                    if ((k = net.Read(b, o, n - o)) <= 0) return null;
                return b;
            }

            /// <summary>
            /// Sends the tokens written so far as one tabular-result message cut into packets.
            /// </summary>
            void Send()
            {
                byte[] data = buf.ToArray();
                buf.SetLength(0);
                int id = 1;
                for (int o = 0; o < data.Length || o == 0; o += packetSize - 8)
                {
                    int n = Math.Min(packetSize - 8, data.Length - o);
                    net.Write(new byte[] { 4, (byte)(o + n >= data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id++, 0 }, 0, 8);
                    net.Write(data, o, n);
                }
            }

            /// <summary>
            /// PRELOGIN answer: version 15.0, encryption not supported, no instance, no MARS.
            /// </summary>
            void PreLogin()
            {
                byte[] ids = { 0, 1, 2, 4 };
                // The answer always reports version 15.0 and encryption not supported, whatever
                // the client's PRELOGIN asks, whereas SQL Server can negotiate TLS for the login
                // or the whole connection.
                byte[][] values = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
                int offset = ids.Length * 5 + 1;
                for (int i = 0; i < ids.Length; i++)
                {
                    w.Write(ids[i]);
                    w.Write(new[] { (byte)(offset >> 8), (byte)offset, (byte)0, (byte)values[i].Length });
                    offset += values[i].Length;
                }
                w.Write((byte)0xFF);
                foreach (byte[] v in values) w.Write(v);
            }

            /// <summary>
            /// LOGIN7: checks the SQL login, then LOGINACK with the database and packet size; false when refused.
            /// </summary>
            bool Login(byte[] m)
            {
                Func<int, byte[]> field = at => m.Skip(BitConverter.ToUInt16(m, at)).Take(BitConverter.ToUInt16(m, at + 2) * 2).ToArray();
                string name = Encoding.Unicode.GetString(field(40));
                string pass = Encoding.Unicode.GetString(field(44).Select(b => (byte)((b ^ 0xA5) << 4 | (b ^ 0xA5) >> 4)).ToArray());
                string database = Encoding.Unicode.GetString(field(68));
                // Integrated-security logins are always refused here, whereas SQL Server accepts
                // Windows authentication. The requested database is also taken without checking
                // that it exists, whereas SQL Server refuses the login for an unknown database
                // with error 4060.
                if ((m[25] & 0x80) != 0 || server.user != null && (!string.Equals(name, server.user, StringComparison.OrdinalIgnoreCase) || pass != server.password))
                {
                    Error((m[25] & 0x80) != 0 ? 18452 : 18456, 14, (m[25] & 0x80) != 0
                        ? "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication."
                        : "Login failed for user '" + name + "'.");
                    Done(0xFD, 2, 0, 0);
                    return false;
                }
                int size = BitConverter.ToInt32(m, 8);
                EnvChange(1, database.Length > 0 ? database : "master", "master");
                w.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
                w.Write(Collation);
                w.Write((byte)0);
                byte[] prog = Encoding.Unicode.GetBytes("Microsoft SQL Server");
                w.Write((byte)0xAD);
                w.Write((ushort)(10 + prog.Length));
                w.Write(new byte[] { 1, 0x74, 0, 0, 4, (byte)(prog.Length / 2) });
                w.Write(prog);
                w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
                EnvChange(4, size.ToString(CultureInfo.InvariantCulture), packetSize.ToString(CultureInfo.InvariantCulture));
                Done(0xFD, 0, 0, 0);
                packetSize = size;
                return true;
            }

            void Batch(byte[] m)
            {
                int h = BitConverter.ToInt32(m, 0);
                string sql = Encoding.Unicode.GetString(m, h, m.Length - h);
                Answer(0xFD, () => server.engine.Execute(sql, new Dictionary<string, object>(), session));
            }

            /// <summary>
            /// RPC: sp_executesql (statement, parameter list, parameters) or a stored procedure with its parameters.
            /// </summary>
            void Rpc(byte[] m)
            {
                Answer(0xFF, () =>
                {
                    int p = BitConverter.ToInt32(m, 0), n = BitConverter.ToUInt16(m, p);
                    // Only procedure id 10 is recognised; any other well-known id, such as
                    // sp_prepexec's, gets an empty procedure name here, whereas SQL Server runs
                    // those procedures.
                    string proc = n == 0xFFFF ? (BitConverter.ToUInt16(m, p + 2) == 10 ? "sp_executesql" : "") : Encoding.Unicode.GetString(m, p + 2, n * 2);
                    p += (n == 0xFFFF ? 4 : 2 + n * 2) + 2;
                    var args = new List<object[]>();
                    while (p < m.Length)
                    {
                        n = m[p];
                        string name = Encoding.Unicode.GetString(m, p + 1, n * 2);
                        p += 2 + n * 2;
                        args.Add(new[] { n > 0 ? name : null, Value(m, ref p) });
                    }
                    if (proc.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase))
                        server.engine.Execute((string)args[0][1], args.Skip(2).ToDictionary(a => (string)a[0], a => a[1]), session);
                    else
                        server.engine.ExecuteProc(proc, args, session);
                });
            }

            /// <summary>
            /// Runs the request, writing each result set as it comes, then the closing DONE (or DONEPROC); a failure
            /// becomes an ERROR token with the message.
            /// </summary>
            void Answer(byte done, Action run)
            {
                byte last = (byte)(done == 0xFF ? 0xFE : 0xFD);
                session.Output = r => Result(r, done);
                try
                {
                    run();
                    if (last == 0xFE)
                    {
                        w.Write((byte)0x79);
                        w.Write(0);
                    }
                    Done(last, 0, 0, 0);
                }
                catch (Exception e)
                {
                    session.FmtOnly = false;
                    // Every failure is reported as error 50000 with severity 16, whereas SQL
                    // Server gives each error its own number and severity.
                    Error(50000, 16, e.Message.Split('\n').Last().Trim());
                    Done(last, 2, 0, 0);
                }
            }

            /// <summary>
            /// COLMETADATA, the rows (none under FMTONLY) and a DONE with the count.
            /// </summary>
            void Result(Result r, byte done)
            {
                w.Write((byte)0x81);
                w.Write((ushort)r.Names.Length);
                for (int i = 0; i < r.Names.Length; i++)
                {
                    w.Write(0);
                    w.Write((ushort)1);
                    switch (r.Types[i])
                    {
                        case 'n': w.Write(new byte[] { 0x26, 4 }); break;
                        case 'i': w.Write(new byte[] { 0x26, 8 }); break;
                        case 'f': w.Write(new byte[] { 0x6D, 8 }); break;
                        case 'd': w.Write(new byte[] { 0x6F, 8 }); break;
                        case 'b': w.Write(new byte[] { 0x68, 1 }); break;
                        default:
                            w.Write((byte)0xE7);
                            w.Write((ushort)8000);
                            w.Write(Collation);
                            break;
                    }
                    BVarChar(r.Names[i]);
                }
                if (!session.FmtOnly)
                    foreach (object[] row in r.Rows)
                    {
                        w.Write((byte)0xD1);
                        for (int i = 0; i < row.Length; i++)
                        {
                            object v = row[i];
                            if (r.Types[i] == 's')
                            {
                                byte[] s = v == null ? null : Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                                w.Write((ushort)(s == null ? 0xFFFF : s.Length));
                                if (s != null) w.Write(s);
                            }
                            else if (v == null) w.Write((byte)0);
                            else if (r.Types[i] == 'n') { w.Write((byte)4); w.Write(Convert.ToInt32(v)); }
                            else if (r.Types[i] == 'i') { w.Write((byte)8); w.Write(Convert.ToInt64(v)); }
                            else if (r.Types[i] == 'f') { w.Write((byte)8); w.Write(Convert.ToDouble(v)); }
                            else if (r.Types[i] == 'b') { w.Write((byte)1); w.Write(Convert.ToBoolean(v)); }
                            else
                            {
                                var d = (DateTime)v;
                                w.Write((byte)8);
                                w.Write((d.Date - new DateTime(1900, 1, 1)).Days);
                                w.Write((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
                            }
                        }
                    }
                Done(done, session.FmtOnly ? 1 : 0x11, 0xC1, session.FmtOnly ? 0 : r.Rows.Count);
            }

            /// <summary>
            /// Reads an RPC parameter's TYPE_INFO and value (the nullable types SqlClient sends).
            /// </summary>
            static object Value(byte[] m, ref int p)
            {
                byte t = m[p++];
                int n, at;
                switch (t)
                {
                    case 0x26: case 0x68: case 0x6D: case 0x6F:
                        n = m[p + 1];
                        at = p + 2;
                        p = at + n;
                        if (n == 0) return null;
                        if (t == 0x26) return n == 1 ? m[at] : n == 2 ? BitConverter.ToInt16(m, at) : n == 4 ? BitConverter.ToInt32(m, at) : BitConverter.ToInt64(m, at);
                        if (t == 0x68) return m[at] != 0;
                        if (t == 0x6D) return n == 4 ? BitConverter.ToSingle(m, at) : BitConverter.ToDouble(m, at);
                        return n == 4 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(m, at)).AddMinutes(BitConverter.ToUInt16(m, at + 2))
                            : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, at)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(m, at + 4) / 0.3));
                    case 0x6A: case 0x6C:
                        int scale = m[p + 2];
                        n = m[p + 3];
                        at = p + 4;
                        p = at + n;
                        if (n == 0) return null;
                        var digits = new byte[16];
                        Array.Copy(m, at + 1, digits, 0, Math.Min(12, n - 1));
                        // Decimal and numeric parameters reach the engine as double here, whereas
                        // SQL Server keeps them as exact decimals.
                        return (double)new decimal(BitConverter.ToInt32(digits, 0), BitConverter.ToInt32(digits, 4), BitConverter.ToInt32(digits, 8), m[at] == 0, (byte)scale);
                    case 0x28:
                        n = m[p++];
                        p += n;
                        return n == 0 ? null : (object)new DateTime(1, 1, 1).AddDays(m[p - 3] | m[p - 2] << 8 | m[p - 1] << 16);
                    case 0x63: case 0x23:
                        p += 9;
                        n = BitConverter.ToInt32(m, p);
                        p += 4 + Math.Max(n, 0);
                        return n < 0 ? null : Text(t, m.Skip(p - n).Take(n).ToArray());
                    case 0xE7: case 0xA7: case 0xEF: case 0xAF:
                        int max = BitConverter.ToUInt16(m, p);
                        p += 7;
                        var data = new MemoryStream();
                        if (max != 0xFFFF)
                        {
                            n = BitConverter.ToUInt16(m, p);
                            p += 2;
                            if (n == 0xFFFF) return null;
                            data.Write(m, p, n);
                            p += n;
                        }
                        else if (BitConverter.ToUInt64(m, p) == ulong.MaxValue)
                        {
                            p += 8;
                            return null;
                        }
                        else
                            for (p += 8; (n = BitConverter.ToInt32(m, p)) > 0; p += 4 + n) data.Write(m, p + 4, n);
                        if (max == 0xFFFF) p += 4;
                        return Text(t, data.ToArray());
                    default:
                        throw new ApplicationException("Parameter type 0x" + t.ToString("X2") + " is not supported.");
                }
            }

            static string Text(byte t, byte[] data)
            {
                return t == 0xE7 || t == 0xEF || t == 0x63 ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(28591).GetString(data);
            }

            void EnvChange(byte type, string now, string old)
            {
                w.Write((byte)0xE3);
                w.Write((ushort)(3 + 2 * (now.Length + old.Length)));
                w.Write(type);
                BVarChar(now);
                BVarChar(old);
            }

            void Error(int number, byte severity, string message)
            {
                byte[] text = Encoding.Unicode.GetBytes(message);
                w.Write((byte)0xAA);
                w.Write((ushort)(14 + text.Length));
                w.Write(number);
                w.Write((byte)1);
                w.Write(severity);
                w.Write((ushort)message.Length);
                w.Write(text);
                w.Write((ushort)0);
                w.Write(1);
            }

            void Done(byte token, int status, int command, long count)
            {
                w.Write(token);
                w.Write((ushort)status);
                w.Write((ushort)command);
                w.Write(count);
            }

            void BVarChar(string s)
            {
                w.Write((byte)s.Length);
                w.Write(Encoding.Unicode.GetBytes(s));
            }
        }
    }
}
