using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Configuration.Install;

namespace GEOToolkitForArcGIS
{
	[RunInstaller(true)]
	public partial class Installer : System.Configuration.Install.Installer
	{
		public Installer()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Upon install, the assembly is registered with its codebase and ESRIRegAsm is called.
		/// </summary>
		/// <param name="stateSaver"></param>
		public override void Install(IDictionary stateSaver)
		{
			try
			{
				base.Install(stateSaver);

				// COM registration with the codebase comes before the registration tool runs, so
				// the tool sees the assembly already registered.
				RegistrationServices RegAsm = new RegistrationServices();
				RegAsm.RegisterAssembly(GetType().Assembly, AssemblyRegistrationFlags.SetCodeBase);

				string product;
				// Also sets product to the /p product flag for the edition whose folder was chosen.
				string exe = "\"" + ArcGisInstallFolder(out product) + "\\ESRIRegAsm.exe\"";
				string selfFile = Assembly.GetExecutingAssembly().Location;
				// Example: " /p:Server /s" when the 64-bit ArcGIS bin folder exists, else "
				// /p:Desktop /s".
				string aFlags = string.Format(" {0} /s", product);
				string arguments = "\"" + selfFile + "\"" + aFlags;
				// Overwritten on each install; records the exact command line run.
				using (var logStreamWriter = new System.IO.StreamWriter(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "GEOToolkitForArcGISInstaller.Log")))
				{
					logStreamWriter.WriteLine(string.Format("{0} {1}", exe, arguments));
					// A nonzero exit code means the registration failed, so the install fails too.
					int exitCode = ExecuteCommand(exe, arguments, 10000);
					if (exitCode != 0)
						throw new InstallException(string.Format("ESRIRegAsm exited with code {0}", exitCode));
				}
			}
            catch (Exception ex)
            {
				// Errors are logged, then passed on, so the installer reports the failure.
				using (var logStreamWriter = new System.IO.StreamWriter(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "GEOToolkitForArcGISInstallerError.Log")))
				{
					logStreamWriter.WriteLine(string.Format("Install {0}", DateTime.Now));
					logStreamWriter.WriteLine(ex.ToString());
				}
				throw;
			}
		}

		/// <summary>
		/// Upon uninstall, the assembly is unregistered and ESRIRegAsm is called with the /u flag.
		/// </summary>
		/// <param name="savedState"></param>
		public override void Uninstall(IDictionary savedState)
		{
			try
			{
				// Same order as Install, with /u added so the tool removes the registration.
				base.Uninstall(savedState);
				RegistrationServices RegAsm = new RegistrationServices();
				RegAsm.UnregisterAssembly(GetType().Assembly);

				string product;
				string exe = "\"" + ArcGisInstallFolder(out product) + "\\ESRIRegAsm.exe\"";
				string selfFile = Assembly.GetExecutingAssembly().Location;
				string aFlags = string.Format(" {0} /u /s", product);
				string arguments = "\"" + selfFile + "\"" + aFlags;
				ExecuteCommand(exe, arguments, 10000);
			}
            catch (Exception ex)
            {
				using (var logStreamWriter = new System.IO.StreamWriter(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "GEOToolkitForArcGISInstallerError.Log")))
				{
					logStreamWriter.WriteLine(string.Format("Uninstall {0}", DateTime.Now));
					logStreamWriter.WriteLine(ex.ToString());
				}
			}
		}
		public static int ExecuteCommand(string fileName, string arguments, int timeout)
		{
			ProcessStartInfo ProcessInfo = new ProcessStartInfo(fileName, arguments);
			ProcessInfo.CreateNoWindow = true;
			ProcessInfo.UseShellExecute = false;

			// Disposed also when reading ExitCode throws.
			using (Process process = Process.Start(ProcessInfo))
			{
				// Waits up to timeout milliseconds; if the process is still running, reading ExitCode
				// throws.
				process.WaitForExit(timeout);
				return process.ExitCode;
			}
		}

		public string ArcGisInstallFolder(out string product)
		{
			// Desktop is the default; it is replaced only when the 64-bit folder exists.
			product = "/p:Desktop";

			// The ArcGIS Server installation also has the ESRIRegAsm.exe file, 
			// but this "server" process is running only on a 64 bit.
			// Therefore you don't need to worry about a GeoToolkit component being registered in COM as a 32-bit architecture.
			string pathX64 = string.Empty;

			try
			{
				// Unset on 32-bit Windows, so that path falls through to the Desktop folder.
				pathX64 = Environment.GetEnvironmentVariable("ProgramW6432");
			}
			catch (Exception)
			{
				// Ignore
			}

			if (!string.IsNullOrEmpty(pathX64) &&
				System.IO.Directory.Exists(System.IO.Path.Combine(pathX64, "Common Files") + @"\ArcGIS\bin"))
			{
				product = "/p:Server";
				return System.IO.Path.Combine(pathX64, "Common Files") + @"\ArcGIS\bin";
			}
			else
			{
				return System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles) + "\\ArcGIS\\bin";
			}

		}
	}
}
