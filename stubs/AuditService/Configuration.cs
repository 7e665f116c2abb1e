// Stand-in for the audit service: repositories, their date ranges and their trustees, kept in
// memory for as long as the process runs.
using System;
using System.Collections.Generic;
using AuditRemoting;

namespace AuditService
{
    /// <summary>
    /// A remoted object that lives as long as the service, however long it is left unused.
    /// </summary>
    public abstract class ServiceObject : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>
    /// A repository. It stays on the service, so that date ranges added through it stay there too.
    /// </summary>
    public class Repository : ServiceObject, ConfigInfo
    {
        private readonly ObnevioInfo m_info;
        private readonly List<DateRange> m_dateRanges = new List<DateRange>();
        private readonly List<TrusteeInfo> m_allowed = new List<TrusteeInfo>();
        private readonly List<TrusteeInfo> m_denied = new List<TrusteeInfo>();

        public Repository(ObnevioInfo info)
        {
            m_info = info;
        }

        public ObnevioInfo LfInfo { get { return m_info; } }

        internal List<TrusteeInfo> Allowed { get { return m_allowed; } }

        internal List<TrusteeInfo> Denied { get { return m_denied; } }

        public DateRange[] GetDateRanges()
        {
            lock (m_dateRanges)
            {
                return m_dateRanges.ToArray();
            }
        }

        public bool AddDateRange(DateRange range)
        {
            lock (m_dateRanges)
            {
                m_dateRanges.Add(range);
            }
            return true;
        }

        public void DeleteDateRange(string id) { throw new NotSupportedException(); }

        public void ChangeDateRange(string id, DateRange newDateRange) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// The repositories that every object of the service sees.
    /// </summary>
    internal static class Repositories
    {
        private static readonly List<Repository> m_repositories = new List<Repository>();

        public static Repository[] All()
        {
            lock (m_repositories)
            {
                return m_repositories.ToArray();
            }
        }

        /// <summary>
        /// The repository of that name; one that is not there throws ObnevioException.
        /// </summary>
        public static Repository Find(string reposName)
        {
            Repository repository = FindOrNull(reposName);
            if (repository == null)
            {
                throw new ObnevioException(reposName, null, new KeyNotFoundException("There is no repository named " + reposName + "."));
            }
            return repository;
        }

        public static void Add(Repository repository)
        {
            lock (m_repositories)
            {
                ObnevioInfo info = repository.LfInfo;
                if (FindOrNull(info.RepositoryName) != null)
                {
                    throw new ObnevioException(info.RepositoryName, info.ServerName, new ArgumentException("The repository " + info.RepositoryName + " is already there."));
                }
                m_repositories.Add(repository);
            }
        }

        public static void Remove(string reposName)
        {
            lock (m_repositories)
            {
                m_repositories.Remove(Find(reposName));
            }
        }

        private static Repository FindOrNull(string reposName)
        {
            lock (m_repositories)
            {
                return m_repositories.Find(delegate(Repository r) { return r.LfInfo.RepositoryName == reposName; });
            }
        }
    }

    /// <summary>
    /// Serves both IConfig and IReportConfig at Client.ConfigURI.
    /// </summary>
    public class ConfigService : ServiceObject, IConfig, IReportConfig
    {
        public ConfigInfo AddRespository(string reposName, string server, string username, string pw, string auditDB, bool useSSL, bool isSource)
        {
            Repository repository = new Repository(new ObnevioInfo(server, reposName, username, pw, Guid.NewGuid().ToString(), auditDB, useSSL, isSource));
            Repositories.Add(repository);
            return repository;
        }

        public ConfigInfo[] GetRepositories()
        {
            // An array of the interface, since the caller cannot load this assembly's types.
            Repository[] all = Repositories.All();
            ConfigInfo[] repositories = new ConfigInfo[all.Length];
            all.CopyTo(repositories, 0);
            return repositories;
        }

        public void RemoveRepository(string reposName)
        {
            Repositories.Remove(reposName);
        }

        public ConnectionInfo GetConnectionInfo()
        {
            ConnectionInfo info = new ConnectionInfo();
            foreach (Repository repository in Repositories.All())
            {
                info.AddCredentials(repository.LfInfo.RepositoryName, repository.LfInfo.UserName);
            }
            return info;
        }

        public bool AllowTrustee(string reposName, string trusteeDomain, string trusteeName)
        {
            return AddTrustee(Repositories.Find(reposName).Allowed, trusteeDomain, trusteeName);
        }

        public bool DenyTrustee(string reposName, string trusteeDomain, string trusteeName)
        {
            return AddTrustee(Repositories.Find(reposName).Denied, trusteeDomain, trusteeName);
        }

        public List<TrusteeInfo> GetAllowedTrustees(string reposName)
        {
            return CopyTrustees(Repositories.Find(reposName).Allowed);
        }

        public List<TrusteeInfo> GetDeniedTrustees(string reposName)
        {
            return CopyTrustees(Repositories.Find(reposName).Denied);
        }

        private static bool AddTrustee(List<TrusteeInfo> trustees, string trusteeDomain, string trusteeName)
        {
            TrusteeInfo trustee = new TrusteeInfo();
            trustee.Domain = trusteeDomain;
            trustee.TrusteeName = trusteeName;
            lock (trustees)
            {
                trustees.Add(trustee);
            }
            return true;
        }

        private static List<TrusteeInfo> CopyTrustees(List<TrusteeInfo> trustees)
        {
            lock (trustees)
            {
                return new List<TrusteeInfo>(trustees);
            }
        }

        public DBMSType DbmsType { get { throw new NotSupportedException(); } }
        public bool UseLocalHelp { get { throw new NotSupportedException(); } }
        public DataSource[] GetDataSources() { throw new NotSupportedException(); }
        public string GetAuditDatabase(string repo) { throw new NotSupportedException(); }
        public string GetDefaultAuditDatabaseName(string repo) { throw new NotSupportedException(); }
        public DataSource AddDataSource(string path) { throw new NotSupportedException(); }
        public void RemoveDataSource(string path) { throw new NotSupportedException(); }
        public void ChangeDataSource(string path, string newPath) { throw new NotSupportedException(); }
        public void ChangeRepository(string reposName, string newServer, string newUsername, string newPw, string guid, string auditDB, bool useSSL, bool isSource) { throw new NotSupportedException(); }
        public void ChangeConnectionInfo(string databaseType, string newServer, string authMethod, string repoName, string newUsername, string newPw, string OracleODBC) { throw new NotSupportedException(); }
        public bool isRepositoryInfoValid(string server, string repo, string userName, string password, bool useSSL) { throw new NotSupportedException(); }
        public bool isDataSourceValid(string path) { throw new NotSupportedException(); }
        public bool isRepositoryExists(string repo, string server) { throw new NotSupportedException(); }
        public void VerifyDatabaseServerConnectionInfo(string databaseType, string server, string authType, string oracleODBC, string userName, string pwd) { throw new NotSupportedException(); }
        public List<string> GetAllEmptySQLDataBases(string repo, string server, string databaseType, string authType, string userName, string pwd) { throw new NotSupportedException(); }
        public bool IsMigrating(string repo) { throw new NotSupportedException(); }
        public bool IsMigratingSucceed(string repo) { throw new NotSupportedException(); }
        public string ServiceLoggedInName() { throw new NotSupportedException(); }
        public Dictionary<string, double> PercentUsedList() { throw new NotSupportedException(); }
        public List<ConfigInfo> GetAllRepositories() { throw new NotSupportedException(); }
        public bool AddTrustee(string reposName, TrusteeInfo ti) { throw new NotSupportedException(); }
        public bool RemoveTrustee(string reposName, string trusteeDomain, string trusteeName) { throw new NotSupportedException(); }
    }
}
