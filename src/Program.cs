/*
 * Turns command-line option pairs into calls on one SetupAspNet, runs it and maps the outcome to
 * an exit code: 0 when the run returns true, 1 for a usage error, a false result or any exception.
 * The class is also the UI it passes in, writing to the console and reading answers from standard
 * input.
 */
using System;

namespace SASetupAspNet
{
/// <summary>
/// The console start: reads the options, hands them to SetupAspNet and asks its questions on
/// standard input.
/// </summary>
internal class Program : ISetupAspNetUI
{
	private const string USAGE = "Usage: SetupAspNet -c <connection string> [-u <owner>] [-d] [-a <features>] [-r <features>]";

	internal static int Main(string[] args)
	{
		SetupAspNet setup = new SetupAspNet(new Program());
		try
		{
			for (int i = 0; i < args.Length; i++)
			{
				string option = args[i];
				// -d is the only option without a value; it turns off data preservation.
				if (option == "-d")
				{
					setup.SetPreserveData(false);
					continue;
				}
				// An option with nothing after it is a usage error, e.g. args {"-c"} returns 1.
				if (i + 1 == args.Length)
				{
					Console.WriteLine(USAGE);
					return 1;
				}
				// The pre-increment consumes the value, so the loop resumes at the next option.
				string value = args[++i];
				switch (option)
				{
					case "-c":
						setup.InitConnection(value);
						break;
					case "-u":
						setup.SetResourceOwner(value);
						break;
					case "-a":
					case "-r":
						foreach (string name in value.Split(','))
						{
							// The option letter uppercased gives the action, 'A' or 'R'; names
							// parse case-insensitively, and an unknown name throws into the catch
							// below, giving exit 1.
							setup.RegisterFeatureModification((Feature)Enum.Parse(typeof(Feature), name, true),
							                                  char.ToUpper(option[1]));
						}
						break;
					default:
						Console.WriteLine(USAGE);
						return 1;
				}
			}
			return setup.RunAspNetSetup() ? 0 : 1;
		}
		catch (Exception e)
		{
			Console.WriteLine(e.Message);
			if (e.InnerException != null)
			{
				Console.WriteLine(e.InnerException.Message);
			}
			return 1;
		}
		finally
		{
			// Called on every exit path, including usage errors and exceptions.
			setup.CloseConnection();
		}
	}

	public void WriteLine(string line)
	{
		Console.WriteLine(line);
	}

	public void WriteLine(string format, params object[] args)
	{
		Console.WriteLine(format, args);
	}

	public bool AskYesNoQuestion(string question)
	{
		Console.Write(question + " (y/n) ");
		// ReadLine gives null at end of input, which matches neither string and so answers no.
		string answer = Console.ReadLine();
		return string.Equals(answer, "y", StringComparison.OrdinalIgnoreCase)
		       || string.Equals(answer, "yes", StringComparison.OrdinalIgnoreCase);
	}
}
}
