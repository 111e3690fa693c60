// Stand-in for a MongoDB server, which cannot be had here (for the MongoDB monitor; MongoDB.Driver 2.30.0 is its client).
// It speaks the wire protocol on 127.0.0.1:<port> (OP_QUERY answered by OP_REPLY, and OP_MSG) and serves an in-memory
// store (database -> collection -> documents) that nothing keeps on disk:
//   hello / isMaster          the handshake (wire versions 6 to 21); saslSupportedMechs for a user it knows
//   saslStart / saslContinue  SCRAM-SHA-256 against the users given on the command line
//   ping, buildInfo, listDatabases, listCollections, endSessions, killCursors
//   insert, find              documents kept as sent; find filters on fields by equality or $eq $ne $gt $gte $lt $lte
//   profile                   level 0 or 2 per database: at 2, each insert and find there adds a document to its
//                             system.profile (op, ns, ts, millis, docsExamined, nreturned, ninserted, responseLength)
//   serverStatus              host, version, pid, uptime, connections (current, totalCreated), opcounters of what it
//                             has served (insert: documents inserted, query: finds, command: any other command),
//                             network bytes and requests
//   dbStats / collStats       counts and BSON sizes of the documents held; one _id index per collection whose size is
//                             that of the _id values
// Any other command gets "no such command".
// Run: mono MongoStub.exe <port> [user:password ...]; it prints "MongoStub listening on 127.0.0.1:<port>" when ready.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoStub
{
    public static class Program
    {
        private const int OP_REPLY = 1, OP_QUERY = 2004, OP_MSG = 2013;
        private const string VERSION = "7.0.0";
        private static readonly DateTime started = DateTime.UtcNow;
        private static readonly object storeLock = new object();
        private static readonly SortedDictionary<string, SortedDictionary<string, List<BsonDocument>>> store = new SortedDictionary<string, SortedDictionary<string, List<BsonDocument>>>();
        private static readonly Dictionary<string, string> users = new Dictionary<string, string>();
        private static readonly Dictionary<string, int> profileLevels = new Dictionary<string, int>();
        private static int port, currentConnections, totalConnections, responseId;
        private static long opInsert, opQuery, opCommand, bytesIn, bytesOut, numRequests;

        public static void Main(string[] args)
        {
            port = int.Parse(args[0]);
            foreach (string user in args.Skip(1))
                users[user.Substring(0, user.IndexOf(':'))] = user.Substring(user.IndexOf(':') + 1);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("MongoStub listening on 127.0.0.1:" + port);
            Console.Out.Flush();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                int id = Interlocked.Increment(ref totalConnections);
                new Thread(() => Serve(client, id)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client, int connectionId)
        {
            Interlocked.Increment(ref currentConnections);
            var scram = new Dictionary<string, string>();
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    var reader = new BinaryReader(stream);
                    while (true)
                    {
                        int length = reader.ReadInt32();
                        int requestId = reader.ReadInt32();
                        reader.ReadInt32();
                        int opCode = reader.ReadInt32();
                        byte[] body = reader.ReadBytes(length - 16);
                        Interlocked.Add(ref bytesIn, length);
                        Interlocked.Increment(ref numRequests);
                        byte[] reply;
                        if (opCode == OP_QUERY)
                        {
                            int pos = 4;
                            string fullName = ReadCString(body, ref pos);
                            pos += 8;
                            BsonDocument query = ReadDocument(body, ref pos);
                            if (query.Contains("$query"))
                                query = query["$query"].AsBsonDocument;
                            BsonDocument answer = Execute(fullName.Substring(0, fullName.IndexOf('.')), query, connectionId, scram);
                            byte[] doc = answer.ToBson();
                            reply = Message(OP_REPLY, requestId, w => { w.Write(0); w.Write(0L); w.Write(0); w.Write(1); w.Write(doc); });
                        }
                        else if (opCode == OP_MSG)
                        {
                            int pos = 4;
                            BsonDocument command = null;
                            var sequences = new List<KeyValuePair<string, BsonArray>>();
                            while (pos < body.Length)
                            {
                                byte kind = body[pos++];
                                if (kind == 0)
                                {
                                    command = ReadDocument(body, ref pos);
                                    continue;
                                }
                                int end = pos + BitConverter.ToInt32(body, pos);
                                pos += 4;
                                string identifier = ReadCString(body, ref pos);
                                var docs = new BsonArray();
                                while (pos < end)
                                    docs.Add(ReadDocument(body, ref pos));
                                sequences.Add(new KeyValuePair<string, BsonArray>(identifier, docs));
                            }
                            foreach (var sequence in sequences)
                                command[sequence.Key] = sequence.Value;
                            BsonDocument answer = Execute(command.GetValue("$db", "admin").AsString, command, connectionId, scram);
                            byte[] doc = answer.ToBson();
                            reply = Message(OP_MSG, requestId, w => { w.Write(0); w.Write((byte)0); w.Write(doc); });
                        }
                        else
                        {
                            return;
                        }
                        Interlocked.Add(ref bytesOut, reply.Length);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                Interlocked.Decrement(ref currentConnections);
            }
        }

        private static byte[] Message(int opCode, int responseTo, Action<BinaryWriter> writeBody)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(0);
            w.Write(Interlocked.Increment(ref responseId));
            w.Write(responseTo);
            w.Write(opCode);
            writeBody(w);
            w.Flush();
            byte[] message = ms.ToArray();
            BitConverter.GetBytes(message.Length).CopyTo(message, 0);
            return message;
        }

        private static string ReadCString(byte[] b, ref int pos)
        {
            int end = Array.IndexOf(b, (byte)0, pos);
            string s = Encoding.UTF8.GetString(b, pos, end - pos);
            pos = end + 1;
            return s;
        }

        private static BsonDocument ReadDocument(byte[] b, ref int pos)
        {
            int size = BitConverter.ToInt32(b, pos);
            BsonDocument doc = BsonSerializer.Deserialize<BsonDocument>(new MemoryStream(b, pos, size));
            pos += size;
            return doc;
        }

        private static BsonDocument Error(int code, string codeName, string message)
        {
            return new BsonDocument { { "ok", 0.0 }, { "errmsg", message }, { "code", code }, { "codeName", codeName } };
        }

        private static BsonDocument Execute(string db, BsonDocument command, int connectionId, Dictionary<string, string> scram)
        {
            string name = command.GetElement(0).Name;
            BsonValue arg = command[0];
            Stopwatch watch = Stopwatch.StartNew();
            if (name == "insert")
            {
                BsonArray docs = command.GetValue("documents", new BsonArray()).AsBsonArray;
                var answer = new BsonDocument { { "n", docs.Count }, { "ok", 1.0 } };
                lock (storeLock)
                {
                    List<BsonDocument> coll = Collection(db, arg.AsString, true);
                    foreach (BsonDocument doc in docs)
                    {
                        if (!doc.Contains("_id"))
                            doc.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                        coll.Add(doc);
                    }
                    Profile(db, arg.AsString, "insert", watch, 0, 0, docs.Count, answer);
                }
                Interlocked.Add(ref opInsert, docs.Count);
                return answer;
            }
            if (name == "find")
            {
                Interlocked.Increment(ref opQuery);
                BsonDocument filter = command.GetValue("filter", new BsonDocument()).AsBsonDocument;
                var batch = new BsonArray();
                lock (storeLock)
                {
                    List<BsonDocument> coll = Collection(db, arg.AsString, false);
                    if (coll != null)
                        batch.AddRange(coll.Where(d => Matches(d, filter)).Take(command.GetValue("limit", 0).ToInt32() > 0 ? command["limit"].ToInt32() : int.MaxValue));
                    BsonDocument answer = Cursor(db + "." + arg.AsString, batch);
                    Profile(db, arg.AsString, "query", watch, coll == null ? 0 : coll.Count, batch.Count, 0, answer);
                    return answer;
                }
            }
            Interlocked.Increment(ref opCommand);
            switch (name.ToLowerInvariant())
            {
                case "hello":
                case "ismaster":
                    var hello = new BsonDocument
                    {
                        { name == "hello" ? "isWritablePrimary" : "ismaster", true }, { "helloOk", true },
                        { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "maxMessageSizeBytes", 48000000 }, { "maxWriteBatchSize", 100000 },
                        { "localTime", DateTime.UtcNow }, { "connectionId", connectionId }, { "minWireVersion", 0 }, { "maxWireVersion", 21 },
                        { "readOnly", false }
                    };
                    string mechsFor = command.GetValue("saslSupportedMechs", "").AsString;
                    if (users.ContainsKey(mechsFor.Substring(mechsFor.IndexOf('.') + 1)))
                        hello.Add("saslSupportedMechs", new BsonArray { "SCRAM-SHA-256" });
                    hello.Add("ok", 1.0);
                    return hello;
                case "ping":
                case "endsessions":
                case "killcursors":
                    return new BsonDocument("ok", 1.0);
                case "buildinfo":
                    return new BsonDocument
                    {
                        { "version", VERSION }, { "versionArray", new BsonArray(VERSION.Split('.').Select(int.Parse).Concat(new[] { 0 })) },
                        { "gitVersion", "" }, { "bits", IntPtr.Size * 8 }, { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "ok", 1.0 }
                    };
                case "profile":
                    lock (storeLock)
                    {
                        int was;
                        profileLevels.TryGetValue(db, out was);
                        if (arg.ToInt32() >= 0)
                            profileLevels[db] = arg.ToInt32();
                        return new BsonDocument { { "was", was }, { "slowms", 100 }, { "ok", 1.0 } };
                    }
                case "saslstart":
                case "saslcontinue":
                    return Scram(command, scram);
                case "listdatabases":
                    lock (storeLock)
                    {
                        var dbs = new BsonArray(store.Select(d => new BsonDocument { { "name", d.Key }, { "sizeOnDisk", Stats(d.Value.Values.SelectMany(c => c)).Item2 }, { "empty", false } }));
                        return new BsonDocument { { "databases", dbs }, { "totalSize", dbs.Sum(d => d["sizeOnDisk"].ToInt64()) }, { "ok", 1.0 } };
                    }
                case "listcollections":
                    lock (storeLock)
                    {
                        SortedDictionary<string, List<BsonDocument>> database;
                        IEnumerable<string> names = store.TryGetValue(db, out database) ? database.Keys : Enumerable.Empty<string>();
                        return Cursor(db + ".$cmd.listCollections", new BsonArray(names.Select(c => new BsonDocument { { "name", c }, { "type", "collection" }, { "options", new BsonDocument() } })));
                    }
                case "serverstatus":
                    TimeSpan up = DateTime.UtcNow - started;
                    return new BsonDocument
                    {
                        { "host", Dns.GetHostName() + ":" + port }, { "version", VERSION }, { "process", "mongod" }, { "pid", (long)Process.GetCurrentProcess().Id },
                        { "uptime", Math.Floor(up.TotalSeconds) }, { "uptimeMillis", (long)up.TotalMilliseconds }, { "localTime", DateTime.UtcNow },
                        { "connections", new BsonDocument { { "current", currentConnections }, { "totalCreated", (long)totalConnections } } },
                        { "network", new BsonDocument { { "bytesIn", Interlocked.Read(ref bytesIn) }, { "bytesOut", Interlocked.Read(ref bytesOut) }, { "numRequests", Interlocked.Read(ref numRequests) } } },
                        { "opcounters", new BsonDocument { { "insert", Interlocked.Read(ref opInsert) }, { "query", Interlocked.Read(ref opQuery) }, { "update", 0L }, { "delete", 0L }, { "getmore", 0L }, { "command", Interlocked.Read(ref opCommand) } } },
                        { "ok", 1.0 }
                    };
                case "dbstats":
                    lock (storeLock)
                    {
                        SortedDictionary<string, List<BsonDocument>> database;
                        store.TryGetValue(db, out database);
                        var docs = database == null ? new List<BsonDocument>() : database.Values.SelectMany(c => c).ToList();
                        var sizes = Stats(docs);
                        int collections = database == null ? 0 : database.Count;
                        return new BsonDocument
                        {
                            { "db", db }, { "collections", collections }, { "views", 0 }, { "objects", (long)docs.Count },
                            { "avgObjSize", docs.Count == 0 ? 0.0 : (double)sizes.Item1 / docs.Count }, { "dataSize", (double)sizes.Item1 },
                            { "storageSize", (double)sizes.Item1 }, { "indexes", collections }, { "indexSize", (double)sizes.Item2 },
                            { "totalSize", (double)(sizes.Item1 + sizes.Item2) }, { "scaleFactor", 1 }, { "ok", 1.0 }
                        };
                    }
                case "collstats":
                    lock (storeLock)
                    {
                        List<BsonDocument> docs = Collection(db, arg.AsString, false);
                        if (docs == null)
                            return Error(26, "NamespaceNotFound", "Collection [" + db + "." + arg.AsString + "] not found.");
                        var sizes = Stats(docs);
                        return new BsonDocument
                        {
                            { "ns", db + "." + arg.AsString }, { "count", docs.Count }, { "size", sizes.Item1 },
                            { "avgObjSize", docs.Count == 0 ? 0 : sizes.Item1 / docs.Count }, { "storageSize", sizes.Item1 },
                            { "nindexes", 1 }, { "totalIndexSize", sizes.Item2 }, { "indexSizes", new BsonDocument("_id_", sizes.Item2) }, { "ok", 1.0 }
                        };
                    }
                default:
                    return Error(59, "CommandNotFound", "no such command: '" + name + "'");
            }
        }

        // the collection, made when asked to; null when it is not there
        private static List<BsonDocument> Collection(string db, string name, bool create)
        {
            SortedDictionary<string, List<BsonDocument>> database;
            if (!store.TryGetValue(db, out database))
            {
                if (!create)
                    return null;
                store[db] = database = new SortedDictionary<string, List<BsonDocument>>();
            }
            List<BsonDocument> coll;
            if (!database.TryGetValue(name, out coll) && create)
                database[name] = coll = new List<BsonDocument>();
            return coll;
        }

        // at profiling level 2, what an insert or a find in the database did goes into its system.profile
        private static void Profile(string db, string collection, string op, Stopwatch watch, int examined, int returned, int inserted, BsonDocument answer)
        {
            int level;
            if (collection == "system.profile" || !profileLevels.TryGetValue(db, out level) || level < 2)
                return;
            Collection(db, "system.profile", true).Add(new BsonDocument
            {
                { "_id", ObjectId.GenerateNewId() }, { "op", op }, { "ns", db + "." + collection }, { "millis", (int)watch.ElapsedMilliseconds },
                { "docsExamined", examined }, { "nreturned", returned }, { "ninserted", inserted }, { "responseLength", answer.ToBson().Length },
                { "ts", DateTime.UtcNow }
            });
        }

        // BSON bytes of the documents, and of their _id values (the _id index)
        private static Tuple<long, long> Stats(IEnumerable<BsonDocument> docs)
        {
            long data = 0, index = 0;
            foreach (BsonDocument d in docs)
            {
                data += d.ToBson().Length;
                index += new BsonDocument("_id", d["_id"]).ToBson().Length;
            }
            return Tuple.Create(data, index);
        }

        private static BsonDocument Cursor(string ns, BsonArray batch)
        {
            return new BsonDocument { { "cursor", new BsonDocument { { "firstBatch", batch }, { "id", 0L }, { "ns", ns } } }, { "ok", 1.0 } };
        }

        private static bool Matches(BsonDocument doc, BsonDocument filter)
        {
            foreach (BsonElement f in filter)
            {
                BsonValue value;
                doc.TryGetValue(f.Name, out value);
                if (f.Value.IsBsonDocument && f.Value.AsBsonDocument.ElementCount > 0 && f.Value.AsBsonDocument.GetElement(0).Name.StartsWith("$"))
                {
                    foreach (BsonElement op in f.Value.AsBsonDocument)
                    {
                        int cmp = value == null ? -1 : value.CompareTo(op.Value);
                        bool ok = op.Name == "$eq" ? value != null && cmp == 0 : op.Name == "$ne" ? value == null || cmp != 0
                            : value != null && (op.Name == "$gt" ? cmp > 0 : op.Name == "$gte" ? cmp >= 0 : op.Name == "$lt" ? cmp < 0 : op.Name == "$lte" && cmp <= 0);
                        if (!ok)
                            return false;
                    }
                }
                else if (value == null || !value.Equals(f.Value))
                {
                    return false;
                }
            }
            return true;
        }

        // SCRAM-SHA-256 (RFC 5802, RFC 7677), the conversation's state kept per connection
        private static BsonDocument Scram(BsonDocument command, Dictionary<string, string> state)
        {
            string payload = Encoding.UTF8.GetString(command["payload"].AsByteArray);
            if (command.Contains("saslStart"))
            {
                if (command.GetValue("mechanism", "").AsString != "SCRAM-SHA-256")
                    return Error(2, "BadValue", "Received authentication for mechanism " + command.GetValue("mechanism", "") + " which is not enabled");
                state.Clear();
                state["clientFirstBare"] = payload.Substring(payload.IndexOf("n=", StringComparison.Ordinal));
                state["user"] = Attribute(payload, 'n').Replace("=2C", ",").Replace("=3D", "=");
                byte[] salt = new byte[16];
                using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
                state["nonce"] = Attribute(payload, 'r') + Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                state["salt"] = Convert.ToBase64String(salt);
                state["serverFirst"] = "r=" + state["nonce"] + ",s=" + state["salt"] + ",i=4096";
                return Sasl(false, state["serverFirst"]);
            }
            if (state.ContainsKey("done"))
                return Sasl(true, "");
            string password;
            if (!state.ContainsKey("serverFirst") || !users.TryGetValue(state["user"], out password) || Attribute(payload, 'r') != state["nonce"])
                return Error(18, "AuthenticationFailed", "Authentication failed.");
            byte[] salted = Pbkdf2(Encoding.UTF8.GetBytes(password), Convert.FromBase64String(state["salt"]), 4096);
            string authMessage = state["clientFirstBare"] + "," + state["serverFirst"] + "," + payload.Substring(0, payload.IndexOf(",p=", StringComparison.Ordinal));
            byte[] clientKey = Hmac(salted, "Client Key");
            byte[] signature = Hmac(SHA256.Create().ComputeHash(clientKey), authMessage);
            byte[] proof = Convert.FromBase64String(Attribute(payload, 'p'));
            if (!proof.SequenceEqual(clientKey.Select((b, i) => (byte)(b ^ signature[i]))))
                return Error(18, "AuthenticationFailed", "Authentication failed.");
            state["done"] = "";
            return Sasl(true, "v=" + Convert.ToBase64String(Hmac(Hmac(salted, "Server Key"), authMessage)));
        }

        private static BsonDocument Sasl(bool done, string payload)
        {
            return new BsonDocument { { "conversationId", 1 }, { "done", done }, { "payload", new BsonBinaryData(Encoding.UTF8.GetBytes(payload)) }, { "ok", 1.0 } };
        }

        private static string Attribute(string message, char name)
        {
            return message.Split(',').First(a => a.Length > 1 && a[0] == name && a[1] == '=').Substring(2);
        }

        private static byte[] Hmac(byte[] key, string text)
        {
            using (var h = new HMACSHA256(key)) return h.ComputeHash(Encoding.UTF8.GetBytes(text));
        }

        private static byte[] Pbkdf2(byte[] password, byte[] salt, int iterations)
        {
            using (var h = new HMACSHA256(password))
            {
                byte[] u = h.ComputeHash(salt.Concat(new byte[] { 0, 0, 0, 1 }).ToArray());
                byte[] result = (byte[])u.Clone();
                for (int i = 1; i < iterations; i++)
                {
                    u = h.ComputeHash(u);
                    for (int j = 0; j < result.Length; j++)
                        result[j] ^= u[j];
                }
                return result;
            }
        }
    }
}
