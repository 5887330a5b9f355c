/*
 * Turns a sort string into a chain of Queryable.OrderBy and ThenBy calls added to the source's
 * expression, so the query provider runs the sort. The IEnumerable overload wraps the source as a
 * queryable and materialises the sorted result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace VeteransAffairs.Registries.BusinessManager.Utilities
{
    /// <summary>
    /// Sorting by a grid's sort expression: comma-separated member paths such as
    /// "PATIENT.LAST_NAME desc, REFERRAL_ID", each optionally followed by asc or desc.
    /// </summary>
    public static class StringSortExtensions
    {
        public static IQueryable<T> OrderBy<T>(this IQueryable<T> source, string sort)
        {
            Expression expression = source.Expression;
            bool first = true;
            // For example, "PATIENT.LAST_NAME desc, REFERRAL_ID" becomes OrderByDescending(item =>
            // item.PATIENT.LAST_NAME).ThenBy(item => item.REFERRAL_ID). An empty string adds no
            // calls, and a null string throws here.
            foreach (string clause in sort.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] words = clause.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Any second word other than desc sorts ascending, and words after the second are
                // ignored.
                bool descending = words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                ParameterExpression item = Expression.Parameter(typeof(T), "item");
                // Each dotted segment becomes a property or field access; an unknown name throws
                // ArgumentException.
                Expression member = words[0].Split('.').Aggregate((Expression)item, Expression.PropertyOrField);
                string method = (first ? "OrderBy" : "ThenBy") + (descending ? "Descending" : string.Empty);
                expression = Expression.Call(typeof(Queryable), method, new[] { typeof(T), member.Type },
                    expression, Expression.Quote(Expression.Lambda(member, item)));
                first = false;
            }
            return source.Provider.CreateQuery<T>(expression);
        }

        public static IEnumerable<T> OrderBy<T>(this IEnumerable<T> source, string sort)
        {
            // ToList evaluates the sort at once, so callers get a sorted copy rather than a
            // deferred query.
            return source.AsQueryable().OrderBy(sort).ToList();
        }
    }
}
