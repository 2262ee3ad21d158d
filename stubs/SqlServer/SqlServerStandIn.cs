// A stand-in for SQL Server, for running and testing Employee Details here. It listens on
// loopback, speaks the part of TDS 7.4 that System.Data.SqlClient uses for this program
// (pre-login, login without encryption, RPC calls of stored procedures) and runs the procedures
// of the schema script in an in-memory SQLite database. Nothing outlives its run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// Loads the schema script into SQLite when built, then Start accepts loopback clients, each on
    /// its own thread that rebuilds TDS messages from packets, answers pre-login and login with
    /// fixed replies, and runs RPC calls against the kept procedure bodies under a lock on the one
    /// shared connection.
    /// </summary>
    public class SqlServerStandIn
    {
        // Latin1_General, code page 1252.
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        readonly Dictionary<string, string> procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Arguments: the schema script, then the port (1433 unless given).
        /// </summary>
        public static void Main(string[] args)
        {
            int port = new SqlServerStandIn(args[0]).Start(args.Length > 1 ? int.Parse(args[1]) : 1433);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Runs each batch of the script in SQLite, except CREATE PROCEDURE, whose body (the text
        /// after its AS) is kept under the procedure's name.
        /// </summary>
        public SqlServerStandIn(string scriptPath)
        {
            db.Open();
            foreach (string batch in Regex.Split(File.ReadAllText(scriptPath), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                Match procedure = Regex.Match(batch, @"\bCREATE\s+PROC(?:EDURE)?\s+(\w+).*?\bAS\b(.*)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                if (procedure.Success)
                    procedures[procedure.Groups[1].Value] = procedure.Groups[2].Value.Trim();
                else if (batch.Trim().Length > 0)
                    using (var command = new SqliteCommand(batch, db))
                        command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Listens on 127.0.0.1 (port 0 takes a free one), one thread per client, and returns the port.
        /// </summary>
        public int Start(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        byte[] header = new byte[8];
                        var message = new MemoryStream();
                        do
                        {
                            stream.ReadExactly(header);
                            byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                            stream.ReadExactly(body);
                            message.Write(body);
                        } while ((header[1] & 0x01) == 0);
                        message.Position = 0;

                        var reply = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                        if (header[0] == 0x12)
                            // VERSION and ENCRYPTION (0x02: not supported), then their data.
                            reply.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });
                        else if (header[0] == 0x10)
                            Login(reply);
                        else if (header[0] == 0x03)
                            lock (db)
                                Rpc(new BinaryReader(message, Encoding.Unicode), reply);
                        else
                            return;
                        Send(stream, ((MemoryStream)reply.BaseStream).ToArray());
                    }
                }
                catch (Exception)
                {
                    // The client went away, or sent what the stand-in does not speak: drop it.
                }
            }
        }

        static void Send(Stream stream, byte[] data)
        {
            const int size = 4088;
            for (int offset = 0; ; offset += size)
            {
                int length = Math.Min(size, data.Length - offset);
                bool last = offset + length == data.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 1, 0 });
                stream.Write(data, offset, length);
                if (last)
                    return;
            }
        }

        /// <summary>
        /// Nothing in the login request is read, so any user name and password succeed, unlike SQL
        /// Server, which checks them.
        /// </summary>
        static void Login(BinaryWriter w)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)8);
            w.Write((byte)7);
            w.Write((byte)5);
            w.Write(Collation);
            w.Write((byte)0);

            string name = "SqlServer stand-in";
            w.Write((byte)0xAD);
            w.Write((ushort)(10 + 2 * name.Length));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Write((byte)name.Length);
            w.Write(name.ToCharArray());
            w.Write(new byte[] { 16, 0, 0, 0 });
            Done(w, 0xFD, 0, 0);
        }

        /// <summary>
        /// Runs the named procedure's body with the request's parameters bound by name.
        /// </summary>
        void Rpc(BinaryReader r, BinaryWriter w)
        {
            r.ReadBytes(r.ReadInt32() - 4);
            string name = new string(r.ReadChars(r.ReadUInt16()));
            r.ReadUInt16();
            var command = new SqliteCommand { Connection = db };
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string parameter = new string(r.ReadChars(r.ReadByte()));
                r.ReadByte();
                // Only nullable int and varchar parameters are read here, while SQL Server accepts
                // every TDS type; any other type throws and the connection is dropped.
                byte type = r.ReadByte();
                object value;
                if (type == 0x26)
                {
                    r.ReadByte();
                    value = r.ReadByte() == 0 ? DBNull.Value : r.ReadInt32();
                }
                else if (type == 0xA7)
                {
                    r.ReadBytes(2 + 5);
                    ushort length = r.ReadUInt16();
                    value = length == 0xFFFF ? DBNull.Value : Encoding.Latin1.GetString(r.ReadBytes(length));
                }
                else
                    throw new NotSupportedException("TDS type " + type);
                command.Parameters.AddWithValue(parameter, value);
            }

            if (!procedures.TryGetValue(name, out string body))
            {
                Error(w, "Could not find stored procedure '" + name + "'.", name);
                return;
            }
            command.CommandText = body;
            try
            {
                using (SqliteDataReader reader = command.ExecuteReader())
                    Done(w, 0xFF, 0x10, reader.FieldCount == 0 ? reader.RecordsAffected : Rows(reader, w));
            }
            catch (SqliteException e)
            {
                Error(w, e.Message, name);
                return;
            }
            w.Write((byte)0x79);
            // The return status is always 0, while SQL Server sends the procedure's RETURN value.
            w.Write(0);
            Done(w, 0xFE, 0, 0);
        }

        /// <summary>
        /// Writes a result set: whole-number columns as 8-byte integers, all others as text.
        /// </summary>
        static int Rows(SqliteDataReader reader, BinaryWriter w)
        {
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            // Column types come from the values, not from declarations, so dates and decimals
            // reach the client as strings rather than as SQL Server's typed columns.
            bool[] integer = Enumerable.Range(0, reader.FieldCount).Select(i => rows.All(row => row[i] is long || row[i] is DBNull)).ToArray();

            w.Write((byte)0x81);
            w.Write((ushort)reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                w.Write(0);
                w.Write((ushort)0x01);
                if (integer[i])
                    w.Write(new byte[] { 0x26, 8 });
                else
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)8000);
                    w.Write(Collation);
                }
                w.Write((byte)reader.GetName(i).Length);
                w.Write(reader.GetName(i).ToCharArray());
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    if (integer[i])
                    {
                        w.Write((byte)(row[i] is DBNull ? 0 : 8));
                        if (row[i] is long number)
                            w.Write(number);
                    }
                    else if (row[i] is DBNull)
                        w.Write((ushort)0xFFFF);
                    else
                    {
                        string text = Convert.ToString(row[i], CultureInfo.InvariantCulture);
                        w.Write((ushort)(2 * text.Length));
                        w.Write(text.ToCharArray());
                    }
                }
            }
            return rows.Count;
        }

        static void Error(BinaryWriter w, string message, string procedure)
        {
            string server = "SqlServer";
            w.Write((byte)0xAA);
            w.Write((ushort)(14 + 2 * (message.Length + server.Length + procedure.Length)));
            // Every error here carries number 50000, state 1 and class 16, and SQLite's own
            // message text, unlike SQL Server, which gives each error its own number, such as 2812
            // for a missing procedure.
            w.Write(50000);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)message.Length);
            w.Write(message.ToCharArray());
            w.Write((byte)server.Length);
            w.Write(server.ToCharArray());
            w.Write((byte)procedure.Length);
            w.Write(procedure.ToCharArray());
            w.Write(1);
            Done(w, 0xFE, 0x02, 0);
        }

        static void Done(BinaryWriter w, byte token, ushort status, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(count);
        }
    }
}
