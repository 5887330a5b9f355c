// Stand-in for the outside System.Linq.Dynamic library: the string OrderBy that the EFR_Lib
// managers call, handed on to the served System.Linq.Dynamic.Core package.
using System.Linq.Dynamic.Core;

namespace System.Linq.Dynamic
{
    public static class DynamicQueryable
    {
        // Sorts by an ordering text such as "REFERRAL_ID desc" or "Workflow.WKF_CASE_ID desc, X";
        // @0.. in the text stand for values. The query stays an IQueryable, so LINQ to SQL sorts
        // in SQL. An unknown property name throws when the text is parsed.
        public static IQueryable<T> OrderBy<T>(this IQueryable<T> source, string ordering, params object[] values)
        {
            return DynamicQueryableExtensions.OrderBy(source, ordering, values);
        }
    }
}
