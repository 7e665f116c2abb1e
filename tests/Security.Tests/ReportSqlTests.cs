/*
 * Tests for the SQL text and ODBC parameters that RemotableOverallReportParams builds. The fixed
 * input is three display columns, one of them a CLOB, a trustee condition with two positional
 * parameters, and a list of event types. They check the paged query, the count query, the plain
 * select and the ORDER BY clause.
 */
using System.Collections.Generic;
using System.Data.Odbc;
using AuditRemoting;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The report SQL that RemotableOverallReportParams builds.
    /// </summary>
    public class ReportSqlTests
    {
        /// <summary>
        /// Every table named by the fields is left-joined once onto audit_event by event_id, in the
        /// order the fields first name it.
        /// </summary>
        private const string Joins = " FROM audit_event"
            + " LEFT JOIN audit_file ON audit_event.event_id = audit_file.event_id"
            + " LEFT JOIN audit_folder ON audit_event.event_id = audit_folder.event_id"
            + " LEFT JOIN audit_details ON audit_event.event_id = audit_details.event_id";

        /// <summary>
        /// A field read from two tables becomes COALESCE over them in the listed order, and the
        /// CLOB field is wrapped in TO_CHAR.
        /// </summary>
        private const string Columns = "audit_event.event_time, "
            + "COALESCE(audit_file.object_name, audit_folder.object_name) AS object_name, "
            + "TO_CHAR(audit_details.details) AS details";

        /// <summary>
        /// The condition text is copied into the WHERE clause as given. ODBC placeholders are
        /// positional, so the two parameters must stay in insertion order: first alice, then bob.
        /// </summary>
        private const string Cond = "(audit_event.trustee = ? OR audit_event.trustee = ?)";

        private static RemotableOverallReportParams Build(List<int> events, string primarySortColumn)
        {
            List<RemotableDataField> cols = new List<RemotableDataField>();
            cols.Add(new RemotableDataField("event_time", new List<string>(new string[] { "audit_event" })));
            cols.Add(new RemotableDataField("object_name", new List<string>(new string[] { "audit_file", "audit_folder" })));
            cols.Add(new RemotableDataFieldCLOB("details", new List<string>(new string[] { "audit_details" })));
            List<RemotableDataField> avail = new List<RemotableDataField>(cols);
            // trustee is available but not displayed; a criterion set and the condition refer to
            // it.
            avail.Add(new RemotableDataField("trustee", new List<string>(new string[] { "audit_event" })));

            List<RemotableCriterionSet> csets = new List<RemotableCriterionSet>();
            csets.Add(new RemotableCriterionSet(false, "event_time"));
            csets.Add(new RemotableCriterionSet(true, "trustee"));

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@first", "alice");
            parameters.Add("@second", "bob");

            // event_time sorts DESC as the primary column, then object_name ASC.
            return new RemotableOverallReportParams(avail, new List<string>(new string[] { Cond }), parameters,
                new RemotableWholeEventSelection(events, cols), new RemotableWholeCriteria(csets), cols,
                primarySortColumn, "DESC", "object_name", "ASC", "repo");
        }

        [Fact]
        public void CustomPagedCommandRanksFilteredRowsAndPicksThePage()
        {
            // Page 2 of size 3 ranks rows (2-1)*3+1 = 4 through 2*3 = 6, which gives BETWEEN 4 AND
            // 6. Read the other way round, the bounds would be 5 and 6.
            OdbcCommand command = Build(new List<int>(new int[] { 12, 13 }), "event_time").GetSqlCommandCustomPaged(2, 3);

            Assert.Equal("SELECT * FROM ( SELECT " + Columns
                + ", ROW_NUMBER() OVER(ORDER BY audit_event.event_time DESC,"
                + "COALESCE(audit_file.object_name, audit_folder.object_name) ASC) AS Cur_Rank_"
                + Joins + " WHERE audit_event.event_type IN (12, 13) AND " + Cond
                + " ) TableWithRanks WHERE Cur_Rank_ BETWEEN 4 AND 6", command.CommandText);
            Assert.Equal(2, command.Parameters.Count);
            Assert.Equal("@first", command.Parameters[0].ParameterName);
            Assert.Equal("alice", command.Parameters[0].Value);
            Assert.Equal("@second", command.Parameters[1].ParameterName);
            Assert.Equal("bob", command.Parameters[1].Value);
        }

        [Fact]
        public void CountCommandUsesTheSameJoinsAndFilter()
        {
            OdbcCommand command = Build(new List<int>(new int[] { 12, 13 }), "event_time").GetSqlCommandCount();

            // The count has the same joins and filter as the paged query, but no ranking or ORDER
            // BY.
            Assert.Equal("SELECT COUNT(*)" + Joins + " WHERE audit_event.event_type IN (12, 13) AND " + Cond, command.CommandText);
            Assert.Equal(2, command.Parameters.Count);
        }

        [Fact]
        public void PlainSelectWithoutEventTypesExcludesHiddenTypes()
        {
            // An empty event list turns into NOT IN over a fixed list instead of IN, and
            // GetSqlCommand returns the text itself.
            Assert.Equal("SELECT " + Columns + Joins
                + " WHERE audit_event.event_type NOT IN (144,143,134) AND " + Cond,
                Build(new List<int>(), "event_time").GetSqlCommand());
        }

        [Fact]
        public void OrderByNeedsAnAvailablePrimaryColumn()
        {
            Assert.Equal(" ORDER BY audit_event.event_time DESC, COALESCE(audit_file.object_name, audit_folder.object_name) ASC",
                Build(new List<int>(), "event_time").GetOrderByString());
            // A primary column that is not among the available fields yields an empty clause,
            // dropping the secondary sort as well.
            Assert.Equal("", Build(new List<int>(), "no_such_column").GetOrderByString());
        }
    }
}
