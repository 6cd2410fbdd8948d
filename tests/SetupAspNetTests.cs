/*
 * Drives SetupAspNet end to end against a live database, with the test class as its UI: output
 * collects in a buffer and every question gets the current answer field. Each instance creates a
 * database named after a random owner in its constructor and drops it in Dispose, so tests don't
 * see each other's objects. Run builds a fresh SetupAspNet per call, letting a test install,
 * remove and reinstall in sequence, while the query helpers read the catalogue and tables as
 * comma-joined strings to compare.
 */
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
	/// <summary>
	/// SAConnection renames UID, PWD, Host and DBN to the client's own keys before connecting.
	/// </summary>
	private const string CONNECTION = "UID=DBA;PWD=sql;Host=localhost;DBN=demo";
	/// <summary>
	/// 't' plus 32 hex digits gives a unique name starting with a letter, used both as owner and as
	/// database name.
	/// </summary>
	private readonly string owner = "t" + Guid.NewGuid().ToString("N");
	private readonly SAConnection connection = new SAConnection(CONNECTION);
	private readonly StringBuilder output = new StringBuilder();
	/// <summary>
	/// True unless a test sets it to false before a Run.
	/// </summary>
	private bool answer = true;

	public SetupAspNetTests()
	{
		connection.Open();
		// Double quotes work as identifier quotes because Open adds ANSI_QUOTES to the session.
		Query("CREATE DATABASE \"" + owner + "\"");
	}

	public void Dispose()
	{
		Query("DROP DATABASE \"" + owner + "\"");
		connection.Close();
	}

	void ISetupAspNetUI.WriteLine(string line)
	{
		output.AppendLine(line);
	}

	void ISetupAspNetUI.WriteLine(string format, params object[] args)
	{
		output.AppendLine(string.Format(format, args));
	}

	bool ISetupAspNetUI.AskYesNoQuestion(string question)
	{
		return answer;
	}

	/// <summary>
	/// add and remove are comma lists of Feature names; "AR"[i] maps the first list to 'A' and the
	/// second to 'R', so Run("", "RoleManager") registers only (RoleManager, 'R'). Enum.Parse here
	/// is case-sensitive, unlike Program. preserve false matches -d.
	/// </summary>
	private bool Run(string add, string remove = "", bool preserve = true)
	{
		SetupAspNet setup = new SetupAspNet(this);
		setup.InitConnection(CONNECTION);
		setup.SetResourceOwner(owner);
		setup.SetPreserveData(preserve);
		string[] lists = new string[] { add, remove };
		for (int i = 0; i < lists.Length; i++)
		{
			// RemoveEmptyEntries makes an empty list register nothing.
			foreach (string name in lists[i].Split(',', StringSplitOptions.RemoveEmptyEntries))
			{
				setup.RegisterFeatureModification(Enum.Parse<Feature>(name), "AR"[i]);
			}
		}
		// CloseConnection still runs when RunAspNetSetup throws, as in the column-mismatch case.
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
		// string.Format puts owner into every {0}, so other braces in sql would need escaping;
		// values fill the '?' markers in order.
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
		// No rows give "", which several assertions expect.
		return string.Join(",", rows);
	}

	private string Call(string procedure, params object[] values)
	{
		// One '?' per value, e.g. two values give CALL "owner"."proc"(?, ?).
		return Query("CALL \"{0}\".\"" + procedure + "\"(" + string.Join(", ", Array.ConvertAll(values, v => "?")) + ")", values);
	}

	private string Tables()
	{
		// Sorted so the assertion can compare one fixed string.
		return Query("SELECT table_name FROM SYSTAB WHERE creator = ? ORDER BY 1", owner);
	}

	private string Versions()
	{
		// Each row reads feature:version, e.g. "membership:1".
		return Query("SELECT CONCAT(Feature, ':', CompatibleSchemaVersion) FROM \"{0}\".aspnet_SchemaVersions ORDER BY 1");
	}

	private string ProcedureCount()
	{
		return Query("SELECT COUNT(*) FROM SYSPROCEDURE WHERE creator = ?", owner);
	}

	[Fact]
	public void RegisterFeatureModificationRefusesCommonAFeatureBothAddedAndRemovedAndUnknownActions()
	{
		SetupAspNet setup = new SetupAspNet(this);
		// Common cannot be registered, a feature already given the other action throws
		// ArgumentException, and an unknown action letter throws.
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
		// With no connection the run refuses; a wrong password wraps the SAException as
		// InnerException and still leaves the run refusing.
		Assert.Equal("A connection string must be provided.", Assert.Throws<Exception>(() => setup.RunAspNetSetup()).Message);
		Exception e = Assert.Throws<Exception>(() => setup.InitConnection(CONNECTION.Replace("PWD=sql", "PWD=wrong")));
		Assert.Equal("Failed to connect to the database.", e.Message);
		Assert.IsType<SAException>(e.InnerException);
		Assert.Throws<Exception>(() => setup.RunAspNetSetup());

		setup.InitConnection(CONNECTION);
		setup.SetResourceOwner("x" + owner);
		setup.RegisterFeatureModification(Feature.Membership, 'A');
		// An unknown owner throws, and the empty output and missing user show the check comes
		// before any change.
		Assert.Throws<ArgumentException>(() => setup.RunAspNetSetup());
		Assert.Equal("", output.ToString());
		Assert.Equal("0", Query("SELECT COUNT(*) FROM SYSUSER WHERE user_name = ?", "x" + owner));
		setup.CloseConnection();
	}

	[Fact]
	public void InstallAddsCommonThenTheFeaturesAtVersionOne()
	{
		Assert.True(Run("Membership,RoleManager"));
		Assert.Equal("aspnet_Applications,aspnet_Membership,aspnet_Roles,aspnet_SchemaVersions,aspnet_Users,aspnet_UsersInRoles", Tables());
		Assert.Equal("27", ProcedureCount());
		Assert.Equal("common:1,membership:1,role manager:1", Versions());
	}

	[Fact]
	public void RemoveDropsTheFeatureAndTheLastOneTakesCommon()
	{
		Run("Membership,RoleManager");
		// Removing RoleManager takes its two tables and its procedures, 27 falling to 19.
		Assert.True(Run("", "RoleManager"));
		Assert.Equal("aspnet_Applications,aspnet_Membership,aspnet_SchemaVersions,aspnet_Users", Tables());
		Assert.Equal("19", ProcedureCount());
		Assert.Equal("common:1,membership:1", Versions());

		// Removing the last feature also takes the common tables.
		Assert.True(Run("", "Membership"));
		Assert.Equal("", Tables());
		Assert.Equal("0", ProcedureCount());
	}

	[Fact]
	public void DecliningRemovalChangesNothingAndAddsNothing()
	{
		Run("Membership");
		answer = false;
		// A declined removal returns false and Profile is not added either.
		Assert.False(Run("Profile", "Membership"));
		Assert.Equal("aspnet_Applications,aspnet_Membership,aspnet_SchemaVersions,aspnet_Users", Tables());
		Assert.Equal("common:1,membership:1", Versions());
	}

	[Fact]
	public void ReinstallKeepsTheRowsUnlessDataIsNotPreserved()
	{
		Run("Membership");
		// Arguments follow the procedure's parameters in order, creating user bob in application
		// a1.
		Call("aspnet_Membership_CreateUser", "a1", "u1", "bob", "pw", "salt", 1, "bob@example.com", "q", "a", true);
		string user = "SELECT UserName FROM \"{0}\".aspnet_Users u JOIN \"{0}\".aspnet_Membership m ON u.UserId = m.UserId";

		// With data preserved, a reinstall backs up and restores rows and leaves no _temp_ table.
		Assert.True(Run("Membership"));
		Assert.Contains("Backing up Common data", output.ToString());
		Assert.Contains("Restoring Membership data", output.ToString());
		Assert.Equal("bob", Query(user));
		Assert.DoesNotContain("_temp_", Tables());

		// A table whose columns differ from its backup copy stops the run before it is dropped.
		Query("ALTER TABLE \"{0}\".aspnet_Membership ADD Extra INT");
		Assert.Throws<SAException>(() => Run("Membership"));
		Assert.Equal("bob", Query(user));

		// Without preservation the reinstall leaves the tables empty.
		Assert.True(Run("Membership", "", false));
		Assert.Equal("", Query(user));
	}

	[Fact]
	public void InstallDropsTempTablesLeftByAnInterruptedRun()
	{
		// A leftover backup table from an interrupted run must not block the install.
		Query("CREATE TABLE \"{0}\".\"_temp_aspnet_Roles\" (RoleId CHAR(36))");
		Assert.True(Run("RoleManager"));
		Assert.Equal("aspnet_Applications,aspnet_Roles,aspnet_SchemaVersions,aspnet_Users,aspnet_UsersInRoles", Tables());
	}

	[Fact]
	public void EachFeaturesProceduresStoreAndReadBack()
	{
		Assert.True(Run("Membership,RoleManager,Profile,Personalization,HealthMonitoring"));
		Assert.Equal("a1", Call("aspnet_Applications_CreateApplication", "app", "a1"));
		// An existing name returns its first id, a1, not the new a2.
		Assert.Equal("a1", Call("aspnet_Applications_CreateApplication", "app", "a2"));
		Call("aspnet_Membership_CreateUser", "a1", "u1", "bob", "pw", "salt", 1, "bob@example.com", "q", "a", true);
		Assert.Equal("bob", Call("aspnet_Membership_GetUserByName", "a1", "bob"));
		Call("aspnet_Roles_CreateRole", "a1", "r1", "admin");
		Call("aspnet_UsersInRoles_AddUserToRole", "a1", "bob", "admin");
		Assert.Equal("1", Call("aspnet_UsersInRoles_IsUserInRole", "a1", "bob", "admin"));
		Call("aspnet_Profile_SetProperties", "u1", "Color:S:0:4:", "blue");
		Assert.Equal("Color:S:0:4:", Call("aspnet_Profile_GetProperties", "u1"));
		Assert.Equal("p1", Call("aspnet_Paths_CreatePath", "a1", "~/home", "p1"));
		Call("aspnet_Personalization_SetPageSettings", "p1", "u1", "mine");
		// A null user id stores shared settings, read back apart from the user's own.
		Call("aspnet_Personalization_SetPageSettings", "p1", null, "shared");
		Assert.Equal("mine", Call("aspnet_Personalization_GetPageSettings", "p1", "u1"));
		Assert.Equal("shared", Call("aspnet_Personalization_GetPageSettings", "p1", null));
		Call("aspnet_WebEvent_LogEvent", "e1", DateTime.Now, "type", 100, "started", "details");
		Assert.Equal("started", Query("SELECT \"Message\" FROM \"{0}\".aspnet_WebEvent_Events"));
	}

	[Fact]
	public void ConsoleStartParsesAnyCaseAsksOnStandardInputAndExitsOneOnRefusal()
	{
		StringWriter text = new StringWriter();
		Console.SetOut(text);
		// The single YES line answers the first question asked; after it ReadLine reaches end of
		// input.
		Console.SetIn(new StringReader("YES\n"));
		Assert.Equal(0, Program.Main(new string[] { "-c", CONNECTION, "-u", owner, "-a", "membership,roleMANAGER" }));
		Assert.Equal(0, Program.Main(new string[] { "-c", CONNECTION, "-u", owner, "-r", "rolemanager" }));
		// End of input answers no.
		Assert.Equal(1, Program.Main(new string[] { "-c", CONNECTION, "-u", owner, "-r", "membership" }));
		Assert.Equal("common:1,membership:1", Versions());

		// An unknown owner ends in exit 1 with the message printed by the catch.
		Assert.Equal(1, Program.Main(new string[] { "-c", CONNECTION, "-u", "nobody" }));
		Assert.Contains("The database user 'nobody' does not exist", text.ToString());
		// -c with no value prints the usage line.
		Assert.Equal(1, Program.Main(new string[] { "-c" }));
		Assert.Contains("Usage: SetupAspNet", text.ToString());
	}
}
}
