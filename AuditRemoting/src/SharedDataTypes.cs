using System;
using System.Text;
using System.Runtime.CompilerServices;

using System.Runtime.Serialization.Formatters.Binary;
using System.Data.Odbc;
using System.Collections.Generic;
using System.Data.OleDb;



namespace AuditRemoting
{
    ///
    /// A serializable object which represents the dates between which audit data should be searched.
    /// It can be specified by absolute dates (i.e. 2005/10/26) or relative dates (i.e. yesterday until now).
    ///
    [Serializable]
    public class DateRange
    {
        /// id of DateRange
        public readonly string Id;
        /// start of the date range
        public readonly DateEndPoint Start;
        /// end of the date range
        public readonly DateEndPoint End;
        /// whether the date range is absolute-type
        public readonly bool IsAbsoluteType;

        public DateRange(DateEndPoint start, DateEndPoint end)
        {
            // Every range built this way gets a fresh Id; use the Id constructor to keep one read
            // back from a file.
            Id = System.Guid.NewGuid().ToString();
            Start = start;
            End = end;
            // A range counts as absolute only if its start is an AbsoluteDate; the end type is not
            // checked.
            IsAbsoluteType = start is AbsoluteDate;
        }

        public DateRange(DateTime start, DateTime end) : this(new AbsoluteDate(start), new AbsoluteDate(end))
        {
            // Redundant with the chained constructor, which already sets this from the
            // AbsoluteDate start.
            IsAbsoluteType = true;
        }

        /// initilize with Id from a file
        public DateRange(string id, DateEndPoint start, DateEndPoint end)
        {
            Id = id;
            Start = start;
            End = end;
            IsAbsoluteType = start is AbsoluteDate;
        }

        /// return true if now is in the date range. otherwise, return false.
        public bool IncludesNow() { return Start.CompareToNow() <= 0 && End.CompareToNow() >= 0; }
        
        /// <summary>
        /// Drops milliseconds and ticks but keeps Kind, so 10:15:43.900 becomes 10:15:43.000.
        /// </summary>
        public static DateTime RoundToSecond(DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Kind);
        }
    }

    ///
    /// A serializable object which represents a point in time in the audit data-space.
    /// This will usually be an abolute date of the form 2005-10-26 19:15:43.
    ///
    [Serializable]
    public class AbsoluteDate : DateEndPoint
    {
        private DateTime m_val;

        /// <summary>
        /// The local time is converted to UTC before the sub-second part is dropped, so Value is
        /// always whole-second UTC.
        /// </summary>
        public AbsoluteDate(DateTime val) { m_val = DateRange.RoundToSecond(val.ToUniversalTime()); }

        public DateTime Value { get { return m_val; } }

        /// <summary>
        /// Negative means the date is in the past, zero is only reached when it matches the current
        /// UTC tick exactly.
        /// </summary>
        public int CompareToNow() { return m_val.CompareTo(DateTime.UtcNow); }
    }

    ///
    /// A serializable object which represents a period in time in the audit data-space.
    /// This will usually be a relative date indicating something like yesterday, or today.
    ///
    [Serializable]
    public class RelativeDate : DateEndPoint
    {
        public static readonly RelativeDate Now = new RelativeDate(TimeSpan.Zero);
        public readonly TimeSpan Offset;

        public RelativeDate(TimeSpan offset) { Offset = offset; }

        /// the point in time that's offset away from current time.
        public DateTime Value 
        { 
            get
            {
                // A zero offset means "now" and is rounded to the second like absolute dates.
                if (Offset == TimeSpan.Zero)
                    return DateRange.RoundToSecond(DateTime.UtcNow);

                // Any other offset is measured from local midnight today, in UTC; an offset of -1
                // day gives the start of yesterday.
                return DateTime.Today.ToUniversalTime().Add(this.Offset);
            }
        }

        /// Compare value of relative date with current time.
        public int CompareToNow()
        {
            // A zero offset is now itself; any other offset compares its Value with the clock.
            if (Offset == TimeSpan.Zero)
                return 0;
            return Value.CompareTo(DateTime.UtcNow);
        }
    }

    /// The license information object for updating UI.
    [Serializable]
    public class LicenseInfo
    {
        // registered organization
        public string RegisteredOrganization;
        // maximum number of databases
        public int NumberOfDatabases;
        // version information
        public string Version;
        // beta license flag
        public bool Beta;

        public LicenseInfo() { }
    }

    /// The connection information object for updating UI.
    [Serializable]
    public class ConnectionInfo
    {
        public const string SqlExpressInstance = @"localhost\Obnevio";

        //database type
        public DBMSType dbType;
        // server name
        public string server;
        // windows/database authentication setting
        public string authType;
        // database user name
        public string user;
        // oracleODBCDriver
        public string oracleODBCDriver;
        // credentials
        public List<sCredential> credentials;

        public ConnectionInfo()
        {
            // Defaults point at the local SQL Express instance with Windows authentication.
            dbType = DBMSType.SqlExpress;
            server = SqlExpressInstance;
            authType = "winAuth";
            user = "";
            oracleODBCDriver = "";
            credentials = new List<sCredential>();
        }

        /// <summary>
        /// Duplicates are not checked, so the same repository can be added more than once; the
        /// result is always true.
        /// </summary>
        public bool AddCredentials(string repoName, string user)
        {
            sCredential credential = new sCredential();
            credential.repoName = repoName;
            credential.user = user;
            credentials.Add(credential);
            return true;
        }
    }

    // struct for credential information
    [Serializable]        
    public class sCredential
    {
        // repositoryName
        public string repoName;
        // userNmae
        public string user;
    }

    ///
    /// An object similar to FileInfo for displaying log file status in the remoted UI.
    /// 
    ///
    /// This object is mostly used for it's Serializable attribute allowing it to be 
    /// transfered via remoting to the admin console.  A FileInfo reference can't be 
    /// returned to the remote client or it will attempt to access it's members locally
    /// instead of remotely and fail, since the log data files are not stored on the 
    /// client machine.
    /// 
    /// This object is quite specific at the moment, but could later be generalized for
    /// remoting to a ToString()-less UI.
    /// 
    ///
    [Serializable]
    public class LogFileInfo
    {
        public readonly string LogFileId;
        public readonly DateTime Start;
        public readonly DateTime End;
        public readonly string FileName;
        public readonly LogFileInfoType LogType;
        public readonly long StartEventID;
        public readonly long EndEventID;
        // represents the percentage of the file already loaded/parsed
        public float PercentLoaded = 0F;

        public LogFileInfo(Guid id, DateTime start, DateTime end, string fileName, LogFileInfoType logType, long starteventid, long endeventid)
        {
            LogFileId = id.ToString();
            Start = start;
            End = end;
            FileName = fileName;
            LogType = logType;
            StartEventID = starteventid;
            EndEventID = endeventid;
        }
    }

    ///
    /// An object which represents a DL+ server instance.
    ///
    [Serializable]
    public class ObnevioInfo
    {
        public string ServerName = null;
        public string RepositoryName = null;
        public string UserName = null;
        public string Password = null;
        public bool UseSSL = false;

        /// ObnevioInfo can by created by Guid
        public string Guid = null;

        /// whether or not this DL+ instance is being used for providing audit data.
        public bool IsAuditLogSource = false;

        /// create a ObnevioInfo instance
        public ObnevioInfo(string server, string repos, string user, string pw, 
            bool useSSL, bool isSource)
        {
            ServerName = server;
            RepositoryName = repos;
            UserName = user;
            Password = pw;
            UseSSL = useSSL;
            IsAuditLogSource = isSource;
        }

        /// create a ObnevioInfo instance
        public ObnevioInfo(string server, string repos, string user, string pw,
            string guid, bool useSSL, bool isSource)
            : this(server, repos, user, pw, useSSL, isSource)
        {
            Guid = guid; 
        }

        /// <summary>
        /// AuditDBName is set after the chained constructors run, so it is null in the shorter
        /// overloads.
        /// </summary>
        public ObnevioInfo(string server, string repos, string user, string pw,
            string guid, string auditDBName, bool useSSL, bool isSource)
            : this(server, repos, user, pw, guid, useSSL, isSource)
        {
            AuditDBName = auditDBName;
        }

        public ObnevioInfo() { }

        /// audit databases can be customized in each repository
        public string AuditDBName;
    }

    /// object for a Trustee information retrieved from AD
    [Serializable]
    public class ADTrustee
    {
        public readonly string Domain;
        public readonly string AccountName;
        public readonly string DisplayName;

        public ADTrustee(string domain, string acctName, string dispName)
        {
            Domain = domain;
            AccountName = acctName;
            DisplayName = dispName;
        }
    }

    /// <summary>
    /// information for a trustee
    /// </summary>
    [Serializable]
    public class TrusteeInfo
    {
        /// <summary>
        /// Domain Name
        /// </summary>
        public string Domain = null;

        /// <summary>
        /// Trustee Name(User Id)
        /// </summary>
        public string TrusteeName = null;

        /// <summary>
        /// user or not
        /// </summary>
        public bool isUser = false;

        /// <summary>
        /// enabled or not
        /// </summary>
        public bool isDisabled = false;

        public TrusteeInfo() { }

        /// <summary>
        /// Missing attributes come back as empty strings, and an empty or non-boolean flag makes
        /// Convert.ToBoolean throw, so both flag attributes must be present.
        /// </summary>
        public TrusteeInfo(System.Xml.XPath.XPathNavigator navigator)
        {
            Domain = navigator.GetAttribute("DomainName", "");
            TrusteeName = navigator.GetAttribute("TrusteeName", "");
            isUser = Convert.ToBoolean(navigator.GetAttribute("isUser", ""));
            isDisabled = Convert.ToBoolean(navigator.GetAttribute("isDisabled", ""));
        }
    }

    /// database configuration information for Wizard
    [Serializable]
    public class WizardDatabaseConfigurationInfo
    {
        public bool IsFirst = false;
        public string DBType = null;
        public string DBAuthType = null;
        public string UserName = null;
        public string Password = null;
        public string Server = null;
        public string AuditDB = null;
        public string OracleDriver = null;
    }

    /// Folder information for wizard
    [Serializable]
    public class WizardFolderInfo
    {
        public string Server = null;
        public string Path = null;
    }

    /// Repository information for wizard
    [Serializable]
    public class WizardRepositoryInfo
    {
        public string Server = null;
        public string Repository = null;
        public string UserName = null;
        public string Password = null;
        public bool UseWindowsAuth = false;
        public bool IsAuditSource = false;
        public bool UseSSL = false;
    }

    /// searachable data information
    [Serializable]
    public class WizardSearchableDataInfo
    {
        // 0 = custom
        // 1 = all
        public int Type = 0;
        public object StartTime = null;
        public object EndTime = null;
    }

    /// Repository information for wizard
    [Serializable]
    public class RepositoryWizardInfo
    {
        public WizardRepositoryInfo RepositoryInfo;
        public WizardFolderInfo[] Folders;
        public WizardDatabaseConfigurationInfo DatabaseInfo;
        public WizardSearchableDataInfo[] DateRanges;
        public WizardPermissionInfo[] Permissions;
    }

    /// <summary>
    /// permission information for wizard
    /// </summary>
    [Serializable]
    public class WizardPermissionInfo : TrusteeInfo
    {
        /// <summary>
        /// allowed to view audit trails or not
        /// </summary>
        public bool isAllowed = false;
    }

    /// class that carries information needed to search for audit data
    [Serializable]
    public class RemotableCriterionSet
    {
        public readonly bool isInUse;
        public readonly string FieldID;

        public RemotableCriterionSet(bool isInUse,
            string FieldID)
        {
            this.isInUse = isInUse;
            this.FieldID = FieldID;
        }
    }

    /// field within audit_event that's displayable
    [Serializable]
    public class RemotableDataField
    {
        private List<string> m_tables;
        private string m_FieldID;

        public RemotableDataField(string FieldID, List<string> tables) 
        { m_FieldID = FieldID; m_tables = tables; }

        public string FieldID { get { return m_FieldID; } }
        public IEnumerable<string> Tables { get { return m_tables; } }

        /// <summary>
        /// With several tables the value is taken from the first table where it is not null;
        /// event_id is excluded because every table holds the same join key.
        /// </summary>
        public virtual string GetSelectArgument()
        {
            if (m_tables.Count > 1 && m_FieldID != "event_id")
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("COALESCE(");
                bool first = true;
                foreach (string table in m_tables)
                {
                    if (!first) sb.Append(", ");
                    first = false;
                    sb.Append(FormatSQLColumn(table));
                }
                sb.Append(") AS " + FieldID);

                return sb.ToString();
            }
            else return FormatSQLColumn(m_tables[0]);
        }
        protected virtual string FormatSQLColumn(string table)
        {
            return string.Format("{0}.{1}", table, m_FieldID);
        }

        /// <summary>
        /// Same expression as the select argument but without the alias, so it can be used inside
        /// ORDER BY.
        /// </summary>
        public virtual string GetRowNumberArgument()
        {
            if (m_tables.Count > 1 && m_FieldID != "event_id")
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("COALESCE(");
                bool first = true;
                foreach (string table in m_tables)
                {
                    if (!first) sb.Append(", ");
                    first = false;
                    sb.Append(FormatSQLColumn(table));
                }
                sb.Append(")");

                return sb.ToString();
            }
            else return FormatSQLColumn(m_tables[0]);
        }
    }

    [Serializable]
    public class RemotableDataFieldLOB : RemotableDataField
    {
        public RemotableDataFieldLOB(string FieldID, List<string> tables) : base(FieldID, tables) { }
        /// <summary>
        /// Unlike the base class this always adds an alias, even for one table, and applies
        /// COALESCE to event_id as well.
        /// </summary>
        public override string GetSelectArgument()
        {
            List<string> tables =  (List<string>)Tables;
            if (tables.Count > 1)
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("COALESCE(");
                bool first = true;
                foreach (string table in tables)
                {
                    if (!first) sb.Append(", ");
                    first = false;
                    sb.Append(FormatSQLColumn(table));
                }

                sb.Append(") AS " + FieldID);
                return sb.ToString();
            }
            else return FormatSQLColumn(tables[0]) + " AS " + FieldID;
        }
    }

    [Serializable]
    public class RemotableDataFieldBLOB : RemotableDataFieldLOB
    {
        public RemotableDataFieldBLOB(string FieldID, List<string> tables) : base(FieldID, tables) { }
        /// <summary>
        /// Ordering uses the length of the binary value, since the value itself is not used as a
        /// sort key.
        /// </summary>
        public override string GetRowNumberArgument()
        {
            List<string> tables = (List<string>)Tables;
            if (tables.Count > 1)
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("COALESCE(");
                bool first = true;
                foreach (string table in tables)
                {
                    if (!first) sb.Append(", ");
                    first = false;
                    sb.Append(FormatSQLColumn(table));
                }
                sb.Append(")");

                return string.Format("length({0})", sb.ToString());
            }
            else return string.Format("length({0})", FormatSQLColumn(tables[0]));
        }
    }

    [Serializable]
    public class RemotableDataFieldCLOB : RemotableDataFieldLOB
    {
        public RemotableDataFieldCLOB(string FieldID, List<string> tables) : base(FieldID, tables) { }

        /// <summary>
        /// Character LOBs are converted to character text so COALESCE and ordering can handle them.
        /// </summary>
        protected override string FormatSQLColumn(string table)
        {
            return string.Format("TO_CHAR({0}.{1})", table, FieldID);
        }
    }

    [Serializable]
    public class RemotableDataFieldNCLOB : RemotableDataFieldLOB
    {
        public RemotableDataFieldNCLOB(string FieldID, List<string> tables) : base(FieldID, tables) { }

        protected override string FormatSQLColumn(string table)
        {
            return string.Format("TO_NCHAR({0}.{1})", table, FieldID);
        }
    }

    /// <summary>
    /// This represents all the information needed to construct a final SqlCommand object.
    /// 
    /// This is a serializable object, so please refrain from doing anything too clever
    /// with it.  Additionally, note that the employment of "odbc" namespace implies that
    /// this code should not care what the name of the final database is.  Future renaming 
    /// from sqlserver to something else or updates to C#'s native namespaces should not 
    /// cause problems here.  Please keep it that way.
    /// </summary>
    [Serializable]
    public class RemotableWholeEventSelection
    {
        private static string m_CommonTable = "audit_event";
        private static string m_CommonID = "event_id";
        private static string m_EventTypeCol = "audit_event.event_type";
        private static string m_EventTimeCol = "event_time";
        private static string m_TrusteeCol = "trustee";
        private List<int> listEvents;
        private List<RemotableDataField> listCols;

        public RemotableWholeEventSelection(List<int> listEvents, 
            List<RemotableDataField> listCols)
        {
            this.listEvents = listEvents;
            this.listCols = listCols;
        }

        /// <summary>
        /// Used when no event types are selected, so every type except these is returned.
        /// </summary>
        private void AppendToSelectExcludeHiddenColumns(StringBuilder sb)
        {
            sb.Append(" WHERE ");
            sb.AppendFormat("{0} NOT IN (", m_EventTypeCol);
            sb.Append("144,");
            sb.Append("143,");
            sb.Append("134");
            sb.Append(")");
        }

        public string GetSqlSelectCustomPagedDerivedTable(List<RemotableDataField> selectedCols,
            string primarySortCol, bool primaryIsDesc, string secondarySortCol, bool secondaryIsDesc)
        {
            List<string> tables = GetTablesForAllFields(selectedCols);
            // An empty column list leads to selectedCols[0] being read below, which throws.
            if (selectedCols.Count == 0 && tables.Count == 0)
                return string.Empty;

            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT ");

            RemotableDataField primaryCol = null, secondaryCol = null;
            bool first = true;
            foreach (RemotableDataField column in selectedCols)
            {
                if (!first) sb.Append(", ");
                first = false;
                sb.Append(column.GetSelectArgument());

                if (column.FieldID == primarySortCol) primaryCol = column;
                if (column.FieldID == secondarySortCol) secondaryCol = column;
            }
            string primaryColRowNum;

            // When the primary sort column is not selected, the first selected column is used for
            // ranking.
            if (primaryCol != null)
                primaryColRowNum = primaryCol.GetRowNumberArgument();
            else
                primaryColRowNum = selectedCols[0].GetRowNumberArgument();
            string secondaryColRowNum = null;

            if (secondaryCol != null)
                secondaryColRowNum = secondaryCol.GetRowNumberArgument();

            // Cur_Rank_ numbers the rows so the outer query can pick out one page.
            sb.Append(", ");
            if (secondaryCol == null)
                sb.AppendFormat("ROW_NUMBER() OVER(ORDER BY {0} {1}) AS {2}",
                        primaryColRowNum, primaryIsDesc ? "DESC" : "ASC", "Cur_Rank_");
            else
                sb.AppendFormat("ROW_NUMBER() OVER(ORDER BY {0} {1},{2} {3}) AS {4}",
                        primaryColRowNum, primaryIsDesc ? "DESC" : "ASC",
                        secondaryColRowNum, secondaryIsDesc ? "DESC" : "ASC", "Cur_Rank_");

            sb.Append(" FROM " + m_CommonTable);
            // Each extra table is joined to audit_event on event_id; LEFT JOIN keeps events that
            // have no row there.
            foreach (string table in tables)
            {
                sb.Append(" LEFT JOIN " + table + " ON " + m_CommonTable + "."
                    + m_CommonID + " = " + table + "." + m_CommonID);
            }

            if (listEvents.Count != 0)
            {
                sb.Append(" WHERE ");
                sb.Append(m_EventTypeCol + " IN (");

                bool firstEvent = true;
                foreach (int evt in listEvents)
                {
                    if (!firstEvent)
                        sb.Append(", ");
                    firstEvent = false;
                    sb.Append(evt.ToString());
                }
                sb.Append(")");
            }
            else
                AppendToSelectExcludeHiddenColumns(sb);

            return sb.ToString();
        }

        private List<string> GetTablesForAllFields(List<RemotableDataField> listCols)
        {
            List<string> tables = new List<string>();
            foreach (RemotableDataField col in listCols)
            {
                foreach (string table in col.Tables)
                {
                    // audit_event is already the FROM table and is left out; each table is listed
                    // once, in first-seen order.
                    if (table != m_CommonTable && !tables.Contains(table))
                        tables.Add(table);
                }
            }
            return tables;
        }

        public List<string> GetTablesForAllFields() 
        { return GetTablesForAllFields(this.listCols); }

        /// <summary>
        /// Uses the same joins and filter as the select, so the count matches the rows a paged
        /// query can return.
        /// </summary>
        public string GetSqlSelectCount()
        {
            List<string> tables = GetTablesForAllFields(this.listCols);
            if (listCols.Count == 0 && tables.Count == 0)
                return string.Empty;

            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT COUNT(*)");

            sb.Append(" FROM " + m_CommonTable);
            foreach (string table in tables)
            {
                sb.AppendFormat(" LEFT JOIN {0} ON {1}.{2} = {0}.{2}",
                       table, m_CommonTable, m_CommonID);
            }

            if (listEvents.Count != 0)
            {
                sb.Append(" WHERE ");
                sb.Append(m_EventTypeCol + " IN (");

                bool firstEvent = true;
                foreach (int evt in listEvents)
                {
                    if (!firstEvent)
                        sb.Append(", ");
                    firstEvent = false;
                    sb.Append(evt.ToString());
                }
                sb.Append(")");
            }
            else
                AppendToSelectExcludeHiddenColumns(sb);

            return sb.ToString();
        }

        /// Creates an SQL SELECT command based on class members using odbc from C#
        public string GetSqlSelect()
        {
            List<string> tables = GetTablesForAllFields(this.listCols);
            if (listCols.Count == 0 && tables.Count == 0)
                return string.Empty;

            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT ");

            bool first = true;
            foreach (RemotableDataField column in listCols)
            {
                if (!first) sb.Append(", ");
                first = false;
                sb.Append(column.GetSelectArgument());
            }

            sb.Append(" FROM " + m_CommonTable);
            foreach (string table in tables)
            {
                sb.AppendFormat(" LEFT JOIN {0} ON {1}.{2} = {0}.{2}", 
                       table, m_CommonTable, m_CommonID);
            }

            if (listEvents.Count != 0)
            {
                sb.Append(" WHERE ");
                sb.Append(m_EventTypeCol + " IN (");

                bool firstEvent = true;
                foreach (int evt in listEvents)
                {
                    if (!firstEvent)
                        sb.Append(", ");
                    firstEvent = false;
                    sb.Append(evt.ToString());
                }
                sb.Append(")");
            }
            else
                AppendToSelectExcludeHiddenColumns(sb);

            return sb.ToString();
        }

        /// Return list of all the columns that are being repored on in the generic report.
        public List<RemotableDataField> GetAllSelectedColumns()
        {
            return this.listCols;
        }
    }

    /// <summary>A class to represent the information that a middle tier can see when 
    /// running a report and retrieving data.  Currently, the server sends
    /// this object to to client, so that the driver can handle tracking the 
    /// custom series state without sending a large number of remote messages.
    /// </summary>
    [Serializable]
    public class RemotableOverallReportParams
    {
        // Note that RemotableWholeEventSelection is so basic that I don't really see
        // it's use except in writing here, because there isn't an object that handles
        // GetEventSelection except for this one.
        private RemotableWholeEventSelection options;
        private List<RemotableDataField> listAvailCols;
        private List<string> defined_conds;
        private RemotableWholeCriteria criteria;
        //Refers to list of selected columns in the right panel including ones hidden from typeselect.
        private List<RemotableDataField> selectedCols;
        private string primarySortCol;
        private bool primaryIsDesc;
        private string secondarySortCol;
        private bool secondaryIsDesc;
        private string m_SelAuditRepository;
        private Dictionary<string, object> m_queryStringParameters;

        ///
        public string SelAuditRepository { get { return m_SelAuditRepository; } }

        /// <summary>
        /// Utilize this to encompass what events are being searched for based upon the
        /// report configuration.
        /// </summary>
        public RemotableWholeEventSelection Options { get { return this.options; } }
        
        public Dictionary<string, object> queryStringParameters { get { return m_queryStringParameters; } }

        /// <summary>
        /// Create a new RemotableOverallReportParams instance
        /// </summary>
        /// <param name="listAvailCols">The current valid available columns for this report. 
        /// (Should probably be a superset of the columns stored in the options object).</param>
        /// <param name="defined_conds">A list of sql query strings that correspond to the 
        /// search criteria represented by the selCriteria object.</param>
        /// <param name="options">The starting RemotableWholeEventSelection from the AdminConsole.</param>
        /// <param name="criteria">The starting RemotableWholeCriteria from the AdminConsole.</param>
        /// <param name="selectedCols">The columns currently selected in the AdminConsole.</param>
        /// <param name="selAuditRepository">The audit repository</param>
        public RemotableOverallReportParams(
            List<RemotableDataField> listAvailCols,
            List<string> defined_conds,
            Dictionary<string, object> queryStringParameters,
            RemotableWholeEventSelection options,
            RemotableWholeCriteria criteria,
            List<RemotableDataField> selectedCols,
            string primarySortColumn, string primarySortDir, string secondarySortColumn, string secondarySortDir,
            string selAuditRepository)
        {
            this.m_queryStringParameters = queryStringParameters;
            this.listAvailCols = listAvailCols;
            this.defined_conds = defined_conds;
            this.options = options;
            this.criteria = criteria;
            this.selectedCols = selectedCols;
            this.primarySortCol = primarySortColumn;
            // Only an exact "DESC" sorts descending; any other value sorts ascending, and null
            // throws.
            this.primaryIsDesc = primarySortDir.Equals("DESC");
            this.secondarySortCol = secondarySortColumn;
            this.secondaryIsDesc = secondarySortDir.Equals("DESC");
            this.m_SelAuditRepository = selAuditRepository;
        }

        public OdbcCommand GetSqlCommandCustomPaged(int pageNum, int pageSize)
        {
            string query = "";
            string subquery = this.options.GetSqlSelectCustomPagedDerivedTable(
                this.selectedCols, primarySortCol, primaryIsDesc, secondarySortCol, secondaryIsDesc);

            if (subquery.Length == 0)
                return null;

            // The condition clause is added inside the subquery so the filter applies before rows
            // are ranked.
            string cond = this.criteria.GetSqlConditionClause(this.listAvailCols, this.defined_conds);
            subquery += (cond.Length > 0 ? " AND " + cond : "");
            string subqueryWithAppendage = string.Format("( {0} ) {1}",
                subquery, "TableWithRanks");

            // Pages start at 1: page 3 of size 50 gives ranks 101 to 150.
            query = string.Format("SELECT * FROM {0} WHERE {1} BETWEEN {2} AND {3}",
                subqueryWithAppendage, "Cur_Rank_", (pageNum - 1) * pageSize + 1, pageNum * pageSize);

            if (!query.Equals("") && query != null)
            {
                OdbcCommand command = new OdbcCommand();
                command.CommandText = query;
                // Parameters are added in dictionary order; ODBC binds them by position, so the
                // order must follow the placeholders in defined_conds.
                foreach (KeyValuePair<string, object> pair in m_queryStringParameters) command.Parameters.Add(new OdbcParameter(pair.Key, pair.Value));
                return command;
            }
            else
                return null;
        }

        public OdbcCommand GetSqlCommandCount()
        {
            string query = this.options.GetSqlSelectCount();

            if (query.Length == 0)
                return null;

            OdbcCommand command = new OdbcCommand();

            string cond = this.criteria.GetSqlConditionClause(this.listAvailCols, this.defined_conds);
            query += (cond.Length > 0 ? " AND " + cond : "");
            command.CommandText = query;
            
            foreach (KeyValuePair<string, object> pair in m_queryStringParameters)
                command.Parameters.Add(new OdbcParameter(pair.Key, pair.Value));

            return command;
        }

        public string GetSqlCommand()
        {
            string query = this.options.GetSqlSelect();

            if (query.Length == 0)
                return query;

            string cond = this.criteria.GetSqlConditionClause(this.listAvailCols, this.defined_conds);
            query += (cond.Length > 0 ? " AND " + cond : "");

            return query;
        }

        public string GetOrderByString()
        {
            string orderByString = "";
            RemotableDataField sortCol = null;

            // Without a primary column no ordering is produced, even when a secondary one is set.
            if (primarySortCol == null || primarySortCol == String.Empty)
            {
                return "";
            }

            // Sort columns are looked up in the available columns, not the selected ones.
            foreach (RemotableDataField column in this.listAvailCols)
            {
                if (column.FieldID == primarySortCol)
                {
                    sortCol = column;
                    orderByString = string.Format(" ORDER BY {0} {1}",
                        column.GetRowNumberArgument(), primaryIsDesc ? "DESC" : "ASC");
                    break;
                }
            }

            if (sortCol == null)
                return "";

            if (secondarySortCol != null && secondarySortCol != String.Empty)
            {
                foreach (RemotableDataField column in this.listAvailCols)
                {
                    if (column.FieldID == secondarySortCol)
                    {
                        orderByString += string.Format(", {0} {1}",
                            column.GetRowNumberArgument(), secondaryIsDesc ? "DESC" : "ASC");
                        break;
                    }
                }
            }

            return orderByString;
        }
    }

    /// <summary>A class to represent the information that a middle tier can see when 
    /// it is trying to run a report, listen to data, and transfer into
    /// a series object.  We use this object to track the product of ANDs
    /// between criterion to query the SQL database for the appropriate
    /// criterion.
    /// </summary>
    [Serializable]
    public class RemotableWholeCriteria
    {
        private List<RemotableCriterionSet> csets;

        public RemotableWholeCriteria(List<RemotableCriterionSet> csets)
        {
            this.csets = csets;
        }

        /// <summary>
        /// This condition clause is then appended in middle tier to the options SqlCommand.
        /// </summary>
        /// <param name="listAvailCols"></param>
        /// <param name="defined_conds"></param>
        /// <returns></returns>
        public string GetSqlConditionClause(
            List<RemotableDataField> listAvailCols,
            List<string> defined_conds)
        {
            StringBuilder sb = new StringBuilder();

            bool first = true;
            int ithDefinedCond = 0;
            // defined_conds holds one entry for each criterion that is in use and has an available
            // field, in the same order; a missing entry throws.
            foreach (RemotableCriterionSet cs in this.csets)
            {
                if (cs.isInUse)
                {
                    if (listAvailCols.Find(delegate(RemotableDataField d){return d.FieldID == cs.FieldID;}) != null)
                    {
                        // Ok, this criterion set has a valid id, so let's add it!
                        if (!first) 
                            sb.Append(" AND ");
                        first = false;

                        // The text is inserted as is, and any values in it are bound from the
                        // query-string parameters.
                        string exprCond = defined_conds[ithDefinedCond];
                        ithDefinedCond++;
                        sb.Append(exprCond);
                    }
                }
            }

            return sb.ToString();
        }
    }
    /// <summary>
    /// The atom of data sent back to the client (containing the row argument, the
    /// column argument, and the count of values)
    /// </summary>
    [Serializable]
    public struct RemotableDatum
    {
        public readonly object XAxis;
        public readonly object Series;
        public readonly int Value;

        public RemotableDatum(object xAxis, object series, int value)
        {
            XAxis = xAxis;
            Series = series;
            Value = value;

        }

        public RemotableDatum(object xAxis, int value)
        {
            XAxis = xAxis;
            Series = null;
            Value = value;
        }

    }


    [Serializable]
    public class RepositoryServerInfo
    {
        public string Repository;
        public string Server;
        
        public RepositoryServerInfo(string repo, string server)
        {
            Repository = repo;
            Server = server;
        }
    }
}
