using System;
using System.Runtime.Remoting.Lifetime;

namespace AuditRemoting
{
	/// <summary>An encapsulation of all the client/remote objects available.  All of this
    /// code doesn't really do anything overly remarkable - it just wraps =activator.getobject 
    /// because we have problems when we explicitly configure remoting like before with new
    /// versions of XPCOM.  It's sorta of a pain to write up all of this boiler plate code, but is
    /// very object oriented and tightens things up considerably.
    /// </summary>
	public static class Client
	{
		public const string ConfigURI = "Lf.AuditConfiguration";
		public const string ImportStatusURI = "Lf.ImportStatus";
        public const string ActiveDirectoryURI = "Lf.ActiveDirectory";
        public const string ActiveDirectoryURI82 = "Lf.ActiveDirectory82";
        public const string LoadPriorityURI = "Lf.LoadPriority";

        public const string PortName = "LfAuditIpcPort";
        public const string ReportURI = "LfAuditReport";
		public const string ChartControlURI = "LfAuditChartControl";
        public const string TrusteePickerCtrlURI = "LfAuditTrusteePickerCtrlURI";
        public const string PrintableReportURI = "LfAuditPrintableReportURI";

        /// <summary>
        /// All objects share the one IPC port and differ only by URI.
        /// </summary>
        private const string FormatString = "ipc://{0}/{1}";

		/// Retrieves main configuration singleton instance.
		public static IConfig GetConfiguration()
		{
			string Uri = string.Format(FormatString, PortName, ConfigURI);
			// Activator.GetObject only builds a proxy without contacting the server, so a service
			// that is not running shows up on the first call.
			return (IConfig)Activator.GetObject(typeof(IConfig), Uri);
		}

		/// Get the report configuration.  This is another singleton instance.
		public static IReportConfig GetReportConfiguration()
		{
			// Uses the same URI as GetConfiguration, so one server object serves both interfaces.
			string Uri = string.Format(FormatString, PortName, ConfigURI);
			return (IReportConfig)Activator.GetObject(typeof(IReportConfig), Uri);
		}

        /// Retrieves ImportStatus singleton instance.
        public static IImportStatus GetImportStatus()
        {
            string Uri = string.Format(FormatString, PortName, ImportStatusURI);
            return (IImportStatus)Activator.GetObject(typeof(IImportStatus), Uri);
        }

        /// Retrieves ActiveDirectory singleton instance.
        public static IActiveDirectory GetActiveDirectory()
        {
            string Uri = string.Format(FormatString, PortName, ActiveDirectoryURI);
            return (IActiveDirectory)Activator.GetObject(typeof(IActiveDirectory), Uri);
        }

        /// Retrieves ActiveDirectory singleton instance for AD 8.2.
        public static IActiveDirectory GetActiveDirectory82()
        {
            string Uri = string.Format(FormatString, PortName, ActiveDirectoryURI82);
            return (IActiveDirectory)Activator.GetObject(typeof(IActiveDirectory), Uri);
        }

		/// Get the load priority.  This is a singleton instance associated with the server.
		public static ILoadPriority GetLoadPriority()
		{
			string Uri = string.Format(FormatString, PortName, LoadPriorityURI);
			return (ILoadPriority)Activator.GetObject(typeof(ILoadPriority), Uri);
		}

		///
		/// Gets the reporting object for this process.  This object retrieves all
		/// the audit data for the file, given a set of options.
        /// 
        /// Idea: We should probably have a way to track reporting objects that are GetObject'ed,
        /// to identify if client processes (i.e. remoting clients) become disconnected for some
        /// reason (so they don't then hang on to the remoted object proxies).
        /// One way to do this could be to send a Guid at proccess initialization time to the
        /// server process, and then use the remoting ClientSponsor Register/Unregister/Lease 
        /// renewal interfaces to periodically reestablish their lifetime tehnical existence with
        /// the server.
		public static IReporting GetReportingObject()
		{
			string Uri = string.Format(FormatString, PortName, ReportURI);
			return (IReporting)Activator.GetObject(typeof(IReporting), Uri);
		}

		/// Retrieves the remotable chart object for the process.
		public static IRemotableChartControl GetChartControlObject()
		{
			string Uri = string.Format(FormatString, PortName, ChartControlURI);
			return (IRemotableChartControl)Activator.GetObject(typeof(IRemotableChartControl), Uri);
		}

        /// Retrieves the remotable TrusteePicker control object for the process.
        public static IRemotableTrusteePickerCtrl GetTrusteePickerCtrlObject()
        {
            string Uri = string.Format(FormatString, PortName, TrusteePickerCtrlURI);
            return (IRemotableTrusteePickerCtrl)Activator.GetObject(typeof(IRemotableTrusteePickerCtrl), Uri);
        }

        /// Retrieves the remotable PrintableReport object for the process.
        public static IRemotablePrintableReport GetPrintableReportObject()
        {
            string Uri = string.Format(FormatString, PortName, PrintableReportURI);
            return (IRemotablePrintableReport)Activator.GetObject(typeof(IRemotablePrintableReport), Uri);
        }
	}
}
