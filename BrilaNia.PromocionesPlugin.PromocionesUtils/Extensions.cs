using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Linq.Expressions;

namespace BrilaNia.PromocionesPlugin.PromocionesUtils
{
    public static class Extensions
    {
        /// <summary>
        /// Turns a lambda such as x =&gt; x.Orders.First().Lines into the string include path
        /// "Orders.Lines".
        /// </summary>
        public static ObjectQuery<T> Include<T>(this ObjectQuery<T> mainQuery,
                Expression<Func<T, object>> subSelector)
        {
            string path = TransformSelector(subSelector);


            return mainQuery.Include(path);
        }

        /// <summary>
        /// The largest value of the selector, or its default when the source is empty.
        /// </summary>
        public static TResult MaxIfAny<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector)
        {
            return source.Any() ? source.Max(selector) : default(TResult);
        }

        /// <summary>
        /// Works on the text of the expression. Indexer and First() calls are stripped and every
        /// closing parenthesis is removed. With useFirstIndexOf true, the lambda parameter prefix
        /// is cut at the first dot. Otherwise only the last member name is kept.
        /// </summary>
        private static string TransformSelector(LambdaExpression selector, bool useFirstIndexOf = true)
        {
            string str = selector.Body.ToString();
            str = str.Replace("get_Item(0).", "");
            str = str.Replace("First().", ""); //Para que funcione con OrderBy el First() es lo ultimo no el primero.
            str = str.Replace("Convert(", "").Replace(")", "");
            if (useFirstIndexOf)
            {
                var startIndex = str.IndexOf(".");
                return str.Substring(startIndex + 1);
            }
            else
            {
                var startIndex = str.LastIndexOf(".");
                return str.Substring(startIndex + 1);
            }
        }
    }
}
