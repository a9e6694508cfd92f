// Stand-in for Microsoft SQL Server, for the example and the tests only: no SQL Server runs here.
// It speaks just enough TDS 7.4 for Mono's SqlClient on a loopback port and runs each statement on
// an in-memory SQLite database seeded from a SQL script. SQLite has no TOP, so each "SELECT TOP n"
// becomes a "LIMIT n" at the end of that same SELECT; "SET FMTONLY ON" makes queries return their
// columns and no rows until "SET FMTONLY OFF".
// Usage: dotnet SqlServer.dll <port> <seed.sql>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

static class Program
{
	const byte Reply = 0x04, Prelogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Attention = 0x06;
	const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
	const int PacketSize = 4096;

	static SqliteConnection database;

	static void Main(string[] args)
	{
		database = new SqliteConnection("Data Source=:memory:");
		database.Open();
		using (SqliteCommand seed = database.CreateCommand())
		{
			seed.CommandText = File.ReadAllText(args[1]);
			seed.ExecuteNonQuery();
		}
		TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
		listener.Start();
		Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + args[0]);
		while (true)
		{
			TcpClient client = listener.AcceptTcpClient();
			new Thread(() => Serve(client)) { IsBackground = true }.Start();
		}
	}

	static void Serve(TcpClient client)
	{
		using (client)
		using (NetworkStream stream = client.GetStream())
		{
			bool formatOnly = false;
			try
			{
				byte type;
				byte[] message;
				while ((message = ReadMessage(stream, out type)) != null)
				{
					if (type == Prelogin)
						Send(stream, PreloginReply());
					else if (type == Login7)
						Send(stream, LoginReply());
					else if (type == SqlBatch)
						Send(stream, RunBatch(message, ref formatOnly));
					else if (type == Attention)
						Send(stream, Done(DoneAttention, 0));
				}
			}
			catch (IOException)
			{
			}
		}
	}

	// A message is one or more packets: type, status (0x01 on the last), length (big-endian, header
	// included), spid, packet id, window. Returns null when the client has gone.
	static byte[] ReadMessage(Stream stream, out byte type)
	{
		MemoryStream message = new MemoryStream();
		byte[] header = new byte[8];
		type = 0;
		while (true)
		{
			if (!ReadFully(stream, header, 8))
				return null;
			type = header[0];
			byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
			if (!ReadFully(stream, body, body.Length))
				return null;
			message.Write(body, 0, body.Length);
			if ((header[1] & 0x01) != 0)
				return message.ToArray();
		}
	}

	static bool ReadFully(Stream stream, byte[] buffer, int count)
	{
		for (int read = 0, n; read < count; read += n)
			if ((n = stream.Read(buffer, read, count - read)) == 0)
				return false;
		return true;
	}

	static void Send(Stream stream, byte[] message)
	{
		byte packetId = 1;
		for (int offset = 0; offset < message.Length || offset == 0; offset += PacketSize - 8)
		{
			int length = Math.Min(PacketSize - 8, message.Length - offset);
			bool last = offset + length >= message.Length;
			stream.Write(new byte[] { Reply, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 }, 0, 8);
			stream.Write(message, offset, length);
			if (last)
				break;
		}
	}

	// Options VERSION and ENCRYPTION, then their data; ENCRYPTION 0x02 (not supported) keeps TLS off.
	static byte[] PreloginReply()
	{
		return new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02 };
	}

	static byte[] LoginReply()
	{
		Tokens reply = new Tokens();
		string program = "SQL Server stand-in";
		reply.Byte(0xAD).UShort(1 + 4 + 1 + 2 * program.Length + 4);
		reply.Byte(1).Byte(0x74).Byte(0x00).Byte(0x00).Byte(0x04).BText(program).Byte(15).Byte(0).Byte(0x07).Byte(0xD0);
		reply.Bytes(Done(0, 0));
		return reply.ToArray();
	}

	static byte[] Done(ushort status, long rows)
	{
		return new Tokens().Byte(0xFD).UShort(status).UShort(0).Long(rows).ToArray();
	}

	// ALL_HEADERS (its first DWORD is its length), then the UTF-16LE text of the batch.
	static byte[] RunBatch(byte[] message, ref bool formatOnly)
	{
		int headers = BitConverter.ToInt32(message, 0);
		List<string> statements = Split(Encoding.Unicode.GetString(message, headers, message.Length - headers));
		Tokens reply = new Tokens();
		for (int i = 0; i < statements.Count; i++)
		{
			ushort more = i < statements.Count - 1 ? DoneMore : (ushort)0;
			Match set = Regex.Match(statements[i], @"^SET\s+FMTONLY\s+(ON|OFF)$", RegexOptions.IgnoreCase);
			if (set.Success)
			{
				formatOnly = set.Groups[1].Value.ToUpperInvariant() == "ON";
				reply.Bytes(Done(more, 0));
				continue;
			}
			try
			{
				lock (database)
					Execute(reply, MoveTopToLimit(statements[i]), formatOnly, more);
			}
			catch (SqliteException e)
			{
				string server = "127.0.0.1";
				reply.Byte(0xAA).UShort(4 + 1 + 1 + 2 + 2 * e.Message.Length + 1 + 2 * server.Length + 1 + 4);
				reply.Int(50000 + e.SqliteErrorCode).Byte(1).Byte(16).UsText(e.Message).BText(server).BText("").Int(1);
				reply.Bytes(Done(DoneError, 0));
				break;
			}
		}
		if (statements.Count == 0)
			reply.Bytes(Done(0, 0));
		return reply.ToArray();
	}

	// Each result set is COLMETADATA, ROWs and DONE with its row count. Integers go as 4-byte INTN,
	// reals as 8-byte FLTN, everything else as NVARCHAR.
	static void Execute(Tokens reply, string sql, bool formatOnly, ushort more)
	{
		using (SqliteCommand command = database.CreateCommand())
		{
			command.CommandText = sql;
			using (SqliteDataReader reader = command.ExecuteReader())
			{
				if (reader.FieldCount == 0)
				{
					reply.Bytes(Done((ushort)(more | DoneCount), Math.Max(reader.RecordsAffected, 0)));
					return;
				}
				List<object[]> rows = new List<object[]>();
				while (reader.Read())
				{
					object[] row = new object[reader.FieldCount];
					reader.GetValues(row);
					rows.Add(row);
				}
				byte[] types = new byte[reader.FieldCount];
				reply.Byte(0x81).UShort(types.Length);
				for (int c = 0; c < types.Length; c++)
				{
					Type type = reader.GetFieldType(c);
					foreach (object[] row in rows)
						if (row[c] != DBNull.Value)
						{
							type = row[c].GetType();
							break;
						}
					types[c] = type == typeof(long) ? (byte)0x26 : type == typeof(double) ? (byte)0x6D : (byte)0xE7;
					reply.Int(0).UShort(0x0001).Byte(types[c]);
					if (types[c] == 0xE7)
						reply.UShort(8000).Byte(0x09).Byte(0x04).Byte(0xD0).Byte(0x00).Byte(0x34);
					else
						reply.Byte(types[c] == 0x26 ? (byte)4 : (byte)8);
					reply.BText(reader.GetName(c));
				}
				if (formatOnly)
					rows.Clear();
				foreach (object[] row in rows)
				{
					reply.Byte(0xD1);
					for (int c = 0; c < types.Length; c++)
					{
						if (row[c] == DBNull.Value)
							reply.Bytes(types[c] == 0xE7 ? new byte[] { 0xFF, 0xFF } : new byte[] { 0 });
						else if (types[c] == 0x26)
							reply.Byte(4).Int(Convert.ToInt32(row[c]));
						else if (types[c] == 0x6D)
							reply.Byte(8).Bytes(BitConverter.GetBytes(Convert.ToDouble(row[c])));
						else
						{
							byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[c], CultureInfo.InvariantCulture));
							reply.UShort(text.Length).Bytes(text);
						}
					}
				}
				reply.Bytes(Done((ushort)(more | DoneCount), rows.Count));
			}
		}
	}

	// Splits a batch at the semicolons outside quotes and brackets.
	static List<string> Split(string batch)
	{
		List<string> statements = new List<string>();
		int start = 0;
		for (int i = 0; i <= batch.Length; i++)
		{
			if (i < batch.Length && batch[i] != ';')
			{
				i = SkipQuoted(batch, i);
				continue;
			}
			string statement = batch.Substring(start, i - start).Trim();
			if (statement.Length > 0)
				statements.Add(statement);
			start = i + 1;
		}
		return statements;
	}

	// At an opening quote or bracket, returns the index of its closing one; elsewhere, i.
	static int SkipQuoted(string sql, int i)
	{
		char open = sql[i];
		if (open != '\'' && open != '"' && open != '[')
			return i;
		int close = sql.IndexOf(open == '[' ? ']' : open, i + 1);
		return close < 0 ? sql.Length - 1 : close;
	}

	// "SELECT TOP n ..." becomes "SELECT ... LIMIT n", the LIMIT at the end of that same SELECT: before
	// the parenthesis that closes it, or at the end of the statement.
	static string MoveTopToLimit(string sql)
	{
		Regex top = new Regex(@"\bSELECT\s+TOP\s+(\d+)\s+", RegexOptions.IgnoreCase);
		for (Match m = top.Match(sql); m.Success; m = top.Match(sql))
		{
			int depth = 0, end = m.Index + m.Length;
			for (; end < sql.Length; end++)
			{
				end = SkipQuoted(sql, end);
				if (sql[end] == '(')
					depth++;
				else if (sql[end] == ')' && depth-- == 0)
					break;
			}
			sql = sql.Substring(0, m.Index) + "SELECT " + sql.Substring(m.Index + m.Length, end - m.Index - m.Length).TrimEnd()
				+ " LIMIT " + m.Groups[1].Value + sql.Substring(end);
		}
		return sql;
	}

	// Builds a token stream; numbers little-endian, as TDS sends them outside the packet header.
	class Tokens : MemoryStream
	{
		public Tokens Byte(byte value) { WriteByte(value); return this; }
		public Tokens Bytes(byte[] value) { Write(value, 0, value.Length); return this; }
		public Tokens UShort(int value) { return Bytes(BitConverter.GetBytes((ushort)value)); }
		public Tokens Int(int value) { return Bytes(BitConverter.GetBytes(value)); }
		public Tokens Long(long value) { return Bytes(BitConverter.GetBytes(value)); }
		public Tokens BText(string value) { return Byte((byte)value.Length).Bytes(Encoding.Unicode.GetBytes(value)); }
		public Tokens UsText(string value) { return UShort(value.Length).Bytes(Encoding.Unicode.GetBytes(value)); }
	}
}
