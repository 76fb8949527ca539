using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SocialMediaIntegrationPack
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// Applies each expression of the list as a Where clause.
        /// </summary>
        public static IQueryable<T> WhereAll<T>(this IQueryable<T> source, IEnumerable<Expression<Func<T, bool>>> predicates)
        {
            foreach (var predicate in predicates)
            {
                source = source.Where(predicate);
            }
            return source;
        }
    }
}
