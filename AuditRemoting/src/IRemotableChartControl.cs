/*
 * Declares two chart data queries on report parameters; they differ in taking the x-axis column as
 * a string or as a RemotableDataField with a literal.
 */
using System.Collections.Generic;




namespace AuditRemoting {
    public interface IRemotableChartControl {

        List<RemotableDatum> QueryData(RemotableOverallReportParams param, string xAxisCol, RemotableDataField seriesCol, string seriesColLiteral);

        List<RemotableDatum> QueryData(RemotableOverallReportParams param, RemotableDataField xAxisCol, RemotableDataField seriesCol, string xAxisColLiteral, string seriesColLiteral);

    }

}
