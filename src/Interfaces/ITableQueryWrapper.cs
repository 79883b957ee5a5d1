/*
 * Chainable filter over a table's rows, read out as a list by ToList.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Torritix.Remediation.SQLiteWrapper.Interfaces
{
    public interface ITableQueryWrapper<T>
    {
        ITableQueryWrapper<T> Where(Expression<Func<T, bool>> predExpr);
        List<T> ToList();
    }
}
