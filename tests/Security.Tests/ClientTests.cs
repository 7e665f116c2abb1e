using System.Collections.Generic;
using AuditRemoting;
using AuditService;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Client's proxies reach the objects of the audit service over IPC; the stand-in service is
    /// hosted in this process.
    /// </summary>
    public class ClientTests
    {
        [Fact]
        public void ClientReachesTheServiceAndItsErrors()
        {
            AuditServiceHost.Register();

            Client.GetConfiguration().AddRespository("Finance", "dl-finance", "alice", "secret", "audit_finance", false, true);
            IReportConfig reportConfig = Client.GetReportConfiguration();
            Assert.True(reportConfig.AllowTrustee("Finance", "CORP", "alice"));

            List<TrusteeInfo> allowed = reportConfig.GetAllowedTrustees("Finance");
            Assert.Single(allowed);
            Assert.Equal("CORP", allowed[0].Domain);
            Assert.Equal("alice", allowed[0].TrusteeName);

            ObnevioException e = Assert.Throws<ObnevioException>(delegate { reportConfig.GetAllowedTrustees("Nowhere"); });
            Assert.Contains("Nowhere", e.Message);
        }
    }
}
