using System;
using System.Linq.Expressions;
using System.Reflection;

namespace DalsaTra.Utils
{
    /// <summary>
    /// Names properties of T through expressions, e.g. GetProperty(x => x.Name).
    /// </summary>
    public static class PropertyHelper<T>
    {
        public static PropertyInfo GetProperty<TValue>(Expression<Func<T, TValue>> selector)
        {
            return (PropertyInfo)((MemberExpression)selector.Body).Member;
        }
    }
}
