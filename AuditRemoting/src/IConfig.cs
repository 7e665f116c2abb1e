/*
 * Declares server configuration operations: the DBMS type, repositories, connection info and data
 * sources, which are listed, added, removed or changed by repository name or path. Validation
 * calls check repository details, data source paths, repository existence and database server
 * connection settings. Other calls list empty SQL databases, report migration state for a
 * repository, give the service's logged-in name and percent-used figures keyed by string, and say
 * whether local help is used.
 */
using System.Collections.Generic;




namespace AuditRemoting {
    public interface IConfig {

        DBMSType DbmsType { get; }

        ConfigInfo[] GetRepositories();

        ConnectionInfo GetConnectionInfo();

        DataSource[] GetDataSources();



        void RemoveRepository(string reposName);

        ConfigInfo AddRespository(string reposName, string server, string username, string pw, string auditDB,bool useSSL, bool isSource);

        string GetAuditDatabase(string repo);
        string GetDefaultAuditDatabaseName(string repo);

        DataSource AddDataSource(string path);

        void RemoveDataSource(string path);

        void ChangeDataSource(string path, string newPath);

        void ChangeRepository(string reposName, string newServer, string newUsername, string newPw, string guid, string auditDB, bool useSSL, bool isSource);

        void ChangeConnectionInfo(string databaseType, string newServer, string authMethod, string repoName, string newUsername, string newPw, string OracleODBC);



        bool isRepositoryInfoValid(string server, string repo, string userName, string password, bool useSSL);

        bool isDataSourceValid(string path);

        bool isRepositoryExists(string repo, string server);

        void VerifyDatabaseServerConnectionInfo(string databaseType, string server, string authType, string oracleODBC, string userName, string pwd);

        List<string> GetAllEmptySQLDataBases(string repo, string server, string databaseType, string authType, string userName, string pwd);

        bool IsMigrating(string repo);

        bool IsMigratingSucceed(string repo);

        string ServiceLoggedInName();

        Dictionary<string, double> PercentUsedList();

        bool UseLocalHelp { get; }

    }

}
