/*
 * Declares one call that returns a printable report as a DataTable.
 */
using System.Data;



namespace AuditRemoting {
    public interface IRemotablePrintableReport {

        System.Data.DataTable GetPrintableReport(RemotableOverallReportParams param);

    }

}
