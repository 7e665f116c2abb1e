// Stand-in for the audit service: the objects that report on the repositories. The stand-in loads
// no audit logs and asks no directory, so they answer from their arguments and the repositories.
using System;
using System.Collections.Generic;
using System.Data;
using AuditRemoting;

namespace AuditService
{
    public class ImportStatusService : ServiceObject, IImportStatus
    {
        /// <summary>
        /// No log file is loaded, so the whole date range comes back as one gap.
        /// </summary>
        public List<LogFileInfo> GetLoadedFiles(string reposName, string dateRangeId)
        {
            List<LogFileInfo> files = new List<LogFileInfo>();
            foreach (DateRange range in Repositories.Find(reposName).GetDateRanges())
            {
                if (range.Id == dateRangeId)
                {
                    files.Add(new LogFileInfo(Guid.NewGuid(), range.Start.Value, range.End.Value, string.Empty, LogFileInfoType.Gap, 0, 0));
                }
            }
            return files;
        }

        public LogFileInfo GetCurrentImport(string repositoryName) { throw new NotSupportedException(); }
        public bool GetPercentUsed(string reposName, out double percentUsed) { throw new NotSupportedException(); }
    }

    public class ActiveDirectoryService : ServiceObject, IActiveDirectory
    {
        public List<string> GetDomainList()
        {
            return new List<string>(new string[] { Environment.UserDomainName });
        }

        public List<ADTrustee> GetGroups() { throw new NotSupportedException(); }
        public List<ADTrustee> GetMembers(string group) { throw new NotSupportedException(); }
        public List<Dictionary<string, object>> SearchByString(string domain, bool searchUsers, bool searchGroups, string searchString) { throw new NotSupportedException(); }
        public string Domain { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    }

    public class LoadPriorityService : ServiceObject, ILoadPriority
    {
        private string m_prioritized;

        /// <summary>
        /// Remembers the repository to load first; nothing is loaded here.
        /// </summary>
        public void PrioritizeLoad(string reposName)
        {
            m_prioritized = Repositories.Find(reposName).LfInfo.RepositoryName;
        }
    }

    public class ReportingService : ServiceObject, IReporting
    {
        /// <summary>
        /// There is no audit data, so a report is an empty table with the selected columns.
        /// </summary>
        internal static DataTable EmptyReport(RemotableOverallReportParams param, string tableName)
        {
            DataTable table = new DataTable(tableName);
            foreach (RemotableDataField column in param.Options.GetAllSelectedColumns())
            {
                table.Columns.Add(column.FieldID);
            }
            return table;
        }

        public DataTable GetReport(RemotableOverallReportParams param, string repo, int pageNum, int pageSize)
        {
            return EmptyReport(param, Repositories.Find(repo).LfInfo.RepositoryName);
        }

        public DataTable GetReport(RemotableOverallReportParams param, string repo, int pageNum, int pageSize, int NumRows) { throw new NotSupportedException(); }
        public int GetRecordCount(RemotableOverallReportParams param, string repo) { throw new NotSupportedException(); }
        public DataTable GetTableColumns(string repo, string tableName) { throw new NotSupportedException(); }
        public DataTable ExportToCSV(RemotableOverallReportParams param, string repo) { throw new NotSupportedException(); }
        public List<string> GetAllSQLDataBase() { throw new NotSupportedException(); }
    }

    public class PrintableReportService : ServiceObject, IRemotablePrintableReport
    {
        public DataTable GetPrintableReport(RemotableOverallReportParams param)
        {
            return ReportingService.EmptyReport(param, "PrintableReport");
        }
    }

    public class ChartControlService : ServiceObject, IRemotableChartControl
    {
        /// <summary>
        /// There is no audit data to count, so there are no data points.
        /// </summary>
        public List<RemotableDatum> QueryData(RemotableOverallReportParams param, string xAxisCol, RemotableDataField seriesCol, string seriesColLiteral)
        {
            return new List<RemotableDatum>();
        }

        public List<RemotableDatum> QueryData(RemotableOverallReportParams param, RemotableDataField xAxisCol, RemotableDataField seriesCol, string xAxisColLiteral, string seriesColLiteral) { throw new NotSupportedException(); }
    }

    public class TrusteePickerCtrlService : ServiceObject, IRemotableTrusteePickerCtrl
    {
        /// <summary>
        /// The repository's own user is the only user known here.
        /// </summary>
        public DataTable FillLFUsers(string repo, string searchString, string dataTableName)
        {
            string userName = Repositories.Find(repo).LfInfo.UserName;
            DataTable table = new DataTable(dataTableName);
            table.Columns.Add("UserName");
            if (userName.Contains(searchString))
            {
                table.Rows.Add(userName);
            }
            return table;
        }
    }
}
