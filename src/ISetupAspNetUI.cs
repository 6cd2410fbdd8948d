/*
 * Lets SetupAspNet print lines and ask yes/no questions through its host.
 */
namespace SASetupAspNet
{
internal interface ISetupAspNetUI
{
	void WriteLine(string line);
	void WriteLine(string format, params object[] args);
	bool AskYesNoQuestion(string question);
}
}
