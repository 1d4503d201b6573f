// Stand-in for SQL Server, which can't be had on this machine: a small TDS 7.4 server on 127.0.0.1
// that speaks enough of the protocol for Mono's System.Data.SqlClient (prelogin without encryption,
// login, SQL batches, RPC requests and transaction requests) and hands the SQL to SQLite
// (Microsoft.Data.Sqlite), one SQLite connection per client connection.
// Usage: dotnet SqlServerStub.dll [port] [database file] [user] [password] [schema.sql]
using System.Collections.Concurrent;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

static class Program
{
    internal static string DatabaseFile, User, Password;

    // "create procedure NAME @p type, ... as BODY" batches, kept by name for RPC requests
    internal static readonly ConcurrentDictionary<string, string> Procedures = new(StringComparer.OrdinalIgnoreCase);

    static int Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
        DatabaseFile = args.Length > 1 ? args[1] : "stub.db";
        User = args.Length > 2 ? args[2] : "sa";
        Password = args.Length > 3 ? args[3] : "sa";
        if (args.Length > 4)
        {
            var schema = new Session(null);
            schema.Batch(File.ReadAllText(args[4]));
            if (schema.LastError != null)
            {
                Console.Error.WriteLine("schema: " + schema.LastError);
                return 1;
            }
        }

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{port}, SQLite database {DatabaseFile}");
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new Session(client.GetStream()).Run()) { IsBackground = true }.Start();
        }
    }
}

class Session
{
    const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static long transactionIds;

    readonly Stream stream;
    readonly MemoryStream output = new();
    readonly BinaryWriter w;
    SqliteConnection db;
    SqliteTransaction tx;
    long txId;
    int packetSize = 4096;
    public string LastError;

    public Session(Stream stream)
    {
        this.stream = stream;
        w = new BinaryWriter(output);
        db = new SqliteConnection("Data Source=" + Program.DatabaseFile);
        db.Open();
    }

    public void Run()
    {
        try
        {
            while (ReadMessage(out byte type, out byte status, out BinaryReader r))
            {
                output.SetLength(0);
                LastError = null;
                if ((status & 0x18) != 0 && tx != null)
                {
                    // the client reset a pooled connection: its transaction ends, as on SQL Server
                    tx.Rollback();
                    tx = null;
                }

                bool open = true;
                switch (type)
                {
                    // The pre-login reply offers no encryption, so the login, password included,
                    // travels unencrypted. SQL Server encrypts at least the login packet.
                    case 0x12: PreLogin(); break;
                    case 0x10: open = Login(r); break;
                    case 0x01: SkipHeaders(r); Batch(ReadRest(r)); break;
                    case 0x03: SkipHeaders(r); Rpc(r); break;
                    case 0x0E: SkipHeaders(r); TransactionRequest(r); break;
                    default: Error(0, 16, "unsupported request " + type); DoneToken(Done, DoneError, 0, 0); break;
                }

                Flush();
                if (!open)
                {
                    break;
                }
            }
        }
        catch (IOException)
        {
        }
        finally
        {
            stream.Dispose();
            db.Dispose();
        }
    }

    bool ReadMessage(out byte type, out byte status, out BinaryReader reader)
    {
        var message = new MemoryStream();
        byte[] header = new byte[8];
        type = status = 0;
        reader = null;
        do
        {
            if (stream.ReadAtLeast(header, 8, false) < 8)
            {
                return false;
            }

            type = header[0];
            status = header[1];
            byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(data);
            message.Write(data);
        }
        while ((status & 0x01) == 0);

        message.Position = 0;
        reader = new BinaryReader(message, Encoding.Unicode);
        return true;
    }

    void Flush()
    {
        byte[] data = output.ToArray();
        int offset = 0;
        byte packetId = 1;
        do
        {
            int size = Math.Min(packetSize - 8, data.Length - offset);
            int length = size + 8;
            byte last = offset + size == data.Length ? (byte)1 : (byte)0;
            stream.Write(new byte[] { 0x04, last, (byte)(length >> 8), (byte)length, 0, 0, packetId++, 0 });
            stream.Write(data, offset, size);
            offset += size;
        }
        while (offset < data.Length);
    }

    static void SkipHeaders(BinaryReader r) => r.BaseStream.Position = r.ReadUInt32();

    static string ReadRest(BinaryReader r) =>
        Encoding.Unicode.GetString(r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position)));

    static string ReadString(BinaryReader r, int chars) => Encoding.Unicode.GetString(r.ReadBytes(chars * 2));

    void PreLogin()
    {
        // VERSION, ENCRYPTION (NOT_SUP: login goes in the clear), INSTOPT, THREADID, MARS, terminator
        w.Write(new byte[] { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF });
        w.Write(new byte[] { 15, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 });
    }

    bool Login(BinaryReader r)
    {
        byte[] d = r.ReadBytes((int)r.BaseStream.Length);
        string Field(int at, bool password = false)
        {
            int offset = BitConverter.ToUInt16(d, at), length = BitConverter.ToUInt16(d, at + 2) * 2;
            byte[] text = d.Skip(offset).Take(length).ToArray();
            if (password)
            {
                text = text.Select(b => (byte)(((b ^ 0xA5) << 4 | (b ^ 0xA5) >> 4) & 0xFF)).ToArray();
            }

            return Encoding.Unicode.GetString(text);
        }

        string user = Field(40), database = Field(68);
        // Only the single user and password given on the command line are accepted. The requested
        // database is echoed back without checking that it exists, and every database name reaches
        // the same SQLite file, whereas SQL Server refuses a login to a database it lacks.
        if (user != Program.User || Field(44, true) != Program.Password)
        {
            Error(18456, 14, $"Login failed for user '{user}'.");
            DoneToken(Done, DoneError, 0, 0);
            return false;
        }

        Token(0xAD, b =>
        {
            b.Write((byte)1);
            b.Write(new byte[] { 0x74, 0, 0, 4 });
            BVarChar(b, "SQLite stand-in");
            b.Write(new byte[] { 15, 0, 0, 0 });
        });
        EnvChange(1, VarChar(database == "" ? "master" : database), VarChar("master"));
        EnvChange(7, VarByte(Collation), VarByte());
        packetSize = (int)BitConverter.ToUInt32(d, 8);
        EnvChange(4, VarChar(packetSize.ToString()), VarChar("4096"));
        DoneToken(Done, 0, 0, 0);
        return true;
    }

    public void Batch(string sql)
    {
        Match create = Regex.Match(sql, @"^\s*create\s+proc(?:edure)?\s+([^\s(]+)(.*?)\bas\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (create.Success)
        {
            // Only the body text is kept, in memory. Parameter declarations are dropped, and the
            // procedures vanish when the stub stops, whereas SQL Server stores procedures in the
            // database.
            Program.Procedures[create.Groups[1].Value.Replace("[", "").Replace("]", "")] = create.Groups[3].Value;
            DoneToken(Done, 0, 0, 0);
        }
        else
        {
            // a batch that is only a kept procedure's name runs it
            Execute(Program.Procedures.TryGetValue(sql.Trim(), out string body) ? body : sql, new List<SqliteParameter>(), Done);
        }
    }

    void Rpc(BinaryReader r)
    {
        ushort nameLength = r.ReadUInt16();
        // Of the procedures that are sent by number instead of by name, only sp_executesql is
        // known here. Any other number gives an empty name and a "could not find" error, whereas
        // SQL Server runs those procedures.
        string name = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "") : ReadString(r, nameLength);
        r.ReadUInt16();
        var parameters = new List<SqliteParameter>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string parameterName = ReadString(r, r.ReadByte());
            r.ReadByte();
            parameters.Add(new SqliteParameter(parameterName, ReadValue(r) ?? DBNull.Value));
        }

        string body;
        if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            // @stmt and @params come first, the statement's own parameters after them
            body = (string)parameters[0].Value;
            parameters.RemoveRange(0, 2);
        }
        else if (!Program.Procedures.TryGetValue(name.Replace("[", "").Replace("]", ""), out body))
        {
            Error(2812, 16, $"Could not find stored procedure '{name}'.");
            DoneToken(DoneProc, DoneError, 0, 0);
            return;
        }

        bool ok = Execute(body, parameters, DoneInProc);
        // The return status is always 0 on success, whatever RETURN the body holds, whereas SQL
        // Server sends the procedure's own return value.
        Token(0x79, b => b.Write(ok ? 0 : -6), false);
        DoneToken(DoneProc, ok ? (ushort)0 : DoneError, 0, 0);
    }

    static object ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0x26: // INTN
            case 0x68: // BITN
            case 0x6D: // FLTN
            case 0x6F: // DATETIMN
                r.ReadByte();
                byte length = r.ReadByte();
                if (length == 0)
                {
                    return null;
                }

                if (type == 0x6D)
                {
                    return length == 4 ? r.ReadSingle() : r.ReadDouble();
                }

                if (type == 0x6F)
                {
                    DateTime date = length == 4 ? new DateTime(1900, 1, 1).AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16())
                        : new DateTime(1900, 1, 1).AddDays(r.ReadInt32()).AddMilliseconds(r.ReadUInt32() * 10 / 3.0);
                    // Datetime parameters reach SQLite as text in this format rather than as a
                    // date type.
                    return date.ToString("yyyy-MM-dd HH:mm:ss.fff");
                }

                return length == 1 ? r.ReadByte() : length == 2 ? r.ReadInt16() : length == 4 ? r.ReadInt32() : r.ReadInt64();
            case 0xE7: // NVARCHAR
            case 0xEF: // NCHAR
            case 0xA7: // VARCHAR
            case 0xAF: // CHAR
            case 0xA5: // VARBINARY
            case 0xAD: // BINARY
                bool text = type != 0xA5 && type != 0xAD;
                ushort maxLength = r.ReadUInt16();
                if (text)
                {
                    r.ReadBytes(5);
                }

                byte[] data;
                if (maxLength == 0xFFFF)
                {
                    if (r.ReadUInt64() == ulong.MaxValue)
                    {
                        return null;
                    }

                    var chunks = new MemoryStream();
                    for (uint chunk = r.ReadUInt32(); chunk != 0; chunk = r.ReadUInt32())
                    {
                        chunks.Write(r.ReadBytes((int)chunk));
                    }

                    data = chunks.ToArray();
                }
                else
                {
                    ushort valueLength = r.ReadUInt16();
                    if (valueLength == 0xFFFF)
                    {
                        return null;
                    }

                    data = r.ReadBytes(valueLength);
                }

                return !text ? data : type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
            default:
                throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
        }
    }

    void TransactionRequest(BinaryReader r)
    {
        ushort request = r.ReadUInt16();
        if (request == 5)
        {
            IsolationLevel[] levels = { IsolationLevel.Unspecified, IsolationLevel.ReadUncommitted, IsolationLevel.ReadCommitted, IsolationLevel.RepeatableRead, IsolationLevel.Serializable, IsolationLevel.Serializable };
            tx = db.BeginTransaction(levels[r.ReadByte()]);
            txId = Interlocked.Increment(ref transactionIds);
            EnvChange(8, VarByte(BitConverter.GetBytes(txId)), VarByte());
        }
        else if (tx != null)
        {
            try
            {
                if (request == 7)
                {
                    tx.Commit();
                }
                else
                {
                    tx.Rollback();
                }
            }
            catch (SqliteException e)
            {
                // The error number sent is SQLite's error code, not a SQL Server error number.
                Error(e.SqliteErrorCode, 16, e.Message);
            }

            tx = null;
            EnvChange(request == 7 ? (byte)9 : (byte)10, VarByte(), VarByte(BitConverter.GetBytes(txId)));
        }

        DoneToken(Done, LastError == null ? (ushort)0 : DoneError, 0, 0);
    }

    bool Execute(string sql, List<SqliteParameter> parameters, byte done)
    {
        using SqliteCommand command = db.CreateCommand();
        command.CommandText = sql;
        command.Transaction = tx;
        command.Parameters.AddRange(parameters);
        int affected;
        try
        {
            using SqliteDataReader reader = command.ExecuteReader();
            do
            {
                if (reader.FieldCount > 0)
                {
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }

                    WriteResult(reader, rows);
                    DoneToken(done, DoneMore | DoneCount, 0xC1, rows.Count);
                }
            }
            while (reader.NextResult());
            affected = reader.RecordsAffected;
        }
        catch (SqliteException e)
        {
            Error(e.SqliteErrorCode, 16, e.Message);
            DoneToken(done, (ushort)(DoneError | (done == Done ? 0 : DoneMore)), 0, 0);
            return false;
        }

        ushort status = (ushort)((affected >= 0 ? DoneCount : 0) | (done == Done ? 0 : DoneMore));
        DoneToken(done, status, 0xC3, Math.Max(affected, 0));
        return true;
    }

    void WriteResult(SqliteDataReader reader, List<object[]> rows)
    {
        // each column gets the SQL Server type that holds its SQLite values:
        // int or bigint, float, varbinary(max), or else nvarchar(max)
        var types = new byte[reader.FieldCount];
        w.Write((byte)0x81);
        w.Write((ushort)reader.FieldCount);
        for (int i = 0; i < reader.FieldCount; i++)
        {
            var values = rows.Select(row => row[i]).Where(v => v != DBNull.Value).ToList();
            // Column types come from the values returned, not from the declared columns. For
            // example, an int column whose values are all null is reported as nvarchar(max),
            // whereas SQL Server reports the declared type.
            types[i] = values.Count == 0 || values.Any(v => v is string) ? (byte)0xE7
                : values.All(v => v is long l && l >= int.MinValue && l <= int.MaxValue) ? (byte)4
                : values.All(v => v is long) ? (byte)8
                : values.All(v => v is long || v is double) ? (byte)0x6D
                : values.All(v => v is byte[]) ? (byte)0xA5 : (byte)0xE7;
            w.Write(0);
            w.Write((ushort)0x0001);
            switch (types[i])
            {
                case 4: case 8: w.Write((byte)0x26); w.Write(types[i]); break;
                case 0x6D: w.Write((byte)0x6D); w.Write((byte)8); break;
                case 0xA5: w.Write((byte)0xA5); w.Write((ushort)0xFFFF); break;
                default: w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); break;
            }

            BVarChar(w, reader.GetName(i));
        }

        foreach (object[] row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < row.Length; i++)
            {
                object value = row[i];
                if (types[i] == 0xE7 || types[i] == 0xA5)
                {
                    if (value == DBNull.Value)
                    {
                        w.Write(ulong.MaxValue);
                        continue;
                    }

                    byte[] data = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                    w.Write((ulong)data.Length);
                    if (data.Length > 0)
                    {
                        w.Write(data.Length);
                        w.Write(data);
                    }

                    w.Write(0);
                }
                else if (value == DBNull.Value)
                {
                    w.Write((byte)0);
                }
                else if (types[i] == 0x6D)
                {
                    w.Write((byte)8);
                    w.Write(Convert.ToDouble(value));
                }
                else
                {
                    w.Write(types[i]);
                    if (types[i] == 4)
                    {
                        w.Write((int)(long)value);
                    }
                    else
                    {
                        w.Write((long)value);
                    }
                }
            }
        }
    }

    void Token(byte type, Action<BinaryWriter> body, bool withLength = true)
    {
        var data = new MemoryStream();
        body(new BinaryWriter(data));
        w.Write(type);
        if (withLength)
        {
            w.Write((ushort)data.Length);
        }

        w.Write(data.ToArray());
    }

    void DoneToken(byte token, ushort status, ushort command, long count)
    {
        w.Write(token);
        w.Write(status);
        w.Write(command);
        w.Write(count);
    }

    void Error(int number, byte severity, string message)
    {
        LastError = message;
        Token(0xAA, b =>
        {
            b.Write(number);
            b.Write((byte)1);
            b.Write(severity);
            b.Write((ushort)message.Length);
            b.Write(Encoding.Unicode.GetBytes(message));
            BVarChar(b, "127.0.0.1");
            BVarChar(b, "");
            b.Write(1);
        });
    }

    void EnvChange(byte type, byte[] newValue, byte[] oldValue) =>
        Token(0xE3, b => { b.Write(type); b.Write(newValue); b.Write(oldValue); });

    static byte[] VarChar(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();

    static byte[] VarByte(byte[] data = null) => new[] { (byte)(data?.Length ?? 0) }.Concat(data ?? Array.Empty<byte>()).ToArray();

    static void BVarChar(BinaryWriter b, string s) => b.Write(VarChar(s));
}
