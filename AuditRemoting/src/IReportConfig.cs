/*
 * Declares per-repository trustee management: listing repositories, allowing, denying, adding and
 * removing trustees by domain and name, and listing allowed and denied trustees; the changing
 * calls return a bool.
 */
using System.Collections.Generic;




namespace AuditRemoting {
    public interface IReportConfig {

        List<ConfigInfo> GetAllRepositories();

        bool AllowTrustee(string reposName, string trusteeDomain, string trusteeName);

        bool DenyTrustee(string reposName, string trusteeDomain, string trusteeName);

        bool AddTrustee(string reposName, TrusteeInfo ti);

        bool RemoveTrustee(string reposName, string trusteeDomain, string trusteeName);

        List<TrusteeInfo> GetAllowedTrustees(string reposName);

        List<TrusteeInfo> GetDeniedTrustees(string reposName);

    }



}
