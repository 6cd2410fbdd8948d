using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using iAnywhere.Data.SQLAnywhere;
using Xunit;

namespace SASetupAspNet
{
/// <summary>
/// Runs against the server stand-in (stubs/start-server.sh); each test works on an owner of its own.
/// </summary>
public class SetupAspNetTests : ISetupAspNetUI, IDisposable
{
	private const string CONNECTION = "UID=DBA;PWD=sql;Host=localhost;DBN=demo";
	private readonly string owner = "t" + Guid.NewGuid().ToString("N");
	private readonly SAConnection connection = new SAConnection(CONNECTION);
	private readonly StringBuilder output = new StringBuilder();
	private bool answer = true;

	public SetupAspNetTests()
	{
		connection.Open();
		Query("CREATE DATABASE \"" + owner + "\"");
	}

	public void Dispose()
	{
		Query("DROP DATABASE \"" + owner + "\"");
		connection.Close();
	}

	public void WriteLine(string line)
	{
		output.AppendLine(line);
	}

	public void WriteLine(string format, params object[] args)
	{
		output.AppendLine(string.Format(format, args));
	}

	public bool AskYesNoQuestion(string question)
	{
		return answer;
	}

	private bool Run(string add, string remove = "", bool preserve = true)
	{
		SetupAspNet setup = new SetupAspNet(this);
		setup.InitConnection(CONNECTION);
		setup.SetResourceOwner(owner);
		setup.SetPreserveData(preserve);
		string[] lists = new string[] { add, remove };
		for (int i = 0; i < lists.Length; i++)
		{
			foreach (string name in lists[i].Split(',', StringSplitOptions.RemoveEmptyEntries))
			{
				setup.RegisterFeatureModification(Enum.Parse<Feature>(name), "AR"[i]);
			}
		}
		try
		{
			return setup.RunAspNetSetup();
		}
		finally
		{
			setup.CloseConnection();
		}
	}

	/// <summary>
	/// The first column of every row, joined by commas.
	/// </summary>
	private string Query(string sql, params object[] values)
	{
		SACommand command = new SACommand(string.Format(sql, owner), connection);
		foreach (object value in values)
		{
			command.Parameters.Add(new SAParameter { Value = value });
		}
		SADataReader reader = command.ExecuteReader();
		List<string> rows = new List<string>();
		while (reader.Read())
		{
			rows.Add(reader.GetString(0));
		}
		reader.Close();
		return string.Join(",", rows);
	}

	private string Call(string procedure, params object[] values)
	{
		return Query("CALL \"{0}\".\"" + procedure + "\"(" + string.Join(", ", Array.ConvertAll(values, v => "?")) + ")", values);
	}

	private string Tables()
	{
		return Query("SELECT table_name FROM SYSTAB WHERE creator = ? ORDER BY 1", owner);
	}

	private string Versions()
	{
		return Query("SELECT CONCAT(Feature, ':', CompatibleSchemaVersion) FROM \"{0}\".aspnet_SchemaVersions ORDER BY 1");
	}

	private string ProcedureCount()
	{
		return Query("SELECT COUNT(*) FROM SYSPROCEDURE WHERE creator = ?", owner);
	}

	[Fact]
	public void RegisterFeatureModificationRefusesCommonABothWaysFeatureAndUnknownActions()
	{
		SetupAspNet setup = new SetupAspNet(this);
		Assert.Throws<Exception>(() => setup.RegisterFeatureModification(Feature.Common, 'A'));
		setup.RegisterFeatureModification(Feature.Profile, 'A');
		Assert.Throws<ArgumentException>(() => setup.RegisterFeatureModification(Feature.Profile, 'R'));
		setup.RegisterFeatureModification(Feature.Membership, 'R');
		Assert.Throws<ArgumentException>(() => setup.RegisterFeatureModification(Feature.Membership, 'A'));
		Assert.Throws<Exception>(() => setup.RegisterFeatureModification(Feature.Membership, 'X'));
	}

	[Fact]
	public void RunAspNetSetupRefusesWithoutConnectionAndUnknownOwnerBeforeAnythingChanges()
	{
		SetupAspNet setup = new SetupAspNet(this);
		Assert.Equal("A connection string must be provided.", Assert.Throws<Exception>(() => setup.RunAspNetSetup()).Message);
		Exception e = Assert.Throws<Exception>(() => setup.InitConnection(CONNECTION.Replace("PWD=sql", "PWD=wrong")));
		Assert.Equal("Failed to connect to the database.", e.Message);
		Assert.IsType<SAException>(e.InnerException);
		Assert.Throws<Exception>(() => setup.RunAspNetSetup());

		setup.InitConnection(CONNECTION);
		setup.SetResourceOwner("x" + owner);
		setup.RegisterFeatureModification(Feature.Membership, 'A');
		Assert.Throws<ArgumentException>(() => setup.RunAspNetSetup());
		Assert.Equal("", output.ToString());
		Assert.Equal("0", Query("SELECT COUNT(*) FROM SYSUSER WHERE user_name = ?", "x" + owner));
		setup.CloseConnection();
	}
}
}
