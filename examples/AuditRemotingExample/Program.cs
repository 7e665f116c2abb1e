/*
 * Runs one pass over the audit objects that Client hands out and prints each answer, then builds a
 * report query and a compact security descriptor. The order matters. Repositories are added before
 * anything names Finance, and a date range is added before its Id is asked for. BuildReportParams
 * supplies the one parameter object that the report, printable report and chart calls share. Two
 * calls are meant to fail, adding Finance twice and prioritizing a repository that was never
 * added; each catch expects ObnevioException, and any other exception type ends the program.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml.XPath;
using AuditRemoting;

namespace AuditRemotingExample
{
    /// <summary>
    /// Walks through the audit service's objects with Client, while the service runs, and prints
    /// what comes back at each step.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // A trustee as the admin console stores it.
            XPathNavigator element = new XPathDocument(new StringReader(
                "<Trustee DomainName=\"CORP\" TrusteeName=\"alice\" isUser=\"true\" isDisabled=\"false\"/>"))
                .CreateNavigator().SelectSingleNode("/Trustee");
            TrusteeInfo trustee = new TrusteeInfo(element);
            // The doubled backslash in a normal string literal prints one backslash, giving
            // CORP\alice; the Allowed and Denied lines below print the same way.
            Console.WriteLine("Trustee from XML: {0}\\{1}, user {2}, disabled {3}", trustee.Domain, trustee.TrusteeName, trustee.isUser, trustee.isDisabled);

            IConfig config = Client.GetConfiguration();
            // These two repositories are the only ones the later calls name, so they must exist
            // before any of them.
            config.AddRespository("Finance", "dl-finance", "alice", "secret", "audit_finance", false, true);
            config.AddRespository("Legal", "dl-legal", "bob", "secret", "audit_legal", true, false);
            try
            {
                // This call repeats the Finance entry, and the catch expects the service to refuse
                // it with ObnevioException.
                config.AddRespository("Finance", "dl-finance", "alice", "secret", "audit_finance", false, true);
            }
            catch (ObnevioException e)
            {
                Console.WriteLine("Adding Finance again: {0}", e.Message);
            }

            ConfigInfo[] repositories = config.GetRepositories();
            foreach (ConfigInfo repository in repositories)
            {
                ObnevioInfo info = repository.LfInfo;
                Console.WriteLine("Repository {0} on {1}, audit database {2}, source {3}", info.RepositoryName, info.ServerName, info.AuditDBName, info.IsAuditLogSource);
            }
            foreach (sCredential credential in config.GetConnectionInfo().credentials)
            {
                Console.WriteLine("Credentials: {0} as {1}", credential.repoName, credential.user);
            }

            // repositories[0] is taken to be Finance, so this relies on GetRepositories listing
            // repositories in the order they were added. If the order differs, the date ranges
            // land on another repository while GetLoadedFiles still asks about Finance.
            ConfigInfo finance = repositories[0];
            finance.AddDateRange(new DateRange(new DateTime(2024, 1, 1), new DateTime(2024, 12, 31)));
            finance.AddDateRange(new DateRange(new RelativeDate(TimeSpan.FromDays(-1)), RelativeDate.Now));
            // ranges[0] is used further down, so this array needs at least one entry, and the code
            // expects that entry to be the range with fixed bounds added first.
            DateRange[] ranges = finance.GetDateRanges();
            foreach (DateRange range in ranges)
            {
                // The u format writes a sortable pattern ending in Z but converts nothing, so a
                // local time prints as if it were UTC.
                Console.WriteLine("Date range {0:u} to {1:u}, absolute {2}, includes now {3}", range.Start.Value, range.End.Value, range.IsAbsoluteType, range.IncludesNow());
            }

            IReportConfig reportConfig = Client.GetReportConfiguration();
            reportConfig.AllowTrustee("Finance", trustee.Domain, trustee.TrusteeName);
            reportConfig.DenyTrustee("Finance", "CORP", "mallory");
            foreach (TrusteeInfo allowed in reportConfig.GetAllowedTrustees("Finance"))
            {
                Console.WriteLine("Allowed: {0}\\{1}", allowed.Domain, allowed.TrusteeName);
            }
            foreach (TrusteeInfo denied in reportConfig.GetDeniedTrustees("Finance"))
            {
                Console.WriteLine("Denied: {0}\\{1}", denied.Domain, denied.TrusteeName);
            }

            // The loaded files are looked up by the first range's Id, not by its position.
            foreach (LogFileInfo file in Client.GetImportStatus().GetLoadedFiles("Finance", ranges[0].Id))
            {
                Console.WriteLine("Loaded files: {0} from {1:u} to {2:u}", file.LogType, file.Start, file.End);
            }

            // ToArray turns each List<string> into the array passed to string.Join.
            Console.WriteLine("Domains: {0}", string.Join(", ", Client.GetActiveDirectory().GetDomainList().ToArray()));
            Console.WriteLine("Domains (8.2): {0}", string.Join(", ", Client.GetActiveDirectory82().GetDomainList().ToArray()));

            ILoadPriority loadPriority = Client.GetLoadPriority();
            loadPriority.PrioritizeLoad("Finance");
            Console.WriteLine("Finance is loaded first");
            try
            {
                // No repository of this name was added, so this call is expected to throw
                // ObnevioException.
                loadPriority.PrioritizeLoad("Nowhere");
            }
            catch (ObnevioException e)
            {
                Console.WriteLine("Prioritizing Nowhere: {0}", e.Message);
            }

            // The paged report (page 1, 50 rows), the printable report and the chart query all
            // take this one object, so they share its columns and filter.
            RemotableOverallReportParams param = BuildReportParams();
            PrintColumns("Report page", Client.GetReportingObject().GetReport(param, "Finance", 1, 50));
            PrintColumns("Printable report", Client.GetPrintableReportObject().GetPrintableReport(param));
            // In this four-argument overload the x-axis column is passed by name; the series
            // column is null, and Events goes in the last place.
            List<RemotableDatum> data = Client.GetChartControlObject().QueryData(param, "event_type", null, "Events");
            Console.WriteLine("Chart data points: {0}", data.Count);
            DataTable users = Client.GetTrusteePickerCtrlObject().FillLFUsers("Finance", "ali", "Users");
            Console.WriteLine("Trustee picker table {0}: {1} row(s)", users.TableName, users.Rows.Count);

            Console.WriteLine("Paged SQL: {0}", param.GetSqlCommandCustomPaged(1, 50).CommandText);
            Console.WriteLine("Count SQL: {0}", param.GetSqlCommandCount().CommandText);
            // The order-by text follows the command with nothing between them, so any separating
            // space has to come from one of the two strings.
            Console.WriteLine("SQL: {0}{1}", param.GetSqlCommand(), param.GetOrderByString());

            PrintSecurityDescriptor();
        }

        /// <summary>
        /// Two event types, the event time, an object name held in two tables and a text column,
        /// filtered on the trustee and sorted by time.
        /// </summary>
        private static RemotableOverallReportParams BuildReportParams()
        {
            List<RemotableDataField> cols = new List<RemotableDataField>();
            cols.Add(new RemotableDataField("event_time", new List<string>(new string[] { "audit_event" })));
            cols.Add(new RemotableDataField("object_name", new List<string>(new string[] { "audit_file", "audit_folder" })));
            cols.Add(new RemotableDataFieldCLOB("details", new List<string>(new string[] { "audit_details" })));
            // available is a separate copy of cols, so adding trustee to it leaves trustee out of
            // the selected columns.
            List<RemotableDataField> available = new List<RemotableDataField>(cols);
            available.Add(new RemotableDataField("trustee", new List<string>(new string[] { "audit_event" })));

            List<RemotableCriterionSet> criteria = new List<RemotableCriterionSet>();
            criteria.Add(new RemotableCriterionSet(true, "trustee"));
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The verbatim string keeps a single backslash in the value.
            parameters.Add("@trustee", @"CORP\alice");

            // The same cols list goes into the event selection and is also passed on its own;
            // Finance at the end names the repository.
            return new RemotableOverallReportParams(available, new List<string>(new string[] { "audit_event.trustee = ?" }), parameters,
                new RemotableWholeEventSelection(new List<int>(new int[] { 12, 13 }), cols), new RemotableWholeCriteria(criteria), cols,
                "event_time", "DESC", "object_name", "ASC", "Finance");
        }

        /// <summary>
        /// The column names print in column order; a table with no columns prints an empty list.
        /// </summary>
        private static void PrintColumns(string title, DataTable table)
        {
            List<string> names = new List<string>();
            foreach (DataColumn column in table.Columns)
            {
                names.Add(column.ColumnName);
            }
            Console.WriteLine("{0} columns: {1}; {2} row(s)", title, string.Join(", ", names.ToArray()), table.Rows.Count);
        }

        /// <summary>
        /// Encodes a security descriptor into the compact form with account names and reads it back.
        /// </summary>
        private static void PrintSecurityDescriptor()
        {
            Dictionary<string, string> accounts = new Dictionary<string, string>();
            accounts.Add("S-1-5-21-1-2-3-1001", @"CORP\alice");
            accounts.Add("S-1-1-0", "Everyone");

            RawSecurityDescriptor sd = new RawSecurityDescriptor("O:S-1-5-21-1-2-3-1001G:BAD:(A;;0x1f01ff;;;S-1-5-21-1-2-3-1001)(D;;0x1200a9;;;S-1-1-0)S:(AU;SA;0x10000;;;S-1-1-0)");
            // GetBinaryForm writes BinaryLength bytes starting at the offset, so a buffer of
            // exactly that size fits when the offset is 0.
            byte[] raw = new byte[sd.BinaryLength];
            sd.GetBinaryForm(raw, 0);

            // The resolver looks a SID up in accounts and gives null for any SID that is missing,
            // such as the built-in administrators group written as BA above.
            AuditSecurityDescriptorEncoder encoder = new AuditSecurityDescriptorEncoder(delegate(SecurityIdentifier sid)
            {
                string name;
                return accounts.TryGetValue(sid.Value, out name) ? name : null;
            });
            byte[] encoded = encoder.Encode(raw, 1);
            AuditSecurityDescriptor asd = new AuditSecurityDescriptor(encoded, 0);
            Console.WriteLine("Security descriptor: owner {0}, {1} bytes instead of {2}", asd.Name, encoded.Length, raw.Length);
            foreach (AuditAce ace in asd.DiscretionaryAcl.Aces)
            {
                // The x specifier prints the mask in lowercase hex after the literal 0x.
                Console.WriteLine("  DACL {0} {1} mask 0x{2:x}", ace.AceType, ace.Name, ace.AccessMask);
            }
            foreach (AuditAce ace in asd.SystemAcl.Aces)
            {
                Console.WriteLine("  SACL {0} {1} mask 0x{2:x}", ace.AceType, ace.Name, ace.AccessMask);
            }
        }
    }
}
