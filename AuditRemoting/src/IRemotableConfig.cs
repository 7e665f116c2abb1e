/*
 * Declares configuration checks: verifying database connection details, listing empty SQL
 * databases for a repository, and asking whether an audit database is allowed, the first and last
 * with an isFirst flag.
 */
using System.Collections.Generic;




namespace AuditRemoting {
    public interface IRemotableConfig {

        void VerifyConnectionInfo(string databaseType, string newServer, string authMethod, string newRepoName, string newUsername, string newPw, string OracleODBC, bool isFirst);

        List<string> GetAllEmptySQLDataBases(string repo);

        bool IsAuditDatabaseAllowed(string repo, string auditDB, string server, string databaseType, string authType, string userName, string pwd, bool isFirst);

    }

}
