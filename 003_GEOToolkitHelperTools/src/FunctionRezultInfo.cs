/*
 * Carries a call's outcome: success flag, message, caught exception and record count, with success
 * starting as true.
 */
using System;

namespace GEOToolkitHelperTools
{
	public class FunctionRezultInfo
	{
		public FunctionRezultInfo()
		{
			this.Sucess = true;
		}

		public bool Sucess { get; set; }

		public string Message { get; set; }

		public Exception Exception { get; set; }

		public int RecCount { get; set; }

	}
}
