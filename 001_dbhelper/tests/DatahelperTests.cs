/*
 * xUnit tests for Datahelper, JDParameter and Jobject against the database the config names, with
 * Npgsql types used directly. Row builds the @id/@name parameter pair, and NewTable drops and
 * recreates a test table. Together the tests cover each execute overload, the all-or-nothing
 * transaction helper, editing a parameter list, and Jobject's fallback values on null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Dranovio.DBHelper;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dranovio.DBHelper.Tests
{
    public class DatahelperTests
    {
        private static JDParameter Row(int id, string name)
        {
            JDParameter jdparam = new JDParameter();
            jdparam.Add("@id", DbType.Int32, 4, id);
            jdparam.Add("@name", DbType.String, 50, name);
            return jdparam;
        }

        private static void NewTable(string table)
        {
            // The table name is concatenated into the SQL, so callers pass only fixed test names.
            Datahelper.ExecuteNonQuery("DROP TABLE IF EXISTS " + table);
            Datahelper.ExecuteNonQuery("CREATE TABLE " + table + " (id INT PRIMARY KEY, name VARCHAR(50))");
        }

        [Fact]
        public void RunsSqlThroughTheConfiguredProvider()
        {
            NewTable("t_jobs");
            Assert.Equal(1, Datahelper.ExecuteNonQuery("INSERT INTO t_jobs VALUES (@id, @name)", Row(1, "Ann").Dbparams));
            Assert.Equal(1, Datahelper.ExecuteNonQuery("INSERT INTO t_jobs VALUES (@id, @name)", Row(2, "Bob").Dbparams));
            // Row(2, "") supplies an unused @name alongside @id = 2.
            Assert.Equal("Bob", Datahelper.ExecuteScalar("SELECT name FROM t_jobs WHERE id = @id", Row(2, "").Dbparams).ToString());

            List<string> names = new List<string>();
            using (DbDataReader reader = Datahelper.ExecuteReader("SELECT name FROM t_jobs ORDER BY id"))
                while (reader.Read()) names.Add(reader.GetString(0));
            Assert.Equal(new[] { "Ann", "Bob" }, names);

            DataSet ds = Datahelper.ExecuteDataSet("SELECT id, name FROM t_jobs ORDER BY id");
            Assert.Equal(2, ds.Tables["ds"].Rows.Count);
            Assert.Equal("Ann", ds.Tables["ds"].Rows[0]["name"]);
            // An empty command text makes ExecuteDataSet return null instead of a DataSet.
            Assert.Null(Datahelper.ExecuteDataSet(""));

            // The overloads that take a connection or a transaction use this caller-owned
            // connection, built from ConnectionStringLocalTransaction.
            using (DbConnection connection = new NpgsqlConnection(Datahelper.ConnectionStringLocalTransaction))
            {
                connection.Open();
                DbTransaction trans = connection.BeginTransaction();
                // The update touches both rows, so it reports 2. The rollback then undoes it.
                Assert.Equal(2, Datahelper.ExecuteNonQuery(trans, CommandType.Text, "UPDATE t_jobs SET name = 'X'"));
                trans.Rollback();
                // Deleting id 1 leaves only Bob. The string_agg result "Bob" at 150 shows that the
                // 'X' update was rolled back.
                Assert.Equal(1, Datahelper.ExecuteNonQuery(connection, CommandType.Text, "DELETE FROM t_jobs WHERE id = @id", Row(1, "").Dbparams));
                Assert.Equal("Bob", Datahelper.ExecuteScalar(connection, CommandType.Text, "SELECT string_agg(name, ',') FROM t_jobs").ToString());
            }
        }

        [Fact]
        public void ExecuteSqlTranCommitsAllOrNothing()
        {
            NewTable("t_tran");
            Datahelper.ExecuteSqlTran(new List<string> { "INSERT INTO t_tran VALUES (1, 'a')", "INSERT INTO t_tran VALUES (2, 'b')" });
            Assert.Equal(2, Datahelper.ExecuteScalar("SELECT COUNT(*) FROM t_tran").ToInt());

            // The second batch inserts id 3 and then fails on the duplicate id 1. The failure
            // surfaces as a plain Exception carrying the provider's message.
            Exception ex = Assert.Throws<Exception>(() => Datahelper.ExecuteSqlTran(new List<string> {
                "INSERT INTO t_tran VALUES (3, 'c')", "INSERT INTO t_tran VALUES (1, 'dup')" }));
            Assert.Contains("duplicate key", ex.Message);
            // The count stays 2, so the insert of id 3 was rolled back with the failure.
            Assert.Equal(2, Datahelper.ExecuteScalar("SELECT COUNT(*) FROM t_tran").ToInt());
        }

        [Fact]
        public void JDParameterBuildsProviderParameters()
        {
            JDParameter jdparam = new JDParameter();
            jdparam.Add("@a", DbType.Int32, 4, 1);
            // This Add overload takes only a name and type, with no size or value.
            jdparam.Add("@c", DbType.String);
            // Inserting at index 1 places @b between @a and @c.
            jdparam.Insert(1, "@b", DbType.String, 10, "x");
            Assert.IsType<NpgsqlParameter>(jdparam[0]);
            Assert.Equal(new[] { "@a", "@b", "@c" }, Array.ConvertAll(jdparam.Dbparams, p => p.ParameterName));
            Assert.Equal("x", jdparam["@b"].Value);
            // Reading an unknown name returns null, but assigning to one throws (181).
            Assert.Null(jdparam["@none"]);

            // Assigning by name replaces @c's slot with @d. Assigning by index 0 replaces @a with
            // @e.
            jdparam["@c"] = new NpgsqlParameter("@d", 2);
            jdparam[0] = new NpgsqlParameter("@e", 3);
            Assert.Throws<Exception>(() => jdparam["@none"] = new NpgsqlParameter());

            jdparam.Remove("@b");
            // After @b is removed, index 0 holds @e. Removing it leaves only @d.
            jdparam.RemoveAt(0);
            Assert.Equal("@d", jdparam.Dbparams[0].ParameterName);
            Assert.Single(jdparam.Dbparams);

            JDParameter first = new JDParameter(), second = new JDParameter();
            first.ParameterName = "@f";
            second.ParameterName = "@s";
            // The parameterless Add and Insert use the current ParameterName property. Each
            // instance keeps its own list, so second holds only @s.
            first.Add();
            second.Add();
            first.ParameterName = "@g";
            first.Add();
            first.ParameterName = "@e";
            first.Insert(0);
            Assert.Equal(new[] { "@e", "@f", "@g" }, Array.ConvertAll(first.Dbparams, p => p.ParameterName));
            Assert.Equal("@s", second.Dbparams[0].ParameterName);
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

            // A query with no rows yields a Jobject wrapping null. Its conversions fall back to 0,
            // "" and false.
            Jobject empty = Datahelper.ExecuteScalar("SELECT 1 WHERE 1 = 0");
            Assert.Null(empty.O);
            Assert.Equal(0, empty.ToInt());
            Assert.Equal("", empty.ToString());
            Assert.Equal(0m, empty.ToDecimal());
            Assert.False(empty.ToBoolean());
            Assert.False(new Jobject(DBNull.Value).ToBoolean());
            // A null value converts to the current time, formatted here to just the year.
            Assert.Equal(DateTime.Now.ToString("yyyy"), empty.ToDateTime("yyyy"));
            // An empty string also falls back to now, which is checked within one minute.
            Assert.True((DateTime.Now - new Jobject("").ToDateTime()).TotalMinutes < 1);
        }
    }
}
