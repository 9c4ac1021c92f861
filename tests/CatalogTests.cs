/*
 * Tests Menager against a SQLite database built from the schema.sql beside the test assembly, and
 * against folders under a fresh temporary directory. Menager.strAccessConn is static, so each test
 * sets it before use. Under xUnit the tests of one class run one at a time, so they do not race on
 * that field.
 */
using System;
using System.Data;
using System.IO;
using MenagerKatalogowDLL;
using Mono.Data.Sqlite;
using Xunit;

namespace Security.Tests
{
    public class CatalogTests
    {
        private static Menager Load()
        {
            Menager m = new Menager();
            m.ConectBase("SELECT id, NameC, Rejestr FROM Katalogi", "Katalogi");
            return m;
        }

        [Fact]
        public void RowsSavedByUpdateBaseAreReadBack()
        {
            string db = Path.Combine(Fixtures.TempDir(), "Master.db");
            using (SqliteConnection c = new SqliteConnection("Data Source=" + db))
            {
                c.Open();
                new SqliteCommand(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(CatalogTests).Assembly.Location), "schema.sql")), c).ExecuteNonQuery();
            }
            // The trailing password option checks that extra Jet settings in the string do not
            // stop the database from loading.
            Menager.strAccessConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + db + ";Jet OLEDB:Database Password=x;";

            Menager m = Load();
            m.myDataSet.Tables["Katalogi"].Rows.Add(1, "Kolory", 0);
            m.updateBase("Katalogi");
            // The second update changes the saved row from Rejestr 0 to 1, covering the change
            // path after the insert.
            m.myDataSet.Tables["Katalogi"].Rows[0]["Rejestr"] = 1;
            m.updateBase("Katalogi");

            // A new Menager reads the file again. The expected text depends on BaseData.ToString
            // giving "name flaga=flag id=id".
            DataRow row = Load().myDataSet.Tables["Katalogi"].Rows[0];
            Assert.Equal("Kolory flaga=1 id=1", new BaseData((string)row["NameC"], Convert.ToInt32(row["Rejestr"]), Convert.ToInt32(row["id"])).ToString());

            // a table that isn't there fails the load instead of leaving an empty DataSet
            Assert.ThrowsAny<Exception>(() => new Menager().ConectBase("SELECT * FROM Brak", "Brak"));
        }

        [Fact]
        public void MissingDatabaseFileThrowsFromConectBase()
        {
            // Nothing ever creates none.mdb. ConectBase must throw FileNotFoundException for a
            // missing file instead of carrying on.
            Menager.strAccessConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path.Combine(Fixtures.TempDir(), "none.mdb") + ";";
            Assert.Throws<FileNotFoundException>(() => new Menager().ConectBase("SELECT * FROM Katalogi", "Katalogi"));
        }

        [Fact]
        public void CheckOutCheckInAndDeleteMoveTheFolders()
        {
            string root = Fixtures.TempDir();
            string master = Path.Combine(root, "master"), work = Path.Combine(root, "work");
            string masterFile = Path.Combine(master, "k.txt"), workFile = Path.Combine(work, "k.txt");
            Directory.CreateDirectory(master);
            File.WriteAllText(masterFile, "old");

            Menager m = new Menager();
            // Check-out must copy the master file into the work folder; the test checks this by
            // its content "old".
            m.Wyrejestroj(work, masterFile, workFile);
            Assert.Equal("old", File.ReadAllText(workFile));

            File.WriteAllText(workFile, "new");
            // Check-in must copy the edited work file back over the master file and remove the
            // work folder.
            m.Zarejestruj(work, masterFile, workFile);
            Assert.Equal("new", File.ReadAllText(masterFile));
            Assert.False(Directory.Exists(work));

            // The file is checked out again so that both folders exist when Usun is expected to
            // remove them.
            m.Wyrejestroj(work, masterFile, workFile);
            m.Usun(master, work);
            Assert.False(Directory.Exists(master));
            Assert.False(Directory.Exists(work));
        }
    }
}
