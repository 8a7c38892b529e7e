/*
 * Serves as the host process entry point. It parses arguments, picks the parent process, names the
 * log after it, optionally strips environment variables, starts the admin service, then blocks
 * until shutdown is signalled. Either the admin ShutdownHost call or the parent's exit sets the
 * signal. After that every host is closed, with a time limit, and Main returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.PlugIns;
using Daldarix.Common.PlugIns.Utils;

namespace Daldarix.Exchange.PluginHost
{
	class PluginHostApplication
	{
		/// <summary>
		/// As a manual-reset event it stays set, so a Shutdown that arrives before WaitOne is not
		/// lost.
		/// </summary>
		private static readonly EventWaitHandle ShutdownEvent = new EventWaitHandle (false, EventResetMode.ManualReset);

		/// <summary>
		/// The logger is null until SetLogfileAccordingToParent runs, which is why argument errors
		/// go to the console.
		/// </summary>
		private static ILog log = null;
		/// <summary>
		/// ResetProcessEnvironment keeps these names, compared in upper case, even when neither the
		/// user nor the machine level defines them.
		/// </summary>
		private static readonly string[] HiddenSystemEnvVars = new[]
		{
			"ALLUSERSPROFILE",
			"APPDATA",
			"CD",
			"CLIENTNAME",
			"CMDCMDLINE",
			"CMDEXTVERSION",
			"COMMONPROGRAMFILES",
			"COMPUTERNAME",
			"COMSPEC",
			"DATE",
			"ERRORLEVEL",
			"HOMEDRIVE",
			"HOMEPATH",
			"LOCALAPPDATA",
			"LOGONSERVER",
			"NUMBER_OF_PROCESSORS",
			"OS",
			"PATH",
			"PATHEXT",
			"PROCESSOR_ARCHITECTURE",
			"PROCESSOR_IDENTIFIER",
			"PROCESSOR_LEVEL",
			"PROCESSOR_REVISION",
			"PROGRAMFILES",
			"PROMPT",
			"RANDOM",
			"SESSIONNAME",
			"SYSTEMDRIVE",
			"SYSTEMROOT",
			"TEMP",
			"TIME",
			"TMP",
			"USERDNSDOMAIN",
			"USERDOMAIN",
			"USERNAME",
			"USERPROFILE",
			"WINDIR"
		};


		public static void Main (string[] args)
		{
			// This parent found from the process tree is replaced when --parentPID names a
			// positive id.
			Process parent = ParentProcessUtils.GetParentProcess ();
			int parentPID = -1;
			bool reset = false;
			try
			{
				for (int i = 0; i < args.Length; i++)
				{
					if (args[i] == "--parentPID")
					{
						// If --parentPID is the last argument, the index throws
						// IndexOutOfRangeException, and a non-numeric value throws
						// FormatException. Both print the usage text and end the process.
						parentPID = Convert.ToInt32 (args [i + 1], System.Globalization.CultureInfo.InvariantCulture);
					}
					if (args[i] == "--resetEnvironmentVars")
					{
						reset = true;
					}
				}
			}
			catch (FormatException)
			{
				string usage = "Invalid args. Usage: \"VelroRo.Exchange.PluginHost.exe [--parentPID 1234] [--resetEnvironmentVars]\"";
				Console.Out.WriteLine(usage);
				return;
			}
			catch (IndexOutOfRangeException)
			{
				string usage = "Invalid args. Usage: \"VelroRo.Exchange.PluginHost.exe [--parentPID 1234] [--resetEnvironmentVars]\"";
				Console.Out.WriteLine(usage);
				return;
			}

			if (parentPID > 0)
			{
				// Optional: the parent may be given explicitly by the client
				parent = Process.GetProcessById(parentPID);
			}
			
			SetLogfileAccordingToParent(parent);

			try
			{
				// Exited only fires once EnableRaisingEvents is set. If attaching fails, the host
				// keeps running until ShutdownHost is called.
				parent.EnableRaisingEvents = true;
#pragma warning disable 168
				parent.Exited += new EventHandler(
					(object sender, EventArgs eventArgs) =>
					{
						log.Info("Parent process has teminated, shutting down.");
						Shutdown ();
					}
				);
#pragma warning restore 168
			}
			catch (Exception)
			{
				log.Warn("Couldn't attach Exit-Hook to parent process! This PluginHost won't terminate automatically.");
			}

			log.Info("Parent process is " + parent.ProcessName + ", PID=" + parent.Id);

			if (reset)
			{
				ResetProcessEnvironment();
			}
			AdminService.CreateAndStartService ();
            
            // The main thread blocks here while service calls run on other threads.
            ShutdownEvent.WaitOne();
			// Hosts get 5000 ms to finish closing.
			CloseAllServices(5000);

            log.Info("Exiting.");
		}

		public static void Shutdown()
		{
			ShutdownEvent.Set();
		}

		private static void SetLogfileAccordingToParent(Process parent)
		{
			string id = "PluginHost." + Process.GetCurrentProcess().Id;
			string name = parent.ProcessName;
			// For example, a parent named "Viewer.exe" in process 4242 gives the app name "Viewer
			// - PluginHost.4242".
			if (name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
			{
				name = name.Substring(0, name.Length - 4);
			}
			LogManager.AppNameOverride = name + " - " + id;
			log = LogManager.GetLogger();
		}

		private static void ResetProcessEnvironment()
		{
			log.Debug("Resetting environment vars to System/user default.");
			IDictionary processVars = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Process);
			IDictionary userVars = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User);
			IDictionary machineVars = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Machine);
			foreach (string key in processVars.Keys)
			{
				// A variable is removed only when it exists in this process but is defined at
				// neither the user nor the machine level and is not listed, such as one set by the
				// parent alone.
				if (!userVars.Contains(key) && !machineVars.Contains(key) && !HiddenSystemEnvVars.Contains(key.ToUpperInvariant()))
				{
					log.Debug("Removing var " + key + " (=" + processVars[key] +")");
					Environment.SetEnvironmentVariable(key, null, EnvironmentVariableTarget.Process);
				}
			}
		}

		private static void CloseAllServices(long timeoutMs)
		{
			// Union drops duplicates and keeps the admin host first.
			List<System.ServiceModel.ServiceHost> all = new[] { AdminService.Host }.Union(ImporterService.Hosts).ToList();
			foreach (var host in all)
			{
				var importer = host.SingletonInstance as ImporterService;
				if (importer != null)
				{
					// Each importer is shut down before its host closes.
					importer.Shutdown();
				}
				if (host.State != System.ServiceModel.CommunicationState.Closed)
				{
					host.Close();
				}
			}
			long tickStart = Environment.TickCount;
			// Polls every 200 ms and gives up once timeoutMs has passed, so with 5000 that is
			// about 25 polls.
			while (all.Any(s => s.State != System.ServiceModel.CommunicationState.Closed))
			{
				Thread.Sleep(200);
				if (Environment.TickCount - tickStart > timeoutMs)
				{
					log.Debug("Services didn't shut down for " + timeoutMs + "ms, exiting now.");
					return;
				}
			}
		}
	}
}
