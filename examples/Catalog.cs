/*
 * Each part reloads through a fresh Menager, so the printed rows show what reached the database
 * file rather than what the first instance still holds in memory.
 */
using System;
using System.Data;
using System.IO;
using MenagerKatalogowDLL;
using Mono.Data.Sqlite;

namespace Examples
{
    public static partial class Program
    {
        // Makes a database from the library's schema, loads, changes and saves it through Menager,
        // then checks a catalogue file out, back in, and deletes both folders.
        static int Catalog(string folder)
        {
            Directory.CreateDirectory(folder);
            string db = Path.Combine(folder, "Master.db");
            // Deleting the file first gives every run an empty database, so ids 1 and 2 added
            // below never clash with rows from an earlier run.
            File.Delete(db);
            using (SqliteConnection c = new SqliteConnection("Data Source=" + db))
            {
                c.Open();
                new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")), c).ExecuteNonQuery();
            }
            // strAccessConn is static, so every Menager created after this line opens the new
            // file.
            Menager.strAccessConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + db + ";";

            Menager m = Load();
            // Values follow the SELECT column order used by Load: id, NameC, Rejestr.
            m.myDataSet.Tables["Katalogi"].Rows.Add(1, "Kolory", 0);
            m.myDataSet.Tables["Katalogi"].Rows.Add(2, "Wzory", 1);
            m.updateBase("Katalogi");
            Console.WriteLine("Before:");
            Print(Load());

            // Rows[0] is the "Kolory" row added first, so its Rejestr goes from 0 to 1 and the
            // second update exercises a change rather than an insert.
            m.myDataSet.Tables["Katalogi"].Rows[0]["Rejestr"] = 1;
            m.updateBase("Katalogi");
            Console.WriteLine("After:");
            Print(Load());

            string master = Path.Combine(folder, "master"), work = Path.Combine(folder, "wyrejestrowane");
            Directory.CreateDirectory(master);
            File.WriteAllText(Path.Combine(master, "Kolory.txt"), "kolory");
            // The arguments are the work folder, then the master file, then its copy inside the
            // work folder; Zarejestruj and the test below take them in the same order.
            m.Wyrejestroj(work, Path.Combine(master, "Kolory.txt"), Path.Combine(work, "Kolory.txt"));
            Console.WriteLine("Checked out: {0} exists: {1}", work, File.Exists(Path.Combine(work, "Kolory.txt")));
            m.Zarejestruj(work, Path.Combine(master, "Kolory.txt"), Path.Combine(work, "Kolory.txt"));
            Console.WriteLine("Checked in: {0} exists: {1}", work, Directory.Exists(work));
            m.Usun(master, work);
            Console.WriteLine("Deleted: {0} exists: {1}", master, Directory.Exists(master));
            return 0;
        }

        static Menager Load()
        {
            Menager m = new Menager();
            m.ConectBase("SELECT id, NameC, Rejestr FROM Katalogi", "Katalogi");
            return m;
        }

        static void Print(Menager m)
        {
            foreach (DataRow row in m.myDataSet.Tables["Katalogi"].Rows)
            {
                // Convert.ToInt32 is used instead of an (int) cast, because unboxing fails when
                // the provider returns an integer column as long.
                Console.WriteLine(new BaseData((string)row["NameC"], Convert.ToInt32(row["Rejestr"]), Convert.ToInt32(row["id"])));
            }
        }
    }
}
