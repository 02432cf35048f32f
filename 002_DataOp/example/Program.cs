/*
 * Runs the same walkthrough through DataOp's DbContext. It recreates example_user and inserts
 * three rows whose parameters come from DbContext.AddParameter and are passed straight into the
 * call. It reads the rows back as a count, through a reader and through a DataSet, then updates
 * and deletes in one ExecuteDbTran call. Each step depends on the table state left by the ones
 * before it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using DataOp;

namespace DataOp.Example
{
    // Runs each DbContext job through the helper that Config/Db.config names.
    class Program
    {
        static void Main()
        {
            // Dropping first lets reruns insert ids 1 to 3 again without a key clash.
            DbContext.ExecuteNonQuery("DROP TABLE IF EXISTS example_user");
            DbContext.ExecuteNonQuery("CREATE TABLE example_user (id INT PRIMARY KEY, name NVARCHAR(50))");

            string[] names = { "Ann", "Bob", "Cid" };
            for (int i = 0; i < names.Length; i++)
            {
                // Each AddParameter call builds one new parameter, so nothing is shared between
                // the rows.
                int rows = DbContext.ExecuteNonQuery("INSERT INTO example_user (id, name) VALUES (@id, @name)",
                    DbContext.AddParameter("@id", DbType.Int32, 4, i + 1),
                    DbContext.AddParameter("@name", DbType.String, 50, names[i]));
                Console.WriteLine("inserted {0}: {1} row(s)", names[i], rows);
            }

            // ExecuteScalar yields a Jobject, and ToInt gives the row count as an int.
            Console.WriteLine("count: {0}", DbContext.ExecuteScalar("SELECT COUNT(*) FROM example_user").ToInt());

            using (DbDataReader reader = DbContext.ExecuteReader("SELECT id, name FROM example_user ORDER BY id"))
            {
                while (reader.Read())
                    Console.WriteLine("reader: {0} {1}", reader.GetInt32(0), reader.GetString(1));
            }

            DataSet ds = DbContext.ExecuteDataSet("SELECT id, name FROM example_user ORDER BY id");
            // The filled table is named "ds" by DbContext.
            foreach (DataRow row in ds.Tables["ds"].Rows)
                Console.WriteLine("dataset: {0} {1}", row["id"], row["name"]);

            // Both statements run in one transaction, so either both apply or neither does.
            DbContext.ExecuteDbTran(new List<string> {
                "UPDATE example_user SET name = 'Dan' WHERE id = 1",
                "DELETE FROM example_user WHERE id = 3" });
            // The expected output is 2 rows, with Dan as the name for id 1.
            Console.WriteLine("after transaction: {0} row(s), first is {1}",
                DbContext.ExecuteScalar("SELECT COUNT(*) FROM example_user").ToInt(),
                DbContext.ExecuteScalar("SELECT name FROM example_user WHERE id = 1"));
        }
    }
}
