/*
 * Exercises the Datahelper static API end to end on one table. It recreates example_user, inserts
 * three rows with JDParameter-built parameters, and reads them back three ways: as a scalar count,
 * through a reader and through a DataSet. It then applies an update and a delete together with
 * ExecuteSqlTran. Each step relies on the table state the earlier steps left behind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Dranovio.DBHelper;

namespace Dranovio.DBHelper.Example
{
    // Runs each Datahelper job against the database that Config/Db.config names.
    class Program
    {
        static void Main()
        {
            // Dropping first lets the example be rerun without a primary-key clash on the inserts.
            Datahelper.ExecuteNonQuery("DROP TABLE IF EXISTS example_user");
            Datahelper.ExecuteNonQuery("CREATE TABLE example_user (id INT PRIMARY KEY, name VARCHAR(50))");

            string[] names = { "Ann", "Bob", "Cid" };
            for (int i = 0; i < names.Length; i++)
            {
                // A new JDParameter for each row keeps each insert at exactly two parameters,
                // because Add appends to the set.
                JDParameter jdparam = new JDParameter();
                // i + 1 gives ids 1, 2 and 3 for Ann, Bob and Cid.
                jdparam.Add("@id", DbType.Int32, 4, i + 1);
                jdparam.Add("@name", DbType.String, 50, names[i]);
                int rows = Datahelper.ExecuteNonQuery("INSERT INTO example_user (id, name) VALUES (@id, @name)", jdparam.Dbparams);
                Console.WriteLine("inserted {0}: {1} row(s)", names[i], rows);
            }

            // ExecuteScalar returns a Jobject, and ToInt turns the count into an int.
            Console.WriteLine("count: {0}", Datahelper.ExecuteScalar("SELECT COUNT(*) FROM example_user").ToInt());

            using (DbDataReader reader = Datahelper.ExecuteReader("SELECT id, name FROM example_user ORDER BY id"))
            {
                while (reader.Read())
                    Console.WriteLine("reader: {0} {1}", reader.GetInt32(0), reader.GetString(1));
            }

            DataSet ds = Datahelper.ExecuteDataSet("SELECT id, name FROM example_user ORDER BY id");
            // Datahelper names the filled table "ds", so it is looked up by that name.
            foreach (DataRow row in ds.Tables["ds"].Rows)
                Console.WriteLine("dataset: {0} {1}", row["id"], row["name"]);

            Datahelper.ExecuteSqlTran(new List<string> {
                "UPDATE example_user SET name = 'Dan' WHERE id = 1",
                "DELETE FROM example_user WHERE id = 3" });
            // After the transaction this should report 2 rows, with Dan first.
            Console.WriteLine("after transaction: {0} row(s), first is {1}",
                Datahelper.ExecuteScalar("SELECT COUNT(*) FROM example_user").ToInt(),
                Datahelper.ExecuteScalar("SELECT name FROM example_user WHERE id = 1"));
        }
    }
}
