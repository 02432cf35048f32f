/*
 * xUnit tests for DbContext, its DBHelper parameter cache and Jobject, run against the database
 * the config names. NewTable gives each test a fresh table. The tests cover every execute
 * overload, ExecuteDbTran's all-or-nothing behaviour, parameters built by AddParameter, the cache
 * handing out copies, and Jobject's fallback values for null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using DataOp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataOp.Tests
{
    public class DbContextTests
    {
        private static void NewTable(string table)
        {
            DbContext.ExecuteNonQuery("DROP TABLE IF EXISTS " + table);
            // The table name is concatenated into the SQL, so only fixed test names are passed.
            DbContext.ExecuteNonQuery("CREATE TABLE " + table + " (id INT PRIMARY KEY, name NVARCHAR(50))");
        }

        [Fact]
        public void RunsSqlThroughSqlHelper()
        {
            NewTable("t_jobs");
            Assert.Equal(1, DbContext.ExecuteNonQuery("INSERT INTO t_jobs VALUES (@id, @name)",
                DbContext.AddParameter("@id", DbType.Int32, 4, 1), DbContext.AddParameter("@name", DbType.String, 50, "Ann")));
            // Two inserts in one command report a combined count of 2.
            Assert.Equal(2, DbContext.ExecuteNonQuery("INSERT INTO t_jobs VALUES (2, 'Bob'); INSERT INTO t_jobs VALUES (3, 'Cid')"));
            Assert.Equal("Bob", DbContext.ExecuteScalar("SELECT name FROM t_jobs WHERE id = @id", DbContext.AddParameter("@id", DbType.Int32, 4, 2)).ToString());

            List<string> names = new List<string>();
            using (DbDataReader reader = DbContext.ExecuteReader("SELECT name FROM t_jobs ORDER BY id"))
                while (reader.Read()) names.Add(reader.GetString(0));
            Assert.Equal(new[] { "Ann", "Bob", "Cid" }, names);

            DataSet ds = DbContext.ExecuteDataSet("SELECT id, name FROM t_jobs ORDER BY id");
            Assert.Equal(3, ds.Tables["ds"].Rows.Count);
            Assert.Equal(1, ds.Tables["ds"].Rows[0]["id"]);
            // Empty command text makes ExecuteDataSet return null.
            Assert.Null(DbContext.ExecuteDataSet(""));

            // The connection and transaction overloads run on this connection that the test opens
            // itself.
            using (SqlConnection connection = new SqlConnection(DBConfig.ConnectString))
            {
                connection.Open();
                DbTransaction trans = connection.BeginTransaction();
                // All three rows match, so the update reports 3 before being rolled back.
                Assert.Equal(3, DbContext.ExecuteNonQuery(trans, CommandType.Text, "UPDATE t_jobs SET name = 'X'"));
                trans.Rollback();
                Assert.Equal(1, DbContext.ExecuteNonQuery(connection, CommandType.Text, "DELETE FROM t_jobs WHERE id = 1"));
                // Two rows remain after the delete, and neither is named 'X', which confirms the
                // rollback.
                Assert.Equal(2, DbContext.ExecuteScalar(connection, CommandType.Text, "SELECT COUNT(*) FROM t_jobs WHERE name <> 'X'").ToInt());
            }
        }

        [Fact]
        public void ExecuteDbTranCommitsAllOrNothing()
        {
            NewTable("t_tran");
            DbContext.ExecuteDbTran(new List<string> { "INSERT INTO t_tran VALUES (1, 'a')", "INSERT INTO t_tran VALUES (2, 'b')" });
            Assert.Equal(2, DbContext.ExecuteScalar("SELECT COUNT(*) FROM t_tran").ToInt());

            // The batch inserts id 3 and then fails on the duplicate id 1. The error comes back as
            // a plain Exception with the database's message.
            Exception ex = Assert.Throws<Exception>(() => DbContext.ExecuteDbTran(new List<string> {
                "INSERT INTO t_tran VALUES (3, 'c')", "INSERT INTO t_tran VALUES (1, 'dup')" }));
            Assert.Contains("UNIQUE constraint failed", ex.Message);
            // The count is still 2, so id 3 was not kept.
            Assert.Equal(2, DbContext.ExecuteScalar("SELECT COUNT(*) FROM t_tran").ToInt());
        }

        [Fact]
        public void ParametersAreBuiltAndCachedAsCopies()
        {
            // AddParameter returns a SqlParameter with name, type, size and value set.
            SqlParameter parameter = Assert.IsType<SqlParameter>(DbContext.AddParameter("@name", DbType.String, 50, "Ann"));
            Assert.Equal("@name", parameter.ParameterName);
            Assert.Equal(DbType.String, parameter.DbType);
            Assert.Equal(50, parameter.Size);
            Assert.Equal("Ann", parameter.Value);

            // The helper class named in the config is created by reflection and cast to DBHelper.
            DBHelper helper = (DBHelper)typeof(DbContext).Assembly.CreateInstance("DataOp." + DBConfig.DbClassName);
            helper.CacheParameters("key", parameter);
            DbParameter[] cached = helper.GetCachedParameters("key");
            // The cache returns copies. Changing a returned copy does not alter what later lookups
            // return, and an unknown key gives null.
            Assert.NotSame(parameter, cached[0]);
            Assert.Equal("Ann", cached[0].Value);
            cached[0].Value = "Bob";
            Assert.Equal("Ann", helper.GetCachedParameters("key")[0].Value);
            Assert.Null(helper.GetCachedParameters("unknown"));
        }

        [Fact]
        public void JobjectConvertsAndDefaults()
        {
            Jobject value = new Jobject("12");
            Assert.Equal(12, value.ToInt());
            Assert.Equal(12m, value.ToDecimal());
            Assert.Equal(12.0, value.ToDouble());
            Assert.Equal((byte)12, value.ToByte());
            Assert.Equal("2020-01-02", new Jobject(new DateTime(2020, 1, 2)).ToDateTime("yyyy-MM-dd"));

            // A query with no rows gives a Jobject wrapping null, whose conversions fall back to
            // 0, "" and false.
            Jobject empty = DbContext.ExecuteScalar("SELECT 1 WHERE 1 = 0");
            Assert.Null(empty.O);
            Assert.Equal(0, empty.ToInt());
            Assert.Equal("", empty.ToString());
            Assert.Equal(0m, empty.ToDecimal());
            Assert.False(empty.ToBoolean());
            Assert.False(new Jobject(DBNull.Value).ToBoolean());
            // A null value converts to the current time, checked here by year.
            Assert.Equal(DateTime.Now.ToString("yyyy"), empty.ToDateTime("yyyy"));
            // An empty string also falls back to now, within one minute.
            Assert.True((DateTime.Now - new Jobject("").ToDateTime()).TotalMinutes < 1);
        }
    }
}
