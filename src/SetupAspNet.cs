/*
 * Installs, upgrades and removes the ASP.NET provider schema features in a SQL Anywhere database
 * under one owner. A caller opens a connection with InitConnection, may set the owner and data
 * preservation, queues features with RegisterFeatureModification, and then calls RunAspNetSetup.
 * That method reads each feature's version from aspnet_SchemaVersions and drops any queued
 * removals once the user confirms. For each addition it copies the feature's rows into _temp_
 * tables, drops and recreates its tables and procedures from embedded SQL scripts, and copies the
 * rows back. Every statement goes through one shared command object, so calls run one after
 * another and each reader is closed before the next statement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using iAnywhere.Data.SQLAnywhere;

namespace SASetupAspNet
{
/// <summary>
/// Holds the connection, the target owner and the add and remove queues for a setup run. The four
/// parallel arrays below and the installed-version array are all indexed by a Feature's integer
/// value.
/// </summary>
internal class SetupAspNet
{
	#region "Private constants"
	internal const string DEFAULT_USER = "DBA";
	/// <summary>
	/// Written as CompatibleSchemaVersion for each feature installed here; version strings read
	/// back use "0" for a feature that is not installed.
	/// </summary>
	private const string VERSION = "1";
	private const string TABLE_FEATURE_VERSIONS = "aspnet_SchemaVersions";
	#endregion "Private constants"

	#region "Private class members"
	private ISetupAspNetUI ui = null;
	private SAConnection connection = null;
	/// <summary>
	/// Reused by every SQL helper, which overwrites CommandText before executing; created by
	/// InitConnection.
	/// </summary>
	private SACommand cmd = null;
	#endregion "Private class members"

	#region "Private readonly class members"
	/// <summary>
	/// Values stored in the Feature column of aspnet_SchemaVersions; index 0 is the common schema,
	/// which NumFeaturesInstalled and the needsCommon loop skip.
	/// </summary>
	private readonly string[] FEATURE_VERSION_NAME = new string[] { "common",
																	"membership",
																	"role manager",
																	"profile",
																	"personalization",
																	"health monitoring" };
	/// <summary>
	/// Script name suffixes, e.g. index 2 selects the embedded tables_roles.sql and
	/// procedures_roles.sql.
	/// </summary>
	private readonly string[] FEATURE_SCRIPTS = new string[] { "common",
															   "membership",
															   "roles",
															   "profile",
															   "personalization",
															   "webEvent" };
	/// <summary>
	/// Tables each feature owns, dropped in this order by RemoveFeature and mirrored by _temp_
	/// copies for backup. The first common table holds the version rows and is never backed up.
	/// </summary>
	private readonly string[][] FEATURE_TABLES = new string[][]
	{
		new string[] { TABLE_FEATURE_VERSIONS, "aspnet_Applications", "aspnet_Users" },
		new string[] { "aspnet_Membership" },
		new string[] { "aspnet_Roles", "aspnet_UsersInRoles" },
		new string[] { "aspnet_Profile" },
		new string[] { "aspnet_Paths", "aspnet_PersonalizationPerUser", "aspnet_PersonalizationAllUsers" },
		new string[] { "aspnet_WebEvent_Events" }
	};
	/// <summary>
	/// Procedures that RemoveFeature drops for each feature before it drops that feature's tables.
	/// </summary>
	private readonly string[][] FEATURE_PROCEDURES = new string[][]
	{
		new string[] { "aspnet_Applications_CreateApplication",
					   "aspnet_CheckSchemaVersion",
					   "aspnet_Users_CreateUser",
					   "aspnet_Users_DeleteUser" },
		new string[] { "aspnet_Membership_ChangePasswordQuestionAndAnswer",
					   "aspnet_Membership_CreateUser",
					   "aspnet_Membership_FindUsers",
					   "aspnet_Membership_GetAllUsers",
					   "aspnet_Membership_GetNumberOfUsersOnline",
					   "aspnet_Membership_GetPassword",
					   "aspnet_Membership_GetPasswordWithFormat",
					   "aspnet_Membership_GetUserByEmail",
					   "aspnet_Membership_GetUserByName",
					   "aspnet_Membership_GetUserByUserId",
					   "aspnet_Membership_ResetPassword",
					   "aspnet_Membership_SetPassword",
					   "aspnet_Membership_UnlockUser",
					   "aspnet_Membership_UpdateUser",
					   "aspnet_Membership_UpdateUserInfo" },
		new string[] { "aspnet_Roles_CreateRole",
					   "aspnet_Roles_DeleteRole",
					   "aspnet_Roles_RoleExists",
					   "aspnet_UsersInRoles_AddUserToRole",
					   "aspnet_UsersInRoles_FindUsersInRole",
					   "aspnet_UsersInRoles_GetUsersOrRoles",
					   "aspnet_UsersInRoles_IsUserInRole",
					   "aspnet_UsersInRoles_RemoveUserFromRole" },
		new string[] { "aspnet_Profile_DeleteInactiveProfiles",
					   "aspnet_Profile_GetNumberOfInactiveProfiles",
					   "aspnet_Profile_GetProfiles",
					   "aspnet_Profile_GetProperties",
					   "aspnet_Profile_SetProperties" },
		new string[] { "aspnet_Paths_CreatePath",
					   "aspnet_Personalization_DeleteAllState",
					   "aspnet_Personalization_FindState",
					   "aspnet_Personalization_GetCountOfState",
					   "aspnet_Personalization_GetPageSettings",
					   "aspnet_Personalization_ResetPageSettings",
					   "aspnet_Personalization_ResetSharedState",
					   "aspnet_Personalization_ResetUserState",
					   "aspnet_Personalization_SetPageSettings" },
		new string[] { "aspnet_WebEvent_LogEvent" }
	};
	#endregion "Private readonly class members"

	#region "Private instance members"
	/// <summary>
	/// Schema qualifier for every table, procedure and catalog lookup, and the value substituted
	/// for {0} in each script.
	/// </summary>
	private string owner = DEFAULT_USER;
	private bool preserveData = true;
	/// <summary>
	/// Registration order is the install order; a feature already in the list is not added twice.
	/// </summary>
	private List<Feature> featuresToAdd = new List<Feature>(5);
	private List<Feature> featuresToRemove = new List<Feature>(5);
	#endregion "Private instance members"

	#region "internal methods"
	internal SetupAspNet(ISetupAspNetUI ui)
	{
		this.ui = ui;
	}


	/// <summary>
	/// Returns false only when the user declines the removal prompt; SQL and resource failures
	/// propagate as exceptions. InitConnection must have succeeded first.
	/// </summary>
	internal bool RunAspNetSetup()
	{
		if (connection == null)
		{
			throw new Exception("A connection string must be provided.");
		}

		// Runs before any prompt or change, so an unknown owner fails with the database untouched.
		ValidateOwner(owner);

		ui.WriteLine("Engine:\t\t" + connection.DataSource);
		ui.WriteLine("Database:\t" + connection.Database);
		ui.WriteLine("User:\t\t" + owner);
		ui.WriteLine("");

		//
		// get installed features
		//
		string[] installedFeatures = GetInstalledFeatureVersions();
		
		//
		// Uninstall features
		//
		if (featuresToRemove.Count > 0)
		{
			StringBuilder output = new StringBuilder();
			output.AppendLine("Removing the following features:");
			foreach (Feature feature in featuresToRemove)
			{
				output.Append("  - ").AppendLine(feature.ToString());
			}

			output.AppendLine().Append("Are you sure you want to remove these features?");

			// Declining returns false before anything is dropped or installed.
			if (ui.AskYesNoQuestion(output.ToString()))
			{
				// Remove the features
				foreach (Feature feature in featuresToRemove)
				{
					ui.WriteLine("Removing feature: {0}", feature);
					RemoveFeature(feature);
					// Marks the feature as absent, so the needsCommon check and
					// NumFeaturesInstalled below treat it as removed.
					installedFeatures[(int)feature] = "0";
				}
				ui.WriteLine("");
			}
			else
			{
				 return false;
			}
		}

		//
		// Install or upgrade features
		//
		if (featuresToAdd.Count > 0)
		{
			// Stays false if any step throws, so the finally block keeps the _temp_ tables.
			bool completed = false;
			try
			{
				//
				// create temporary tables for data preservation
				//
				if (preserveData)
				{
					try
					{
						CallScript("temp_tables");
					}
					catch (SAException e)
					{
						// _temp_ tables kept from a run that did not complete make the script fail
						// with this message; they are dropped and the script is run once more,
						// while any other error propagates.
						if (e.Message.StartsWith("Item ") && e.Message.EndsWith(" already exists"))
						{
							DropTempTables();
							CallScript("temp_tables");
						}
						else
						{
							throw;
						}
					}
				}
				
				// if the common tables have to be installed then do not report
				// failures on preserving or restoring data related to common
				bool needsCommon = true;
				// Rebuilding common drops aspnet_Users and aspnet_Applications, so it happens only
				// if each other feature is absent or queued for reinstall. E.g. membership at "1"
				// with only roles queued leaves needsCommon false and common untouched, while
				// roles queued with nothing else installed makes it true.
				for (int i = 1; i < FEATURE_VERSION_NAME.Length; i++)
				{
					needsCommon &= (installedFeatures[i] == "0") || featuresToAdd.Contains((Feature)i);
				}
				
				if (needsCommon)
				{
					// Only a prior install turns on the backup messages and the missing-table
					// warnings.
					bool commonPreviouslyInstalled = installedFeatures[(int)Feature.Common] != "0";
				
					// The copy into _temp_ must come before RemoveFeature, which drops the tables,
					// and the restore after AddFeature, which recreates them empty.
					BackupRestoreFeatureData(Feature.Common, true, commonPreviouslyInstalled);
					RemoveFeature(Feature.Common);
					
					AddFeature(Feature.Common);
					BackupRestoreFeatureData(Feature.Common, false, commonPreviouslyInstalled);
					// Updating the local array keeps the checks that follow in line with the
					// database.
					installedFeatures[(int)Feature.Common] = VERSION;
					
					ui.WriteLine("");
				}
				
				// install the other features
				foreach (Feature feature in featuresToAdd)
				{
					// Missing-table warnings during backup and restore are shown only when the
					// feature was installed before.
					bool featurePreviouslyInstalled = installedFeatures[(int)feature] != "0";
					
					BackupRestoreFeatureData(feature, true, featurePreviouslyInstalled);
					RemoveFeature(feature);
					
					AddFeature(feature);
					BackupRestoreFeatureData(feature, false, featurePreviouslyInstalled);
					// Only installedFeatures changes here; the database row was written by
					// AddFeature.
					installedFeatures[(int)feature] = VERSION;
		
					ui.WriteLine("");
				}
				completed = true;
			}
			finally
			{
				// After a failed step the _temp_ copies are kept, as they may hold the only copy of the data.
				if (preserveData && completed)
				{
					DropTempTables();
				}
			}
		}
		else if (NumFeaturesInstalled(installedFeatures) == 0)
		{
			// Reached when nothing is queued for install and no non-common feature remains, e.g.
			// after removing the last one, so the common tables and procedures are dropped too.
			// Each drop checks for existence first, so this does nothing when nothing is
			// installed.
			ui.WriteLine("Removing feature: {0}", Feature.Common);
			RemoveFeature(Feature.Common);
		}

		return true;
	}

	/// <summary>
	/// Runs the table script before the procedure script, then records VERSION. The version insert
	/// needs aspnet_SchemaVersions, which the common table script creates.
	/// </summary>
	private void AddFeature(Feature feature)
	{
		ui.WriteLine("Installing feature: {0}", feature);
		CallScript("tables_" + FEATURE_SCRIPTS[(int)feature]);
		CallScript("procedures_" + FEATURE_SCRIPTS[(int)feature]);
		AddFeatureVersionEntry(feature);
	}

	/// <summary>
	/// Deletes the version row first, while the version table may still exist; for Common that
	/// table is itself dropped in the table loop below.
	/// </summary>
	private void RemoveFeature(Feature feature)
	{
		RemoveFeatureVersionEntry(feature);

		// Drop procedures
		foreach (string procedure in FEATURE_PROCEDURES[(int)feature])
		{
			DropProcedure(procedure);
		}

		// Drop tables
		foreach (string table in FEATURE_TABLES[(int)feature])
		{
			DropTable(table);
		}
	}

	/// <summary>
	/// Closes any previous connection first. On failure connection becomes null, so RunAspNetSetup
	/// refuses to run, and the cause is wrapped. Statements time out after 15 seconds.
	/// </summary>
	internal void InitConnection(string connectionString)
	{
		CloseConnection();
		try
		{
			connection = new SAConnection(connectionString);
			connection.Open();
			cmd = new SACommand("", connection);
			cmd.CommandTimeout = 15;
		}
		catch (Exception e)
		{
			connection = null;
			throw new Exception("Failed to connect to the database.", e);
		}
	}

	/// <summary>
	/// Closes but keeps the reference, so connection stays non-null afterwards.
	/// </summary>
	internal void CloseConnection()
	{
		if (connection != null)
		{
			connection.Close();
		}
	}

	/// <summary>
	/// Returns one version string per feature in FEATURE_VERSION_NAME order, or "0" when the
	/// feature has no row or the version table does not exist under owner.
	/// </summary>
	internal string[] GetInstalledFeatureVersions()
	{
		string[] installedFeatures = new string[FEATURE_VERSION_NAME.Length];

		// fetch installed feature versions from database
		bool featureVersionsExist = DoesTableExist(TABLE_FEATURE_VERSIONS);
		
		for (int i = 0; i < FEATURE_VERSION_NAME.Length; i++)
		{
			installedFeatures[i] = featureVersionsExist ? GetFeatureVersionEntry(FEATURE_VERSION_NAME[i]) : "0";
		}

		return installedFeatures;
	}

	internal void SetResourceOwner(string resourceOwner)
	{
		owner = resourceOwner;
	}

	internal void SetPreserveData(bool preserve)
	{
		preserveData = preserve;
	}

	/// <summary>
	/// 'A' queues an install and 'R' a removal; a feature cannot sit in both lists, and Common is
	/// handled only by RunAspNetSetup.
	/// </summary>
	internal void RegisterFeatureModification(Feature feature, char action)
	{
		if (feature == Feature.Common)
		{
			throw new Exception("You cannot manually add Common to the list of features to install.");
		}
		
		if (action == 'A')
		{
			if (featuresToRemove.Contains(feature))
			{
				throw new ArgumentException("You cannot add and remove the same feature(s) simultaneously.");
			}

			if (!featuresToAdd.Contains(feature))
			{
				featuresToAdd.Add(feature);
			}
		}
		else if (action == 'R')
		{
			if (featuresToAdd.Contains(feature))
			{
				throw new ArgumentException("You cannot add and remove the same feature(s) simultaneously.");
			}
			
			if (!featuresToRemove.Contains(feature))
			{
				featuresToRemove.Add(feature);
			}
		}
		else
		{
			throw new Exception("No such action: '" + action + "'. Character 'action' must be 'A' for add or 'R' for remove.");
		}
	}

	internal void ClearModificationLists()
	{
		featuresToAdd.Clear();
		featuresToRemove.Clear();
	}

	/// <summary>
	/// path is a manifest resource name; a missing resource yields a null stream, which
	/// StreamReader rejects, so it surfaces as the wrapped exception.
	/// </summary>
	internal string ReadResource(string path)
	{
		try
		{
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path);
			TextReader tr = new StreamReader(stream);
			string str = tr.ReadToEnd();
			tr.Close();
			return str;
		}
		catch (Exception e)
		{
			throw new Exception("Failed to fetch resource: " + path, e);
		}
	}
	#endregion "internal methods"


	#region "private methods"
	/// <summary>
	/// Exactly one inserted row counts as success.
	/// </summary>
	private void AddFeatureVersionEntry(Feature feature)
	{
		cmd.CommandText = string.Format("INSERT INTO \"{0}\".\"{1}\" (Feature, CompatibleSchemaVersion, IsCurrentVersion) "
		                                +"VALUES ('{2}', '{3}', 1)",
		                                owner, TABLE_FEATURE_VERSIONS,
		                                FEATURE_VERSION_NAME[(int)feature], VERSION);

		if (cmd.ExecuteNonQuery() != 1)
		{
			throw new Exception("Failed to register feature '" + feature + "'.");
		}
	}

	private void RemoveFeatureVersionEntry(Feature feature)
	{
		// Skipped when the version table is absent, e.g. after common was dropped, so removing an
		// uninstalled feature does not fail here.
		if (DoesTableExist(TABLE_FEATURE_VERSIONS))
		{
			cmd.CommandText = string.Format("DELETE FROM \"{0}\".\"{2}\" WHERE Feature = '{1}'",
			                                owner,
			                                FEATURE_VERSION_NAME[(int)feature],
			                                TABLE_FEATURE_VERSIONS);
	
			cmd.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// Returns "0" when no row matches; otherwise only the first row's value is read.
	/// </summary>
	private string GetFeatureVersionEntry(string feature)
	{
		cmd.CommandText = string.Format("SELECT CompatibleSchemaVersion FROM \"{0}\".\"{2}\" WHERE Feature = '{1}'",
		                                owner, feature, TABLE_FEATURE_VERSIONS); 
		SADataReader reader = null;
		try
		{
			reader = cmd.ExecuteReader();
			return (reader == null || reader.FieldCount < 1 || !reader.Read()) ? "0" : reader.GetString(0);
		}
		finally
		{
			if (reader != null)
			{
				reader.Close();
			}
		}
	}

	/// <summary>
	/// Looks the table up in the SQL Anywhere catalog by name and creating user; any matching row
	/// makes it exist.
	/// </summary>
	private bool DoesTableExist(string table)
	{
		cmd.CommandText = string.Format("SELECT t.table_name FROM SYSTAB t, SYSUSER u " +
			                            "WHERE t.table_name = '{1}' AND t.creator = u.user_id AND u.user_name = '{0}'", owner, table);
		
		SADataReader reader = null;
		try
		{
			reader = cmd.ExecuteReader();
			return reader != null && reader.HasRows;
		}
		finally
		{
			if (reader != null)
			{
				reader.Close();
			}
		}
	}

	private void DropTable(string tableName)
	{
		// The existence test inside the statement turns dropping a missing table into a no-op,
		// which RemoveFeature and DropTempTables rely on.
		cmd.CommandText = string.Format("IF (EXISTS( SELECT t.table_name "
										+"FROM SYSTAB t, SYSUSER u "
										+"WHERE t.table_name = '{1}' "
										+"AND t.creator = u.user_id AND u.user_name = '{0}' )) "
										+"THEN DROP TABLE \"{0}\".\"{1}\" END IF",
										owner, tableName);
		cmd.ExecuteNonQuery();
	}

	private void DropProcedure(string procedureName)
	{
		cmd.CommandText = string.Format("IF (EXISTS( SELECT p.proc_name "
		                                +"FROM SYSPROCEDURE p, SYSUSER u "
		                                +"WHERE p.proc_name = '{1}' "
		                                +"AND p.creator = u.user_id AND u.user_name = '{0}' ))"
		                                +" THEN DROP PROCEDURE \"{0}\".\"{1}\" END IF",
		                                owner, procedureName);
		cmd.ExecuteNonQuery();
	}

	/// <summary>
	/// Does nothing when preservation is off. For Common only aspnet_Applications and aspnet_Users
	/// are copied, because the version rows are rewritten by AddFeatureVersionEntry.
	/// </summary>
	private void BackupRestoreFeatureData(Feature feature, bool backup, bool reportBackupRestore)
	{
		if (preserveData)
		{
			if (reportBackupRestore)
				ui.WriteLine("{0} {1} data", backup ? "Backing up" : "Restoring", feature);
			
			if (feature == Feature.Common)
			{
				BackupRestoreTable(FEATURE_TABLES[(int)Feature.Common][1], backup, reportBackupRestore);
				BackupRestoreTable(FEATURE_TABLES[(int)Feature.Common][2], backup, reportBackupRestore);
			}
			else
			{
				foreach (string table in FEATURE_TABLES[(int)feature])
				{
					BackupRestoreTable(table, backup, reportBackupRestore);
				}
			}
		}
	}

	/// <summary>
	/// Copies every row between the table and its _temp_ copy with INSERT ... SELECT *, so both
	/// need matching column layouts. Existence is checked on the real table only, never on the
	/// copy.
	/// </summary>
	private void BackupRestoreTable(string table, bool backup, bool warnIfTableDNE)
	{
		if (DoesTableExist(table))
		{
			if (backup)
			{
				cmd.CommandText = string.Format("INSERT INTO \"{0}\".\"_temp_{1}\" (SELECT * FROM \"{0}\".\"{1}\")",
				                                owner, table);
			}
			else
			{
				cmd.CommandText = string.Format("INSERT INTO \"{0}\".\"{1}\" (SELECT * FROM \"{0}\".\"_temp_{1}\")",
				                                owner, table);
			}
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch
			{
				ui.WriteLine("  ERROR: Failed to {0} data in table '{1}': "+
						"old and new table schemas do not match."
						, backup ? "backup" : "restore", table);
				// Stops the run, so no table is dropped or left empty after a failed copy.
				throw;
			}
		}
		else if (warnIfTableDNE)
		{
			ui.WriteLine("  WARNING: Could not {0} data in table '{1}': table does not exist."
						, backup ? "backup" : "restore", table);
		}
	}

	/// <summary>
	/// Drops the _temp_ copy of every table of every feature, including copies that were never
	/// created.
	/// </summary>
	private void DropTempTables()
	{
		foreach (string[] tables in FEATURE_TABLES)
		{
			foreach (string table in tables)
			{
				DropTable("_temp_" + table);
			}
		}
	}

	private void CallScript(string script)
	{
		// The script text is itself a format string: {0} becomes owner, so any literal brace in a
		// script must be doubled. The whole script runs as one command.
		cmd.CommandText = string.Format(ReadResource(string.Format("SASetupAspNet.SqlScripts.{0}.sql", script)),
		                                owner);
		cmd.ExecuteNonQuery();
	}

	/// <summary>
	/// Counts non-common features whose version is not "0". E.g. {"1","0","1","0","0","0"} gives 1,
	/// since index 0 is skipped.
	/// </summary>
	private int NumFeaturesInstalled(string[] featureVersions)
	{
		int n = 0;
		for (int i = 1; i < featureVersions.Length; i++)
		{
			if (featureVersions[i] != "0")
			{
				n++;
			}
		}
		return n;
	}

	/// <summary>
	/// Binds the name as a positional parameter and clears it in finally, because cmd is shared and
	/// a leftover parameter would go with the next statement.
	/// </summary>
	internal void ValidateOwner(string user)
	{
		cmd.CommandText = "SELECT user_name FROM SYSUSER WHERE user_name = ?";
		SAParameter userParam = new SAParameter();
		userParam.Value = user;
		cmd.Parameters.Add(userParam);
		SADataReader reader = null;
		try
		{
			reader = cmd.ExecuteReader();
			if (reader == null || !reader.HasRows)
			{
				throw new ArgumentException("The database user '" + user + "' does not exist");
			}
		}
		finally
		{
			if (reader != null)
			{
				reader.Close();
			}
			cmd.Parameters.Clear();
		}
	}
	#endregion "private methods"
}
}
