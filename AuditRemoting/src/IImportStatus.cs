using System.Collections.Generic;




namespace AuditRemoting {
    /// <summary>
    /// Shows the import progress of audit log files.
    /// </summary>
    public interface IImportStatus {

        LogFileInfo GetCurrentImport(string repositoryName);

        List<LogFileInfo> GetLoadedFiles(string reposName, string dateRangeId);

        //force an update on percent used before returning.  This should be used sparingly.

        bool GetPercentUsed(string reposName, out double percentUsed);

    }



}
