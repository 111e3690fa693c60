// Stand-in for Microsoft SQL Server: the subset of T-SQL the monitor's queries use, evaluated over ServerState's views.
// Batch: statements (USE [db] | SELECT) separated by ';'. SELECT: list of expressions or *, [FROM view [alias]]
// [WHERE condition]; aggregates SUM/COUNT/MIN/MAX make one row. Expressions: numbers, N'strings', NULL, columns,
// @parameters, @@SERVERNAME/@@VERSION/@@SPID, + - * / %, comparisons, IN, IS [NOT] NULL, AND/OR/NOT, CAST and the
// functions in Func.bind. Typing follows SQL Server (integer division stays integer, nchar compares without trailing
// blanks); an error aborts the batch with SQL Server's number and message.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TdsStub
{
    enum K { TinyInt, SmallInt, Int, BigInt, Bit, Decimal, Real, Float, NVarChar, NChar, DateTime, VarBinary, Guid }

    class SqlType
    {
        public K K;
        public int Len;
        public byte P, S;
        public static readonly SqlType TinyInt = new SqlType { K = K.TinyInt }, SmallInt = new SqlType { K = K.SmallInt },
            Int = new SqlType { K = K.Int }, BigInt = new SqlType { K = K.BigInt }, Bit = new SqlType { K = K.Bit },
            Real = new SqlType { K = K.Real }, Float = new SqlType { K = K.Float }, DateTime = new SqlType { K = K.DateTime },
            Guid = new SqlType { K = K.Guid };
        public static SqlType nvarchar(int n) { return new SqlType { K = K.NVarChar, Len = Math.Min(n, 4000) }; }
        public static SqlType nchar(int n) { return new SqlType { K = K.NChar, Len = n }; }
        public static SqlType varBinary(int n) { return new SqlType { K = K.VarBinary, Len = n }; }
        public static SqlType dec(int p, int s) { return new SqlType { K = K.Decimal, P = (byte)p, S = (byte)s }; }
        public bool isInteger { get { return K <= K.Bit; } }
        public bool isNumber { get { return K <= K.Float; } }
        public bool isString { get { return K == K.NVarChar || K == K.NChar; } }
        public int size()
        {
            switch (K)
            {
                case K.TinyInt: return 1;
                case K.SmallInt: return 2;
                case K.Int: return 4;
                case K.BigInt: return 8;
                default: return P <= 9 ? 4 : P <= 19 ? 8 : P <= 28 ? 12 : 16; // decimal storage
            }
        }

        public static SqlType parse(string name, List<int> args)
        {
            int a = args.Count > 0 ? args[0] : 0;
            switch (name.ToLowerInvariant())
            {
                case "tinyint": return TinyInt;
                case "smallint": return SmallInt;
                case "int": return Int;
                case "bigint": return BigInt;
                case "bit": return Bit;
                case "real": return Real;
                case "float": return Float;
                case "decimal": case "numeric": return dec(args.Count > 0 ? a : 18, args.Count > 1 ? args[1] : 0);
                case "nvarchar": case "varchar": case "sysname": return nvarchar(args.Count > 0 ? (a < 0 ? 4000 : a) : name.ToLowerInvariant() == "sysname" ? 128 : 30);
                case "nchar": case "char": return nchar(args.Count > 0 ? a : 1);
                case "datetime": return DateTime;
                case "uniqueidentifier": return Guid;
                case "varbinary": case "binary": return varBinary(args.Count > 0 ? (a < 0 ? 8000 : a) : 30);
                default: throw new SqlError(243, 16, "Type " + name + " is not a defined system type.");
            }
        }

        // The type of a + b etc.: the one of higher precedence; decimal results keep 6 decimals
        public static SqlType promote(SqlType a, SqlType b)
        {
            SqlType t = a.K >= b.K ? a : b;
            if (t.K == K.Bit) return Int;
            return t.K == K.Decimal ? dec(38, Math.Max(6, Math.Max((int)a.S, b.S))) : t;
        }
    }

    class Column
    {
        public string Name;
        public SqlType Type;
        public Column(string name, SqlType type) { Name = name; Type = type; }
    }

    class Value
    {
        public object V;
        public SqlType T;
        public Value(object v, SqlType t) { V = v; T = t; }
    }

    class SqlError : Exception
    {
        public int Number;
        public byte Severity, State;
        public SqlError(int number, int severity, string message, int state = 1) : base(message)
        {
            Number = number;
            Severity = (byte)severity;
            State = (byte)state;
        }
    }

    class SqlEngine
    {
        private readonly ServerState state;
        private readonly Session session;
        private readonly Dictionary<string, Value> parameters;

        public SqlEngine(ServerState state, Session session, Dictionary<string, Value> parameters)
        {
            this.state = state;
            this.session = session;
            this.parameters = parameters;
        }

        // Runs the statements of a batch (or of the sp_executesql @stmt), writing their results; stops at an error
        public void runBatch(string text, Tokens t, bool isRpc, int requestBytes)
        {
            byte doneToken = (byte)(isRpc ? 0xFF : 0xFD);
            lock (state)
            {
                state.startRequest(session);
                try
                {
                    List<Stmt> stmts = new Parser(text).batch();
                    for (int i = 0; i < stmts.Count; i++)
                    {
                        int more = i < stmts.Count - 1 || isRpc ? 1 : 0;
                        Stmt st = stmts[i];
                        if (st.UseDb != null)
                        {
                            Db db = state.openDb(st.UseDb);
                            t.envChange(1, db.Name, session.Db.Name);
                            session.Db = db;
                            t.u8(doneToken).u16(more).u16(0xE2).u64(0);
                            continue;
                        }
                        var watch = Stopwatch.StartNew();
                        int start = t.length, scanned;
                        long rows = select(st, t, out scanned);
                        t.u8(doneToken).u16(0x10 | more).u16(0xC1).u64(rows);
                        state.recordStatement(session, st.Text, requestBytes / stmts.Count, t.length - start, watch, scanned);
                    }
                }
                catch (Exception e)
                {
                    var error = e as SqlError ?? new SqlError(50000, 16, "Not evaluated by the stand-in: " + e.Message);
                    t.message(0xAA, error.Number, error.State, error.Severity, error.Message, state.Name).u8(doneToken).u16(0x02 | (isRpc ? 1 : 0)).u16(0).u64(0);
                    t.failed = true;
                }
                finally
                {
                    session.Running = false;
                }
            }
        }

        private long select(Stmt st, Tokens t, out int scanned)
        {
            var scope = new Scope { Engine = this };
            List<object[]> source = new List<object[]> { new object[0] };
            if (st.From != null)
            {
                object[] args = st.FromArgs.Select(a => { a.bind(scope); return a.eval(new Env()); }).ToArray();
                source = state.view(session, st.From, args, out scope.Columns);
                scope.Alias = st.Alias ?? st.From[st.From.Length - 1];
            }
            scanned = source.Count;
            var items = new List<Expr>();
            var cols = new List<Column>();
            foreach (SelectItem item in st.Items)
            {
                if (item.Star)
                {
                    for (int i = 0; i < scope.Columns.Count; i++)
                    {
                        items.Add(new Col { Index = i, Type = scope.Columns[i].Type });
                        cols.Add(scope.Columns[i]);
                    }
                    continue;
                }
                SqlType type = item.E.bind(scope);
                items.Add(item.E);
                cols.Add(new Column(item.Alias ?? (item.E is Col ? ((Col)item.E).Parts.Last() : ""), type));
            }
            bool aggregate = scope.HasAggregate;
            if (st.Where != null)
                st.Where.bind(scope);
            List<object[]> rows = st.Where == null ? source : source.Where(r => truth(st.Where.eval(new Env { Row = r }))).ToList();
            t.columns(cols);
            List<Env> outRows = aggregate ? new List<Env> { new Env { Row = rows.FirstOrDefault() ?? new object[scope.Columns.Count], Group = rows } }
                                          : rows.Select(r => new Env { Row = r }).ToList();
            foreach (Env env in outRows)
                t.row(cols, cols.Select((c, i) => Conv.to(items[i].eval(env), c.Type)).ToArray());
            return outRows.Count;
        }

        public static bool truth(object v) { return v is bool && (bool)v; }

        // ---- expressions ----

        public class Scope
        {
            public SqlEngine Engine;
            public List<Column> Columns = new List<Column>();
            public string Alias;
            public bool HasAggregate;
        }

        public class Env
        {
            public object[] Row;
            public List<object[]> Group;
        }

        public abstract class Expr
        {
            public SqlType Type;
            public abstract SqlType bind(Scope s);
            public abstract object eval(Env e);
        }

        class Lit : Expr
        {
            public object V;
            public override SqlType bind(Scope s) { return Type; }
            public override object eval(Env e) { return V; }
        }

        class Col : Expr
        {
            public string[] Parts;
            public int Index;
            public override SqlType bind(Scope s)
            {
                string name = Parts[Parts.Length - 1];
                if (Parts.Length > 1 && !Parts[Parts.Length - 2].Equals(s.Alias, StringComparison.OrdinalIgnoreCase))
                    throw new SqlError(4104, 16, "The multi-part identifier \"" + string.Join(".", Parts) + "\" could not be bound.");
                Index = s.Columns.FindIndex(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (Index < 0)
                    throw new SqlError(207, 16, "Invalid column name '" + name + "'.");
                return Type = s.Columns[Index].Type;
            }
            public override object eval(Env e) { return e.Row[Index]; }
        }

        class Param : Expr
        {
            public string Name;
            private SqlEngine engine;
            public override SqlType bind(Scope s)
            {
                engine = s.Engine;
                if (Name.StartsWith("@@"))
                    return Type = Name.Equals("@@SPID", StringComparison.OrdinalIgnoreCase) ? SqlType.SmallInt : SqlType.nvarchar(300);
                Value v;
                if (!engine.parameters.TryGetValue(Name, out v))
                    throw new SqlError(137, 15, "Must declare the scalar variable \"" + Name + "\".");
                return Type = v.T;
            }
            public override object eval(Env e)
            {
                switch (Name.ToUpperInvariant())
                {
                    case "@@SERVERNAME": return engine.state.Name;
                    case "@@VERSION": return "Microsoft SQL Server stand-in (CyreRa TdsStub) - " + engine.state.Version;
                    case "@@SPID": return (long)engine.session.Spid;
                    default: return engine.parameters[Name].V;
                }
            }
        }

        class Unary : Expr
        {
            public string Op;
            public Expr A;
            public override SqlType bind(Scope s)
            {
                SqlType t = A.bind(s);
                return Type = Op == "NOT" ? SqlType.Bit : t;
            }
            public override object eval(Env e)
            {
                object v = A.eval(e);
                if (v == null) return null;
                if (Op == "NOT") return !(bool)v;
                return Type.isInteger ? (object)-(long)v : Type.K == K.Decimal ? (object)-(decimal)v : Type.isNumber ? (object)-(double)v
                    : throw new SqlError(8117, 16, "Operand data type " + Type.K.ToString().ToLowerInvariant() + " is invalid for minus operator.");
            }
        }

        class Binary : Expr
        {
            public string Op;
            public Expr A, B;
            public override SqlType bind(Scope s)
            {
                SqlType a = A.bind(s), b = B.bind(s);
                if (Op == "AND" || Op == "OR" || "= <> != < > <= >=".Split(' ').Contains(Op))
                    return Type = SqlType.Bit;
                if (a.isString && b.isString && Op == "+")
                    return Type = SqlType.nvarchar(a.Len + b.Len);
                if (!a.isNumber || !b.isNumber)
                    throw new SqlError(8117, 16, "Operand data type " + (a.isNumber ? b : a).K.ToString().ToLowerInvariant() + " is invalid for " + Op + " operator.");
                return Type = SqlType.promote(a, b);
            }
            public override object eval(Env e)
            {
                if (Op == "AND" || Op == "OR")
                {
                    object l = A.eval(e);
                    if (l is bool && (bool)l == (Op == "OR")) return l;
                    object r = B.eval(e);
                    if (r is bool && (bool)r == (Op == "OR")) return r;
                    return l == null || r == null ? null : (object)(Op == "AND");
                }
                object x = A.eval(e), y = B.eval(e);
                if (x == null || y == null) return null;
                if (Type.K == K.Bit)
                {
                    int c = Conv.compare(x, y);
                    switch (Op)
                    {
                        case "=": return c == 0;
                        case "<>": case "!=": return c != 0;
                        case "<": return c < 0;
                        case ">": return c > 0;
                        case "<=": return c <= 0;
                        default: return c >= 0;
                    }
                }
                if (Type.isString) return (string)x + (string)y;
                if ((Op == "/" || Op == "%") && Conv.toDecimal(y) == 0)
                    throw new SqlError(8134, 16, "Divide by zero error encountered.");
                if (Type.isInteger)
                {
                    long a = (long)x, b = (long)y;
                    return Op == "+" ? a + b : Op == "-" ? a - b : Op == "*" ? a * b : Op == "/" ? a / b : a % b;
                }
                if (Type.K == K.Decimal)
                {
                    decimal a = Conv.toDecimal(x), b = Conv.toDecimal(y);
                    return Op == "+" ? a + b : Op == "-" ? a - b : Op == "*" ? a * b : Op == "/" ? a / b : a % b;
                }
                double p = Convert.ToDouble(x, CultureInfo.InvariantCulture), q = Convert.ToDouble(y, CultureInfo.InvariantCulture);
                return Op == "+" ? p + q : Op == "-" ? p - q : Op == "*" ? p * q : Op == "/" ? p / q : p % q;
            }
        }

        class In : Expr
        {
            public Expr A;
            public List<Expr> List;
            public bool Not;
            public override SqlType bind(Scope s)
            {
                A.bind(s);
                List.ForEach(x => x.bind(s));
                return Type = SqlType.Bit;
            }
            public override object eval(Env e)
            {
                object v = A.eval(e);
                if (v == null) return null;
                bool found = List.Select(x => x.eval(e)).Any(x => x != null && Conv.compare(v, x) == 0);
                return found != Not;
            }
        }

        class IsNull : Expr
        {
            public Expr A;
            public bool Not;
            public override SqlType bind(Scope s) { A.bind(s); return Type = SqlType.Bit; }
            public override object eval(Env e) { return (A.eval(e) == null) != Not; }
        }

        class Cast : Expr
        {
            public Expr A;
            public override SqlType bind(Scope s) { A.bind(s); return Type; }
            public override object eval(Env e) { return Conv.to(A.eval(e), Type); }
        }

        class Agg : Expr
        {
            public string Name;
            public Expr A; // null for COUNT(*)
            public override SqlType bind(Scope s)
            {
                s.HasAggregate = true;
                SqlType t = A == null ? SqlType.Int : A.bind(s);
                if (Name == "COUNT") return Type = SqlType.Int;
                if (Name == "SUM")
                {
                    if (!t.isNumber) throw new SqlError(8117, 16, "Operand data type " + t.K.ToString().ToLowerInvariant() + " is invalid for sum operator.");
                    return Type = t.K < K.Int ? SqlType.Int : t.K == K.Decimal ? SqlType.dec(38, t.S) : t;
                }
                return Type = t;
            }
            public override object eval(Env e)
            {
                if (Name == "COUNT")
                    return (long)(A == null ? e.Group.Count : e.Group.Count(r => A.eval(new Env { Row = r }) != null));
                List<object> values = e.Group.Select(r => A.eval(new Env { Row = r })).Where(v => v != null).ToList();
                if (values.Count == 0) return null;
                if (Name == "MIN") return values.Aggregate((a, b) => Conv.compare(a, b) <= 0 ? a : b);
                if (Name == "MAX") return values.Aggregate((a, b) => Conv.compare(a, b) >= 0 ? a : b);
                if (Type.isInteger) return values.Sum(v => (long)v);
                if (Type.K == K.Decimal) return values.Sum(v => (decimal)v);
                return values.Sum(v => (double)v);
            }
        }

        class Func : Expr
        {
            public string Name;
            public List<Expr> Args;
            private Scope scope;

            public override SqlType bind(Scope s)
            {
                scope = s;
                int first = Name == "DATEADD" ? 1 : 0;
                List<SqlType> t = Args.Skip(first).Select(a => a.bind(s)).ToList();
                int[] counts;
                SqlType result;
                switch (Name)
                {
                    case "RTRIM": counts = new[] { 1 }; result = SqlType.nvarchar(t.Count > 0 ? Math.Max(1, t[0].Len) : 1); break;
                    case "DB_NAME": counts = new[] { 0, 1 }; result = SqlType.nvarchar(128); break;
                    case "OBJECT_NAME": counts = new[] { 1, 2 }; result = SqlType.nvarchar(128); break;
                    case "OBJECTPROPERTY": counts = new[] { 2 }; result = SqlType.Int; break;
                    case "FILEPROPERTY": counts = new[] { 2 }; result = SqlType.Int; break;
                    case "DATABASEPROPERTYEX": counts = new[] { 2 }; result = SqlType.nvarchar(128); break;
                    case "SERVERPROPERTY": counts = new[] { 1 }; result = SqlType.nvarchar(128); break;
                    case "GETDATE": counts = new[] { 0 }; result = SqlType.DateTime; break;
                    case "DATEADD": counts = new[] { 3 }; result = SqlType.DateTime; break;
                    case "AGENT_DATETIME": counts = new[] { 2 }; result = SqlType.DateTime; break;
                    case "NULLIF": counts = new[] { 2 }; result = t.Count > 0 ? t[0] : null; break;
                    default: throw new SqlError(195, 15, "'" + Name.ToLowerInvariant() + "' is not a recognized built-in function name.");
                }
                if (!counts.Contains(Args.Count))
                    throw new SqlError(174, 15, "The " + Name.ToLowerInvariant() + " function requires " + counts.Last() + " argument(s).");
                return Type = result;
            }

            public override object eval(Env e)
            {
                ServerState st = scope.Engine.state;
                Session session = scope.Engine.session;
                object[] v = Args.Select(a => Name == "DATEADD" && a == Args[0] ? null : a.eval(e)).ToArray();
                switch (Name)
                {
                    case "RTRIM": return v[0] == null ? null : Conv.toString(v[0]).TrimEnd(' ');
                    case "DB_NAME": Db d = v.Length == 0 ? session.Db : st.findDb(Convert.ToInt32(v[0])); return d == null ? null : d.Name;
                    case "OBJECT_NAME":
                        Db od = v.Length == 2 ? st.findDb(Convert.ToInt32(v[1])) : session.Db;
                        Table tb = od == null || v[0] == null ? null : od.Tables.FirstOrDefault(x => x.ObjectId == Convert.ToInt64(v[0]));
                        return tb == null ? null : tb.Name;
                    case "OBJECTPROPERTY":
                        Table ot = session.Db.Tables.FirstOrDefault(x => v[0] != null && x.ObjectId == Convert.ToInt64(v[0]));
                        if (ot == null || !"IsUserTable".Equals(v[1] as string, StringComparison.OrdinalIgnoreCase)) return null;
                        return ot.IsUser ? 1L : 0L;
                    case "FILEPROPERTY":
                        DbFile f = session.Db.files().FirstOrDefault(x => x.Name.Equals(v[0] as string, StringComparison.OrdinalIgnoreCase));
                        return f == null || !"SpaceUsed".Equals(v[1] as string, StringComparison.OrdinalIgnoreCase) ? null : (object)f.usedPages(session.Db);
                    case "DATABASEPROPERTYEX":
                        Db pd = st.findDb(Conv.toString(v[0]));
                        string prop = Conv.toString(v[1]) ?? "";
                        if (pd == null) return null;
                        return prop.Equals("Recovery", StringComparison.OrdinalIgnoreCase) ? pd.Recovery
                            : prop.Equals("Status", StringComparison.OrdinalIgnoreCase) ? (pd.Offline ? "OFFLINE" : "ONLINE") : null;
                    case "SERVERPROPERTY":
                        switch ((Conv.toString(v[0]) ?? "").ToLowerInvariant())
                        {
                            case "productversion": return st.Version;
                            case "servername": return st.Name;
                            case "machinename": return Environment.MachineName;
                            case "productlevel": return "RTM";
                            case "edition": return "Developer Edition (64-bit)";
                            default: return null;
                        }
                    case "GETDATE": return DateTime.Now;
                    case "DATEADD":
                        if (v[1] == null || v[2] == null) return null;
                        double n = Convert.ToDouble(v[1], CultureInfo.InvariantCulture);
                        DateTime dt = (DateTime)Conv.to(v[2], SqlType.DateTime);
                        switch (((Col)Args[0]).Parts[0].ToLowerInvariant())
                        {
                            case "ms": case "millisecond": return dt.AddMilliseconds(n);
                            case "s": case "ss": case "second": return dt.AddSeconds(n);
                            case "mi": case "n": case "minute": return dt.AddMinutes(n);
                            case "hh": case "hour": return dt.AddHours(n);
                            case "dd": case "d": case "day": return dt.AddDays(n);
                            default: throw new SqlError(155, 15, "'" + ((Col)Args[0]).Parts[0] + "' is not a recognized dateadd option.");
                        }
                    case "AGENT_DATETIME":
                        if (v[0] == null || v[1] == null) return null;
                        long date = Convert.ToInt64(v[0]), time = Convert.ToInt64(v[1]);
                        return new DateTime((int)(date / 10000), (int)(date / 100 % 100), (int)(date % 100), (int)(time / 10000), (int)(time / 100 % 100), (int)(time % 100));
                    default: return v[0] != null && v[1] != null && Conv.compare(v[0], v[1]) == 0 ? null : v[0]; // NULLIF
                }
            }
        }

        // ---- parser ----

        public class SelectItem
        {
            public Expr E;
            public string Alias;
            public bool Star;
        }

        public class Stmt
        {
            public string Text, UseDb, Alias;
            public List<SelectItem> Items = new List<SelectItem>();
            public string[] From;
            public List<Expr> FromArgs = new List<Expr>();
            public Expr Where;
        }

        class Tok
        {
            public char Kind; // i identifier, q [quoted identifier], n number, s string, v variable, o operator, e end
            public string Text;
            public int Pos;
        }

        class Parser
        {
            private static readonly string[] Reserved = { "FROM", "WHERE", "AND", "OR", "NOT", "IN", "IS", "NULL", "AS", "SELECT", "USE", "ORDER", "GROUP", "UNION", "JOIN", "ON", "HAVING" };
            private readonly string text;
            private readonly List<Tok> toks = new List<Tok>();
            private int p;

            public Parser(string text)
            {
                this.text = text;
                int i = 0;
                while (true)
                {
                    while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
                    if (i + 1 < text.Length && text[i] == '-' && text[i + 1] == '-')
                    {
                        while (i < text.Length && text[i] != '\n') i++;
                        continue;
                    }
                    var t = new Tok { Pos = i };
                    toks.Add(t);
                    if (i >= text.Length) { t.Kind = 'e'; t.Text = "end of batch"; break; }
                    char c = text[i];
                    int start = i;
                    if (c == '[')
                    {
                        int end = text.IndexOf(']', i);
                        if (end < 0) throw new SqlError(105, 15, "Unclosed quotation mark after the character string '" + text.Substring(i) + "'.");
                        t.Kind = 'q'; t.Text = text.Substring(i + 1, end - i - 1); i = end + 1;
                    }
                    else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < text.Length && text[i + 1] == '\''))
                    {
                        if (c != '\'') i++;
                        var sb = new StringBuilder();
                        for (i++; ; i++)
                        {
                            if (i >= text.Length) throw new SqlError(105, 15, "Unclosed quotation mark after the character string '" + sb + "'.");
                            if (text[i] == '\'') { if (i + 1 < text.Length && text[i + 1] == '\'') i++; else break; }
                            sb.Append(text[i]);
                        }
                        i++;
                        t.Kind = 's'; t.Text = sb.ToString();
                    }
                    else if (char.IsDigit(c) || (c == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
                    {
                        while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.')) i++;
                        if (i < text.Length && (text[i] == 'e' || text[i] == 'E'))
                        {
                            i++;
                            if (i < text.Length && (text[i] == '-' || text[i] == '+')) i++;
                            while (i < text.Length && char.IsDigit(text[i])) i++;
                        }
                        t.Kind = 'n'; t.Text = text.Substring(start, i - start);
                    }
                    else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                    {
                        while (i < text.Length && (char.IsLetterOrDigit(text[i]) || "_@#$".IndexOf(text[i]) >= 0)) i++;
                        t.Text = text.Substring(start, i - start);
                        t.Kind = c == '@' ? 'v' : 'i';
                    }
                    else
                    {
                        string two = i + 1 < text.Length ? text.Substring(i, 2) : "";
                        t.Kind = 'o';
                        t.Text = two == "<>" || two == "!=" || two == "<=" || two == ">=" ? two : c.ToString();
                        i += t.Text.Length;
                        if ("(),.;*/%+-=<>".IndexOf(t.Text[0]) < 0 && t.Text.Length == 1)
                            throw syntax(t);
                    }
                }
            }

            private Tok cur { get { return toks[p]; } }
            private bool isKw(string kw) { return cur.Kind == 'i' && cur.Text.Equals(kw, StringComparison.OrdinalIgnoreCase); }
            private bool isOp(string op) { return cur.Kind == 'o' && cur.Text == op; }
            private static SqlError syntax(Tok t) { return new SqlError(102, 15, "Incorrect syntax near '" + t.Text + "'."); }
            private void expect(string op) { if (!isOp(op)) throw syntax(cur); p++; }
            private bool take(string kw) { if (isKw(kw) || isOp(kw)) { p++; return true; } return false; }
            private bool isName { get { return cur.Kind == 'q' || (cur.Kind == 'i' && !Reserved.Contains(cur.Text.ToUpperInvariant())); } }
            private string name() { if (!isName) throw syntax(cur); return toks[p++].Text; }

            public List<Stmt> batch()
            {
                var list = new List<Stmt>();
                while (true)
                {
                    while (take(";")) { }
                    if (cur.Kind == 'e') return list;
                    int start = cur.Pos;
                    Stmt st;
                    if (take("USE"))
                        st = new Stmt { UseDb = name() };
                    else if (take("SELECT"))
                        st = select();
                    else
                        throw syntax(cur);
                    if (!isOp(";") && cur.Kind != 'e' && !isKw("USE") && !isKw("SELECT"))
                        throw syntax(cur);
                    st.Text = text.Substring(start, cur.Pos - start).Trim();
                    list.Add(st);
                }
            }

            private Stmt select()
            {
                var st = new Stmt();
                do
                {
                    if (take("*")) { st.Items.Add(new SelectItem { Star = true }); continue; }
                    var item = new SelectItem { E = expr() };
                    if (take("AS")) item.Alias = cur.Kind == 's' ? toks[p++].Text : name();
                    else if (isName) item.Alias = name();
                    st.Items.Add(item);
                } while (take(","));
                if (take("FROM"))
                {
                    var parts = new List<string> { name() };
                    while (take(".")) parts.Add(name());
                    st.From = parts.ToArray();
                    if (take("("))
                    {
                        if (!isOp(")")) do st.FromArgs.Add(expr()); while (take(","));
                        expect(")");
                    }
                    if (take("AS") || isName) st.Alias = name();
                }
                if (take("WHERE"))
                    st.Where = expr();
                return st;
            }

            private Expr expr()
            {
                Expr e = and();
                while (take("OR")) e = new Binary { Op = "OR", A = e, B = and() };
                return e;
            }

            private Expr and()
            {
                Expr e = not();
                while (take("AND")) e = new Binary { Op = "AND", A = e, B = not() };
                return e;
            }

            private Expr not()
            {
                if (take("NOT")) return new Unary { Op = "NOT", A = not() };
                Expr e = add();
                if (cur.Kind == 'o' && "= <> != < > <= >=".Split(' ').Contains(cur.Text))
                    return new Binary { Op = toks[p++].Text, A = e, B = add() };
                if (take("IS"))
                {
                    bool neg = take("NOT");
                    if (!take("NULL")) throw syntax(cur);
                    return new IsNull { A = e, Not = neg };
                }
                bool notIn = take("NOT");
                if (take("IN"))
                {
                    expect("(");
                    var list = new List<Expr>();
                    do list.Add(expr()); while (take(","));
                    expect(")");
                    return new In { A = e, List = list, Not = notIn };
                }
                if (notIn) throw syntax(cur);
                return e;
            }

            private Expr add()
            {
                Expr e = mul();
                while (isOp("+") || isOp("-")) e = new Binary { Op = toks[p++].Text, A = e, B = mul() };
                return e;
            }

            private Expr mul()
            {
                Expr e = unary();
                while (isOp("*") || isOp("/") || isOp("%")) e = new Binary { Op = toks[p++].Text, A = e, B = unary() };
                return e;
            }

            private Expr unary()
            {
                if (take("-")) return new Unary { Op = "-", A = unary() };
                if (take("+")) return unary();
                return primary();
            }

            private Expr primary()
            {
                Tok t = cur;
                if (t.Kind == 'n')
                {
                    p++;
                    if (t.Text.IndexOfAny(new[] { 'e', 'E' }) >= 0)
                        return new Lit { V = double.Parse(t.Text, CultureInfo.InvariantCulture), Type = SqlType.Float };
                    if (t.Text.Contains("."))
                    {
                        int scale = t.Text.Length - t.Text.IndexOf('.') - 1;
                        return new Lit { V = decimal.Parse(t.Text, CultureInfo.InvariantCulture), Type = SqlType.dec(Math.Max(t.Text.Length - 1, scale), scale) };
                    }
                    long n = long.Parse(t.Text, CultureInfo.InvariantCulture);
                    return new Lit { V = n, Type = n <= int.MaxValue ? SqlType.Int : SqlType.BigInt };
                }
                if (t.Kind == 's') { p++; return new Lit { V = t.Text, Type = SqlType.nvarchar(Math.Max(1, t.Text.Length)) }; }
                if (t.Kind == 'v') { p++; return new Param { Name = t.Text }; }
                if (take("NULL")) return new Lit { V = null, Type = SqlType.Int };
                if (take("("))
                {
                    Expr e = expr();
                    expect(")");
                    return e;
                }
                if (isKw("CAST"))
                {
                    p++;
                    expect("(");
                    Expr e = expr();
                    if (!take("AS")) throw syntax(cur);
                    string typeName = name();
                    var args = new List<int>();
                    if (take("("))
                    {
                        do { args.Add(isKw("max") ? -1 : int.Parse(cur.Text)); p++; } while (take(","));
                        expect(")");
                    }
                    expect(")");
                    return new Cast { A = e, Type = SqlType.parse(typeName, args) };
                }
                var parts = new List<string> { name() };
                while (take(".")) parts.Add(name());
                if (!take("("))
                    return new Col { Parts = parts.ToArray() };
                string fn = parts[parts.Count - 1].ToUpperInvariant();
                if (parts.Count > 1 && !(fn == "AGENT_DATETIME" && string.Join(".", parts).Equals("msdb.dbo.agent_datetime", StringComparison.OrdinalIgnoreCase)))
                    throw new SqlError(4121, 16, "Cannot find either column \"" + parts[0] + "\" or the user-defined function or aggregate \"" + string.Join(".", parts) + "\", or the name is ambiguous.");
                if (fn == "SUM" || fn == "COUNT" || fn == "MIN" || fn == "MAX")
                {
                    Expr a = fn == "COUNT" && take("*") ? null : expr();
                    expect(")");
                    return new Agg { Name = fn, A = a };
                }
                var fargs = new List<Expr>();
                if (!isOp(")")) do fargs.Add(expr()); while (take(","));
                expect(")");
                return new Func { Name = fn, Args = fargs };
            }
        }
    }

    // Conversions and comparisons of values (integers are long, bit is long 0/1, float/real double, decimal decimal)
    static class Conv
    {
        public static decimal toDecimal(object v) { return v is double ? (decimal)(double)v : Convert.ToDecimal(v, CultureInfo.InvariantCulture); }

        public static string toString(object v)
        {
            if (v == null) return null;
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (v is Guid) return v.ToString().ToUpperInvariant();
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        public static object to(object v, SqlType t)
        {
            if (v == null) return null;
            try
            {
                switch (t.K)
                {
                    case K.TinyInt: case K.SmallInt: case K.Int: case K.BigInt:
                        return v is string ? long.Parse(((string)v).Trim(), CultureInfo.InvariantCulture) : (long)Math.Truncate(toDecimal(v));
                    case K.Bit: return (v is string ? long.Parse(((string)v).Trim()) : toDecimal(v)) != 0 ? 1L : 0L;
                    case K.Real: case K.Float: return Convert.ToDouble(v, CultureInfo.InvariantCulture);
                    case K.Decimal: return Math.Round(v is string ? decimal.Parse(((string)v).Trim(), CultureInfo.InvariantCulture) : toDecimal(v), t.S, MidpointRounding.AwayFromZero);
                    case K.DateTime: return v is string ? DateTime.Parse((string)v, CultureInfo.InvariantCulture) : (DateTime)v;
                    case K.Guid: return v is string ? new Guid((string)v) : (Guid)v;
                    case K.VarBinary: return v is byte[] ? v : Encoding.Unicode.GetBytes(toString(v));
                    default: return toString(v);
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                throw new SqlError(245, 16, "Conversion failed when converting the value '" + toString(v) + "' to data type " + t.K.ToString().ToLowerInvariant() + ".");
            }
        }

        // SQL Server order: strings case-insensitive without trailing blanks; a string against a number is converted
        public static int compare(object a, object b)
        {
            if (a is string && b is string)
                return string.Compare(((string)a).TrimEnd(' '), ((string)b).TrimEnd(' '), StringComparison.OrdinalIgnoreCase);
            if (a is DateTime || b is DateTime)
                return ((DateTime)to(a, SqlType.DateTime)).CompareTo((DateTime)to(b, SqlType.DateTime));
            if (a is Guid && b is Guid) return ((Guid)a).CompareTo((Guid)b);
            if (a is double || b is double)
                return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
            return toDecimal(a is string ? to(a, SqlType.dec(38, 10)) : a).CompareTo(toDecimal(b is string ? to(b, SqlType.dec(38, 10)) : b));
        }
    }
}
