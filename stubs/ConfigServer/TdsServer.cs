// Replacement for the MPF configuration database on SQL Server, which cannot run here: it listens on 127.0.0.1,
// speaks as much TDS as System.Data.SqlClient uses (prelogin without encryption; login, its SSPI blob accepted
// unchecked; SQL batches; RPC by name and sp_executesql with NVARCHAR and INT parameters; transactions) and hands
// each statement to SQLite. Results come back as INT and NVARCHAR(MAX) columns, failures as ERROR tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Mono.Data.Sqlite;

namespace ConfigServer
{
    public sealed class TdsServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly string databaseFile;
        private readonly string database;
        private readonly string site;

        /// <summary>A server on 127.0.0.1 (port 0: any free port) for the database file, named database and site.</summary>
        public TdsServer(int port, string databaseFile, string database, string site)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.databaseFile = databaseFile;
            this.database = database;
            this.site = site;
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Creates the database where it is new and starts listening; then names the server, database and site in the
        /// MPF client's registry values, as the provisioning system's setup does.
        /// </summary>
        public void Start()
        {
            ConfigDatabase.Create(databaseFile, site);
            listener.Start();
            using (RegistryKey client = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Provisioning"))
            {
                client.SetValue("Configuration Server", "127.0.0.1," + Port.ToString(CultureInfo.InvariantCulture));
                client.SetValue("Configuration Database", database);
                client.SetValue("Site", site);
                client.Flush();
            }
            Thread accept = new Thread(Accept);
            accept.IsBackground = true;
            accept.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TdsSession session = new TdsSession(listener.AcceptTcpClient(), databaseFile);
                    Thread thread = new Thread(session.Run);
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            catch (SocketException)
            {
                // the listener was stopped
            }
        }
    }

    /// <summary>One client's connection: each request message is answered with one reply message.</summary>
    internal sealed class TdsSession
    {
        private const byte SqlBatch = 1;
        private const byte Rpc = 3;
        private const byte Reply = 4;
        private const byte TransactionManager = 14;
        private const byte Login = 16;
        private const byte Prelogin = 18;
        private const byte DoneToken = 0xFD;
        private const byte DoneProcToken = 0xFE;
        private const byte DoneInProcToken = 0xFF;
        private const ushort DoneMore = 0x01;
        private const ushort DoneError = 0x02;
        private const ushort DoneCount = 0x10;
        private const int MaxPacketBody = 4088;

        // SQL_Latin1_General_CP1_CI_AS
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static long transactionCount;

        private readonly TcpClient client;
        private readonly string databaseFile;
        private Stream stream;
        private SqliteConnection database;
        private long transaction;

        internal TdsSession(TcpClient client, string databaseFile)
        {
            this.client = client;
            this.databaseFile = databaseFile;
        }

        internal void Run()
        {
            using (client)
            using (database = ConfigDatabase.Open(databaseFile))
            {
                stream = client.GetStream();
                byte type;
                byte[] message;
                try
                {
                    while ((message = Read(out type)) != null)
                    {
                        Send(Answer(type, message));
                    }
                }
                catch (IOException)
                {
                    // the client went away
                }
            }
        }

        private byte[] Answer(byte type, byte[] message)
        {
            MemoryStream reply = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(reply);
            try
            {
                switch (type)
                {
                    case Prelogin:
                        // VERSION 11.0 at offset 11, ENCRYPTION at offset 17: not supported
                        writer.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 11, 0, 0, 0, 0, 0, 2 });
                        break;
                    case Login:
                        // The login message is never read, so every user name, password and
                        // database in it is acknowledged alike. SQL Server checks the login and
                        // switches to the requested database.
                        WriteLoginAck(writer);
                        break;
                    case SqlBatch:
                        int headers = BitConverter.ToInt32(message, 0);
                        Execute(writer, Encoding.Unicode.GetString(message, headers, message.Length - headers), new List<SqliteParameter>(), false);
                        break;
                    case Rpc:
                        ExecuteRpc(writer, message);
                        break;
                    case TransactionManager:
                        ExecuteTransactionRequest(writer, message);
                        break;
                    default:
                        // Attention (cancel) and bulk load messages end up here and are answered
                        // with an error. SQL Server would cancel the running request or load the
                        // rows instead.
                        throw new NotSupportedException("TDS message type " + type + " is not supported.");
                }
            }
            catch (Exception e)
            {
                reply.SetLength(0);
                WriteError(writer, e.Message);
                WriteDone(writer, DoneToken, DoneError, 0);
            }
            writer.Flush();
            return reply.ToArray();
        }

        /// <summary>
        /// Only the collation change comes before the LOGINACK here. SQL Server's login response
        /// also carries ENVCHANGE tokens for the database, language and packet size.
        /// </summary>
        private static void WriteLoginAck(BinaryWriter writer)
        {
            // ENVCHANGE 7: the SQL collation
            writer.Write((byte)0xE3);
            writer.Write((ushort)8);
            writer.Write((byte)7);
            writer.Write((byte)Collation.Length);
            writer.Write(Collation);
            writer.Write((byte)0);

            // LOGINACK: TDS 7.4, interface T-SQL
            byte[] name = Encoding.Unicode.GetBytes("MPF Configuration");
            writer.Write((byte)0xAD);
            writer.Write((ushort)(10 + name.Length));
            writer.Write((byte)1);
            writer.Write(new byte[] { 0x74, 0, 0, 4 });
            writer.Write((byte)(name.Length / 2));
            writer.Write(name);
            writer.Write(new byte[] { 11, 0, 0, 0 });
            WriteDone(writer, DoneToken, 0, 0);
        }

        /// <summary>RPC: sp_executesql (its statement, declarations, then values) or a stored procedure by name.</summary>
        private void ExecuteRpc(BinaryWriter writer, byte[] message)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(message));
            reader.BaseStream.Position = reader.ReadInt32();
            ushort nameLength = reader.ReadUInt16();
            string procedure = nameLength == 0xFFFF ? "#" + reader.ReadUInt16().ToString(CultureInfo.InvariantCulture) : Encoding.Unicode.GetString(reader.ReadBytes(nameLength * 2));
            reader.ReadUInt16();

            List<SqliteParameter> parameters = new List<SqliteParameter>();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                string name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
                // The parameter's status flags are skipped, so an output parameter is read like an
                // input and no RETURNVALUE token comes back, unlike SQL Server.
                reader.ReadByte();
                parameters.Add(new SqliteParameter(name, ReadValue(reader)));
            }

            string sql;
            // Of the procedures that SQL Server knows by number, only 10 (sp_executesql) is run
            // this way. Any other number goes to the name lookup as "#" followed by the number.
            if (procedure == "#10" || procedure == "sp_executesql")
            {
                sql = (string)parameters[0].Value;
                parameters.RemoveRange(0, Math.Min(2, parameters.Count));
            }
            else if (!ConfigDatabase.StoredProcedures.TryGetValue(procedure, out sql))
            {
                throw new InvalidOperationException("Could not find stored procedure '" + procedure + "'.");
            }
            Execute(writer, sql, parameters, true);
        }

        private static object ReadValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            if (type == 0x26)
            {
                // INTN
                reader.ReadByte();
                byte length = reader.ReadByte();
                return length == 0 ? DBNull.Value : length == 4 ? (object)reader.ReadInt32() : reader.ReadInt64();
            }
            if (type != 0xE7)
            {
                throw new NotSupportedException("TDS parameter type 0x" + type.ToString("X2", CultureInfo.InvariantCulture) + " is not supported.");
            }

            // NVARCHAR(n), or NVARCHAR(MAX) in chunks
            ushort maxLength = reader.ReadUInt16();
            reader.ReadBytes(Collation.Length);
            if (maxLength != 0xFFFF)
            {
                ushort size = reader.ReadUInt16();
                return size == 0xFFFF ? DBNull.Value : (object)Encoding.Unicode.GetString(reader.ReadBytes(size));
            }
            if (reader.ReadUInt64() == ulong.MaxValue)
            {
                return DBNull.Value;
            }
            MemoryStream text = new MemoryStream();
            for (int chunk = reader.ReadInt32(); chunk > 0; chunk = reader.ReadInt32())
            {
                text.Write(reader.ReadBytes(chunk), 0, chunk);
            }
            return Encoding.Unicode.GetString(text.ToArray());
        }

        private void Execute(BinaryWriter writer, string sql, List<SqliteParameter> parameters, bool rpc)
        {
            int recordsAffected;
            using (SqliteCommand command = new SqliteCommand(sql, database))
            {
                command.Parameters.AddRange(parameters.ToArray());
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                        {
                            WriteResultSet(writer, reader, rpc ? DoneInProcToken : DoneToken);
                        }
                    }
                    while (reader.NextResult());
                    recordsAffected = reader.RecordsAffected;
                }
            }

            if (rpc)
            {
                // RETURNSTATUS 0
                writer.Write((byte)0x79);
                // The status is 0 for every call, whereas SQL Server returns the value of the
                // procedure's RETURN statement.
                writer.Write(0);
            }
            WriteDone(writer, rpc ? DoneProcToken : DoneToken, DoneCount, Math.Max(0, recordsAffected));
        }

        /// <summary>A result set: integer columns as INT, all others as NVARCHAR(MAX).</summary>
        private static void WriteResultSet(BinaryWriter writer, SqliteDataReader reader, byte doneToken)
        {
            int count = reader.FieldCount;
            bool[] integer = new bool[count];
            for (int i = 0; i < count; i++)
            {
                integer[i] = reader.GetDataTypeName(i).ToUpperInvariant().Contains("INT");
            }
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[count];
                reader.GetValues(row);
                rows.Add(row);
            }
            for (int i = 0; i < count; i++)
            {
                int column = i;
                if (rows.Exists(row => row[column] != DBNull.Value))
                {
                    integer[i] = rows.TrueForAll(row => row[column] == DBNull.Value || row[column] is long);
                }
            }

            writer.Write((byte)0x81);
            writer.Write((ushort)count);
            for (int i = 0; i < count; i++)
            {
                writer.Write(0);
                writer.Write((ushort)1);
                if (integer[i])
                {
                    writer.Write(new byte[] { 0x26, 4 });
                }
                else
                {
                    writer.Write((byte)0xE7);
                    writer.Write((ushort)0xFFFF);
                    writer.Write(Collation);
                }
                byte[] name = Encoding.Unicode.GetBytes(reader.GetName(i));
                writer.Write((byte)(name.Length / 2));
                writer.Write(name);
            }

            foreach (object[] row in rows)
            {
                writer.Write((byte)0xD1);
                for (int i = 0; i < count; i++)
                {
                    if (integer[i])
                    {
                        writer.Write((byte)(row[i] == DBNull.Value ? 0 : 4));
                        if (row[i] != DBNull.Value)
                        {
                            writer.Write(Convert.ToInt32(row[i], CultureInfo.InvariantCulture));
                        }
                    }
                    else if (row[i] == DBNull.Value)
                    {
                        writer.Write(ulong.MaxValue);
                    }
                    else
                    {
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[i], CultureInfo.InvariantCulture));
                        writer.Write((ulong)text.Length);
                        if (text.Length > 0)
                        {
                            writer.Write(text.Length);
                            writer.Write(text);
                        }
                        writer.Write(0);
                    }
                }
            }
            WriteDone(writer, doneToken, DoneMore | DoneCount, rows.Count);
        }

        /// <summary>Begin, commit or rollback of a transaction, answered with its ENVCHANGE.</summary>
        private void ExecuteTransactionRequest(BinaryWriter writer, byte[] message)
        {
            ushort request = BitConverter.ToUInt16(message, BitConverter.ToInt32(message, 0));
            // Only begin, commit and rollback are mapped, and a save point request (9) is refused,
            // which SQL Server would carry out. The isolation level in a begin request is not read
            // either.
            string sql = request == 5 ? "BEGIN" : request == 7 ? "COMMIT" : request == 8 ? "ROLLBACK" : null;
            if (sql == null)
            {
                throw new NotSupportedException("Transaction request " + request + " is not supported.");
            }
            using (SqliteCommand command = new SqliteCommand(sql, database))
            {
                command.ExecuteNonQuery();
            }

            writer.Write((byte)0xE3);
            writer.Write((ushort)11);
            if (request == 5)
            {
                transaction = Interlocked.Increment(ref transactionCount);
                writer.Write((byte)8);
                writer.Write((byte)8);
                writer.Write(transaction);
                writer.Write((byte)0);
            }
            else
            {
                writer.Write((byte)(request == 7 ? 9 : 10));
                writer.Write((byte)0);
                writer.Write((byte)8);
                writer.Write(transaction);
            }
            WriteDone(writer, DoneToken, 0, 0);
        }

        private static void WriteError(BinaryWriter writer, string text)
        {
            byte[] message = Encoding.Unicode.GetBytes(text);
            byte[] server = Encoding.Unicode.GetBytes("ConfigServer");
            writer.Write((byte)0xAA);
            writer.Write((ushort)(14 + message.Length + server.Length));
            writer.Write(50000);
            writer.Write((byte)1);
            writer.Write((byte)16);
            writer.Write((ushort)(message.Length / 2));
            writer.Write(message);
            writer.Write((byte)(server.Length / 2));
            writer.Write(server);
            writer.Write((byte)0);
            writer.Write(1);
        }

        private static void WriteDone(BinaryWriter writer, byte token, ushort status, long count)
        {
            writer.Write(token);
            writer.Write(status);
            writer.Write((ushort)0);
            writer.Write(count);
        }

        /// <summary>Reads a whole message, whatever packets it comes in; null when the client has gone.</summary>
        private byte[] Read(out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(header))
                {
                    return null;
                }
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - header.Length];
                if (!ReadFully(body))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 1) == 0);
            return message.ToArray();
        }

        private bool ReadFully(byte[] buffer)
        {
            for (int read = 0, count; read < buffer.Length; read += count)
            {
                count = stream.Read(buffer, read, buffer.Length - read);
                if (count == 0)
                {
                    return false;
                }
            }
            return true;
        }

        private void Send(byte[] reply)
        {
            byte packet = 1;
            for (int offset = 0; offset < reply.Length; offset += MaxPacketBody, packet++)
            {
                int size = Math.Min(MaxPacketBody, reply.Length - offset);
                int length = size + 8;
                byte status = (byte)(offset + size == reply.Length ? 1 : 0);
                // The header's SPID bytes stay 0, while SQL Server puts the session's process id
                // there.
                stream.Write(new byte[] { Reply, status, (byte)(length >> 8), (byte)length, 0, 0, packet, 0 }, 0, 8);
                stream.Write(reply, offset, size);
            }
        }
    }
}
