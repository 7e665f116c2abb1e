// Stand-in for the audit service: it serves Client's objects over IPC and keeps its state in memory,
// with no database and no directory. It loads no audit logs, so reports come back empty.
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using AuditRemoting;

namespace AuditService
{
    public static class AuditServiceHost
    {
        /// <summary>
        /// Opens Client's IPC port and serves one singleton at each of Client's URIs.
        /// </summary>
        public static void Register()
        {
            ChannelServices.RegisterChannel(new IpcChannel(Client.PortName), false);
            Serve(typeof(ConfigService), Client.ConfigURI);
            Serve(typeof(ImportStatusService), Client.ImportStatusURI);
            Serve(typeof(ActiveDirectoryService), Client.ActiveDirectoryURI);
            Serve(typeof(ActiveDirectoryService), Client.ActiveDirectoryURI82);
            Serve(typeof(LoadPriorityService), Client.LoadPriorityURI);
            Serve(typeof(ReportingService), Client.ReportURI);
            Serve(typeof(ChartControlService), Client.ChartControlURI);
            Serve(typeof(TrusteePickerCtrlService), Client.TrusteePickerCtrlURI);
            Serve(typeof(PrintableReportService), Client.PrintableReportURI);
        }

        private static void Serve(Type type, string uri)
        {
            RemotingConfiguration.RegisterWellKnownServiceType(type, uri, WellKnownObjectMode.Singleton);
        }

        public static void Main()
        {
            Register();
            Console.WriteLine("Audit service stand-in listening on ipc://{0}", Client.PortName);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
