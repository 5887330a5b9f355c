/*
 * Reads one analyte's reference range from a short-lived context, with its unit fetched eagerly.
 */
using System.Data.Linq;
using System.Linq;
using VeteransAffairs.Registries.Business;

namespace VeteransAffairs.Registries.BusinessManager
{
    public class UnitTestReferenceRangeManager : BaseBO
    {
        /// <summary>The stored reference range of an analyte in a test, with its unit, or null.</summary>
        public STD_ANALYTE_TEST_REFERENCE_RANGE GetTestReferenceRange(int testId, int analyteId)
        {
            using (_db = GetDataContext())
            {
                var options = new DataLoadOptions();
                // LoadWith fetches STD_UNIT in the same query. Because deferred loading is off and
                // the context is disposed, the caller would otherwise have no unit.
                options.LoadWith<STD_ANALYTE_TEST_REFERENCE_RANGE>(r => r.STD_UNIT);
                // LoadOptions must be assigned before the first query runs on this context.
                _db.LoadOptions = options;
                _db.DeferredLoadingEnabled = false;
                return _db.STD_ANALYTE_TEST_REFERENCE_RANGEs
                    .FirstOrDefault(r => r.STD_TEST_NAME_ID == testId && r.STD_ANALYTETYPE_ID == analyteId);
            }
        }
    }
}
