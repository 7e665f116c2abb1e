namespace AuditRemoting {
    // enumeration only meant to be used by the admin

    public enum ImportStatus {

        /// <summary>
        /// The stored numbers have to stay as they are.
        /// </summary>
        Queued =0,

        Loading =1,

        Loaded =2,

        Unknown = 3,

        Skipped = 4,

        SqlFull = 5

    };



    /// <summary>
    /// Gap marks a missing range between files, and Current marks the file being loaded now.
    /// </summary>
    public enum LogFileInfoType {

        File = 0,

        Gap = 1,

        Current = 2

    };



    public enum DBMSType {

        Oracle = 0, //these values are set and are to be considered read only and stable

        Sql = 1,

        SqlExpress = 2

    };

}
