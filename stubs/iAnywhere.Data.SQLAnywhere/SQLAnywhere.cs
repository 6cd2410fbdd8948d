// Stand-in for the iAnywhere.Data.SQLAnywhere client, whose maker serves no package and whose
// database server can't be had here: only the members that src/ calls, handing every statement to
// MariaDB (see stubs/start-server.sh) through MySqlConnector.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace iAnywhere.Data.SQLAnywhere
{
public class SAException : Exception
{
	internal SAException(MySqlException e)
		: base(e.ErrorCode == MySqlErrorCode.TableExists ? "Item" + e.Message.Substring("Table".Length) : e.Message)
	{
	}
}

public class SAConnection
{
	private static readonly string[] KEYS = new string[] { "UID", "User ID", "PWD", "Password", "Host", "Server", "DBN", "Database" };
	internal MySqlConnection connection;

	public SAConnection(string connectionString)
	{
		DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
		builder.ConnectionString = connectionString;
		for (int i = 0; i < KEYS.Length; i += 2)
		{
			object value;
			if (builder.TryGetValue(KEYS[i], out value))
			{
				builder.Remove(KEYS[i]);
				builder[KEYS[i + 1]] = value;
			}
		}
		// CHAR(36) ids stay strings, as the database's own client reads them.
		builder["GuidFormat"] = "None";
		connection = new MySqlConnection(builder.ConnectionString);
	}

	public string DataSource
	{
		get { return connection.DataSource; }
	}

	public string Database
	{
		get { return connection.Database; }
	}

	public void Open()
	{
		try
		{
			connection.Open();
		}
		catch (MySqlException e)
		{
			throw new SAException(e);
		}
		// "owner"."name" quotes identifiers, as in the database's own dialect.
		new SACommand("SET sql_mode = CONCAT(@@sql_mode, ',ANSI_QUOTES')", this).ExecuteNonQuery();
	}

	public void Close()
	{
		connection.Close();
	}
}

public class SAParameter
{
	public object Value { get; set; }
}

public class SACommand
{
	// MariaDB refuses DROP PROCEDURE inside its own IF block, so this form is run as a SELECT of
	// the condition and then, where that gives 1, the statement alone.
	private static readonly Regex IF_THEN = new Regex(@"^\s*IF\s*(\(.*\))\s*THEN\s+(.*?)\s+END IF\s*$",
	                                                  RegexOptions.Singleline | RegexOptions.IgnoreCase);
	private SAConnection connection;

	public SACommand(string commandText, SAConnection connection)
	{
		CommandText = commandText;
		this.connection = connection;
		CommandTimeout = 30;
		Parameters = new List<SAParameter>();
	}

	public string CommandText { get; set; }
	public int CommandTimeout { get; set; }
	public List<SAParameter> Parameters { get; private set; }

	public int ExecuteNonQuery()
	{
		try
		{
			Match m = IF_THEN.Match(CommandText);
			if (m.Success && Convert.ToInt32(Prepare("SELECT " + m.Groups[1].Value).ExecuteScalar()) != 1)
			{
				return 0;
			}
			return Prepare(m.Success ? m.Groups[2].Value : CommandText).ExecuteNonQuery();
		}
		catch (MySqlException e)
		{
			throw new SAException(e);
		}
	}

	public SADataReader ExecuteReader()
	{
		try
		{
			return new SADataReader(Prepare(CommandText).ExecuteReader());
		}
		catch (MySqlException e)
		{
			throw new SAException(e);
		}
	}

	private MySqlCommand Prepare(string sql)
	{
		MySqlCommand command = new MySqlCommand(sql, connection.connection);
		command.CommandTimeout = CommandTimeout;
		foreach (SAParameter parameter in Parameters)
		{
			// Unnamed, so that each fills the next '?' in turn.
			command.Parameters.Add(new MySqlParameter { Value = parameter.Value });
		}
		return command;
	}
}

public class SADataReader
{
	private MySqlDataReader reader;

	internal SADataReader(MySqlDataReader reader)
	{
		this.reader = reader;
	}

	public bool HasRows
	{
		get { return reader.HasRows; }
	}

	public int FieldCount
	{
		get { return reader.FieldCount; }
	}

	public bool Read()
	{
		return reader.Read();
	}

	public string GetString(int i)
	{
		return Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture);
	}

	public void Close()
	{
		reader.Close();
	}
}
}
