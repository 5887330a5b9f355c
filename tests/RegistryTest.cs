using System.Threading;
using VeteransAffairs.Registries.BusinessManager;

namespace EFR_Lib.Tests
{
    /// <summary>
    /// Base of the tests that run against the database behind the SQL Server stand-in (started by
    /// start.sh with tests/data), signed in as the host signs a user in.
    /// </summary>
    public abstract class RegistryTest
    {
        protected RegistryTest()
        {
            Thread.CurrentPrincipal = new UserAccountManager(@"VA\tester", "EFR");
        }
    }
}
