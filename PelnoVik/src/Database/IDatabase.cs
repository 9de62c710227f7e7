/*
 * Declares what a database backend offers. Queries are passed as complete SQL strings. Selected
 * rows come back as dictionaries from column name to text, either all at once or handed to a
 * callback one row or one batch at a time, together with the argument object the caller supplied.
 * The backend also lists tables, reads a table's columns, and creates or drops tables.
 */
using System;
using System.Collections.Generic;

namespace PelnoVik.Database
{
    public delegate void SelectIncrementalCallBack(Dictionary<string, string> row, Object arguments);
    public delegate void SelectIncrementalBatchCallBack(List<Dictionary<string, string>> rows, Object arguments);

    public interface IDatabase
    {
        List<Dictionary<string, string>> select(string query);
        void selectIncremental(string query, SelectIncrementalCallBack callback, Object arguments);
        void selectIncremental(string query, int batchSize, SelectIncrementalBatchCallBack callback, Object arguments);
        int insert(string query);
        int update(string query);
        int delete(string query);
        Object[] clean(Object[] arguments);
        Dictionary<string, string> getJSONConnectionDetails();
        List<string> getTableNames();
        List<DatabaseColumn> getColumns(string tableName);
        void dropTable(string tableName);
        void createTable(string tableName, List<DatabaseColumn> columns);
    }
}
