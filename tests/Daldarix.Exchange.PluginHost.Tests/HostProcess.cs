using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Daldarix.Common.PlugIns.Remote;

namespace Daldarix.Exchange.PluginHost.Tests
{
    /// <summary>
    /// The built plug-in host started as a process (under mono where the tests run on Mono), with clients
    /// on its services through the bindings the host uses. Disposing kills the host if it still runs.
    /// </summary>
    internal sealed class HostProcess : IDisposable
    {
        private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(60);
        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();

        public HostProcess(int parentPid)
        {
            var exe = Path.Combine(TestFolder, "Daldarix.Exchange.PluginHost.exe");
            var onMono = Type.GetType("Mono.Runtime") != null;
            var arguments = "--parentPID " + parentPid;
            var start = new ProcessStartInfo(onMono ? "mono" : exe, onMono ? "\"" + exe + "\" " + arguments : arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            _process = Process.Start(start);
            _process.OutputDataReceived += (s, e) => Collect(e.Data);
            _process.ErrorDataReceived += (s, e) => Collect(e.Data);
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            Admin = Connect<IAdminService>(RemotePluginConsts.BINDING_ADMIN, "AdminService");
            var deadline = DateTime.UtcNow + StartTimeout;
            while (true)
            {
                try
                {
                    Admin.Ping(Environment.TickCount);
                    return;
                }
                catch (Exception) when (DateTime.UtcNow < deadline && !_process.HasExited)
                {
                    Thread.Sleep(200);
                }
                catch (Exception ex)
                {
                    Dispose();
                    throw new InvalidOperationException("The plug-in host did not answer:\n" + Output, ex);
                }
            }
        }

        public static string TestFolder
        {
            get { return Path.GetDirectoryName(typeof(HostProcess).Assembly.Location); }
        }

        public IAdminService Admin { get; private set; }

        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        public T Connect<T>(System.ServiceModel.Channels.Binding binding, string address)
        {
            var uri = address.StartsWith("net.pipe:", StringComparison.Ordinal)
                ? address : "net.pipe://localhost/BSPluginHost" + _process.Id + "/" + address;
            var channel = new ChannelFactory<T>(binding, new EndpointAddress(uri)).CreateChannel();
            ((IContextChannel)channel).OperationTimeout = TimeSpan.FromSeconds(60);
            return channel;
        }

        /// <summary>
        /// Makes a call. Mono 6.8's named-pipe listener drops a connection that arrives while it replaces the
        /// previous one, so a call right after another may fail with an IOException before its request is
        /// sent; such a call is made again.
        /// </summary>
        public static T Call<T>(Func<T> call)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return call();
                }
                catch (IOException) when (attempt < 600)
                {
                    Thread.Sleep(50);
                }
            }
        }

        public static void Call(Action call)
        {
            Call(() => { call(); return 0; });
        }

        public bool WaitForExit()
        {
            return _process.WaitForExit(30000);
        }

        public void Dispose()
        {
            try
            {
                if (!_process.HasExited)
                {
                    _process.Kill();
                    _process.WaitForExit(10000);
                }
            }
            catch (InvalidOperationException)
            {
                // It ended meanwhile.
            }
            _process.Dispose();
        }

        private void Collect(string line)
        {
            if (line != null)
                lock (_output) _output.AppendLine(line);
        }
    }
}
