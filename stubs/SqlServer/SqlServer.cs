// Stand-in for Microsoft SQL Server, which can't be had here: it serves one in-memory SQLite
// database, loaded from a script and attached as dbo, over just enough TDS for Mono's SqlClient
// and Entity Framework 6, and prints each statement it runs with its number of rows.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

public static class SqlServer
{
    // SQL_Latin1_General_CP1_CI_AS
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static SqliteConnection database;

    // Arguments: the script that makes the database, and the port.
    static void Main(string[] args)
    {
        Start(args[0], int.Parse(args[1]));
        Thread.Sleep(Timeout.Infinite);
    }

    // Loads the script and listens on 127.0.0.1; each client is served on a thread of its own.
    public static void Start(string script, int port)
    {
        database = new SqliteConnection("Data Source=:memory:");
        database.Open();
        new SqliteCommand("ATTACH DATABASE ':memory:' AS dbo;\n" + File.ReadAllText(script), database).ExecuteNonQuery();
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("Listening on 127.0.0.1:" + port);
        new Thread(() =>
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    static void Serve(TcpClient client)
    {
        Stream stream = client.GetStream();
        var input = new BinaryReader(stream);
        var message = new MemoryStream();
        try
        {
            for (byte[] header; (header = input.ReadBytes(8)).Length == 8; )
            {
                byte[] data = input.ReadBytes((header[2] << 8 | header[3]) - 8);
                message.Write(data, 0, data.Length);
                if ((header[1] & 1) == 0)
                {
                    continue; // more packets of this message
                }
                var reply = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                if (header[0] == 0x12)
                {
                    // PRELOGIN: VERSION, and ENCRYPTION not supported.
                    reply.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 10, 0, 0, 0, 0, 0, 2 });
                }
                else if (header[0] == 0x10)
                {
                    // LOGIN7: ENVCHANGE to the collation, LOGINACK for TDS 7.4 from server version 10.0, DONE.
                    reply.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
                    reply.Write(Collation);
                    reply.Write(new byte[] { 0, 0xAD, 30, 0, 1, 0x74, 0, 0, 4, 10 });
                    reply.Write("SQL Server".ToCharArray());
                    reply.Write(new byte[] { 10, 0, 0, 0 });
                    Done(reply, 0, 0);
                }
                else
                {
                    Execute(new BinaryReader(new MemoryStream(message.ToArray()), Encoding.Unicode), header[0] == 3, reply);
                }
                message.SetLength(0);
                // Packets of at most 4096 bytes, the last marked end of message.
                byte[] bytes = ((MemoryStream)reply.BaseStream).ToArray();
                for (int offset = 0, size; offset < bytes.Length; offset += size)
                {
                    size = Math.Min(bytes.Length - offset, 4088);
                    byte last = (byte)(offset + size == bytes.Length ? 1 : 0);
                    stream.Write(new byte[] { 4, last, (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, (byte)(offset / 4088 + 1), 0 }, 0, 8);
                    stream.Write(bytes, offset, size);
                }
            }
        }
        catch (IOException)
        {
            // The client has gone.
        }
        client.Close();
    }

    // Runs a SQL batch, or an RPC of sp_executesql, on SQLite and answers with its rows or its error.
    static void Execute(BinaryReader message, bool rpc, BinaryWriter reply)
    {
        long end = message.BaseStream.Length;
        message.ReadBytes(message.ReadInt32() - 4); // ALL_HEADERS
        var command = new SqliteCommand(database);
        string statement = "";
        if (!rpc)
        {
            command.CommandText = new string(message.ReadChars((int)(end - message.BaseStream.Position) / 2));
        }
        else
        {
            message.ReadBytes(6); // procedure id 10 (sp_executesql) and option flags
        }
        // @stmt and @params, then the statement's own parameters: nvarchar or nullable int.
        for (int i = 0; message.BaseStream.Position < end; i++)
        {
            string name = new string(message.ReadChars(message.ReadByte()));
            message.ReadByte(); // status
            object value = null;
            if (message.ReadByte() == 0x26)
            {
                if (message.ReadBytes(2)[1] == 4)
                {
                    value = message.ReadInt32();
                }
            }
            else
            {
                message.ReadBytes(7); // maximum length and collation
                int length = message.ReadUInt16();
                value = length == 0xFFFF ? null : new string(message.ReadChars(length / 2));
            }
            if (i == 0)
            {
                command.CommandText = (string)value;
            }
            else if (i > 1)
            {
                command.Parameters.Add(new SqliteParameter(name, value));
                statement += " " + name + "=" + value;
            }
        }
        statement = Regex.Replace(command.CommandText, @"\s+", " ").Trim() + statement + " -- ";
        long rows = 0;
        short status = 0x10;
        lock (database)
        {
            try
            {
                using (SqliteDataReader result = command.ExecuteReader())
                {
                    rows = WriteRows(result, reply);
                }
                Console.WriteLine(statement + rows + " rows");
            }
            catch (SqliteException e)
            {
                string text = Regex.Replace(e.Message, @"\s+", " ");
                Console.WriteLine(statement + text);
                reply.BaseStream.SetLength(0);
                reply.Write((byte)0xAA);
                reply.Write((short)(14 + 2 * text.Length));
                reply.Write(50000);
                reply.Write(new byte[] { 1, 16 }); // state, class
                reply.Write((short)text.Length);
                reply.Write(text.ToCharArray());
                reply.Write(new byte[6]); // no server or procedure name, line 0
                status = 2;
            }
        }
        Done(reply, status, rows);
    }

    static void Done(BinaryWriter reply, short status, long rows)
    {
        reply.Write((byte)0xFD);
        reply.Write(status);
        reply.Write((short)0); // current command
        reply.Write(rows);
    }

    // COLMETADATA and ROW tokens: integer columns as nullable int, all others as nvarchar.
    static long WriteRows(SqliteDataReader result, BinaryWriter reply)
    {
        int count = result.FieldCount;
        var integer = new bool[count];
        if (count > 0)
        {
            reply.Write((byte)0x81);
            reply.Write((short)count);
        }
        for (int i = 0; i < count; i++)
        {
            Type type = result.GetFieldType(i);
            integer[i] = type == typeof(int) || type == typeof(long);
            reply.Write(0); // user type
            reply.Write((short)1); // nullable
            reply.Write(integer[i] ? new byte[] { 0x26, 4 } : new byte[] { 0xE7, 0x40, 0x1F });
            reply.Write(integer[i] ? new byte[0] : Collation);
            reply.Write((byte)result.GetName(i).Length);
            reply.Write(result.GetName(i).ToCharArray());
        }
        long rows = 0;
        for (; result.Read(); rows++)
        {
            reply.Write((byte)0xD1);
            for (int i = 0; i < count; i++)
            {
                object value = result.GetValue(i);
                if (value is DBNull)
                {
                    reply.Write(integer[i] ? new byte[1] : new byte[] { 0xFF, 0xFF });
                }
                else if (integer[i])
                {
                    reply.Write((byte)4);
                    reply.Write(Convert.ToInt32(value));
                }
                else
                {
                    string text = Convert.ToString(value, CultureInfo.InvariantCulture);
                    reply.Write((short)(2 * text.Length));
                    reply.Write(text.ToCharArray());
                }
            }
        }
        return rows;
    }
}
