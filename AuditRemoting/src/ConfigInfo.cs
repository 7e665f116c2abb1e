/*
 * Declares a configuration's date ranges, changed or deleted by id, plus its LfInfo.
 */
namespace AuditRemoting {
    public interface ConfigInfo {

        DateRange[] GetDateRanges();

        void DeleteDateRange(string id);

        bool AddDateRange(DateRange range);

        void ChangeDateRange(string id, DateRange newDateRange);

        ObnevioInfo LfInfo { get; }

    }



}
