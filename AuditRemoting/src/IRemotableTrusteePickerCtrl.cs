/*
 * Declares a user search in a repository that returns a DataTable with a given name.
 */
using System.Data;



namespace AuditRemoting {
    public interface IRemotableTrusteePickerCtrl {

        DataTable FillLFUsers(string repo, string searchString, string dataTableName);

    }

}
