/*
 * Declares queries on a named repository: report pages with an optional row count, a record count,
 * a table's columns and a CSV export as a DataTable, plus a list of all SQL databases.
 */
using System.Collections.Generic;


using System.Data;



namespace AuditRemoting {
    public interface IReporting {

        DataTable GetReport(RemotableOverallReportParams param, string repo, int pageNum, int pageSize, int NumRows);

        DataTable GetReport(RemotableOverallReportParams param, string repo, int pageNum, int pageSize);

        int GetRecordCount(RemotableOverallReportParams param, string repo);

        DataTable GetTableColumns(string repo, string tableName);

        System.Data.DataTable ExportToCSV(RemotableOverallReportParams param, string repo);

        List<string> GetAllSQLDataBase();

    }

}
