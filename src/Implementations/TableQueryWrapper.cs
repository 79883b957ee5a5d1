/*
 * Thin wrapper over a sqlite-net TableQuery so callers can filter and read rows through
 * ITableQueryWrapper. Where wraps the narrowed query in a new wrapper without changing this
 * wrapper's field, and the query runs against the database only when ToList is called.
 */
using Torritix.Remediation.SQLiteWrapper.Interfaces;
using SQLite;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace Torritix.Remediation.SQLiteWrapper.Implementations
{
    [ExcludeFromCodeCoverage]
    public class TableQueryWrapper<T> : ITableQueryWrapper<T>
    {
        TableQuery<T> _tableQuery;

        public TableQueryWrapper(TableQuery<T> tableQuery)
        {
            _tableQuery = tableQuery;
        }

        public List<T> ToList()
        {
            return _tableQuery.ToList();
        }

        public ITableQueryWrapper<T> Where(Expression<Func<T, bool>> predExpr)
        {
            return new TableQueryWrapper<T>(_tableQuery.Where(predExpr));
        }
    }
}
