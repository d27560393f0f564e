/*
 * One method that takes a string list and returns a bool.
 */
namespace Microsoft.Shell
{
	using System.Collections.Generic;

	public interface ISingleInstanceApp
	{
		bool SignalExternalCommandLineArgs(IList<string> args);
	}
}
