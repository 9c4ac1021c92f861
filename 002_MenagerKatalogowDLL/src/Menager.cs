/*
 * Loads a table from an Access database through Jet OLE DB into a DataSet, writes changes back,
 * and copies or deletes files and folders between a master location and a working location.
 * ConectBase must run before updateBase, because it creates the connection, command, adapter and
 * DataSet that updateBase reuses. Wyrejestroj and Zarejestruj copy a file between masterPath and
 * unregisteredPath in opposite directions, and Usun removes both directory trees. Before each copy
 * or delete, the read-only attribute is cleared so the file operation does not throw.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Threading;

namespace MenagerKatalogowDLL
{
    public class Menager
    {
        /// <summary>
        /// Shared by every instance; ConectBase reads the database file path out of the Data Source
        /// part of this string.
        /// </summary>
        public static string strAccessConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=C:\\Documents and Settings\\All Users\\Dokumenty\\Master.mdb;Jet OLEDB:Database Password=YOUR_PASSWORD;";

        /// <summary>
        /// Set by ConectBase; updateBase takes its own table name argument instead.
        /// </summary>
        private string tableName;

        public DataSet myDataSet { get; set; }
        /// <summary>
        /// Null until ConectBase has run, so calling updateBase first fails on this adapter.
        /// </summary>
        public OleDbDataAdapter myDataAdapter { get; set; }
        public OleDbCommand myAccessCommand { get; set; }
        public OleDbConnection myAccessConn { get; set; }

        //default
        public Menager()
        {
        }

        //Initializes a set of database objects for accessing and manipulating data with MS Access
        public void ConectBase(string strAccessSelect, string tableName)
        {
            //wyciągij ścieżkę z stringa strAccessConn
            var sourceParts = strAccessConn.Split(new[] { "Source=" }, StringSplitOptions.None);
            // Takes the text after "Source=" up to the next semicolon, so "...;Data
            // Source=D:\a.mdb;Jet..." gives "D:\a.mdb"; a string without "Source=" makes index 1
            // throw.
            var path = sourceParts[1].Split(';')[0];
            // odblokuj plik jesli jest starged-only (w innym wypadku program wywala wyjatek))
            bool isReadOnly = false;
            // Throws if no file exists at that path, before any connection is made.
            isReadOnly = (File.GetAttributes(path) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
            if (isReadOnly == true)
            {
                File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
            }

            this.tableName = tableName;
            myAccessConn = new OleDbConnection(strAccessConn);
            myDataSet = new DataSet();
            try
            {
                //Creates the command associated with the connection.
                myAccessCommand = new OleDbCommand(strAccessSelect, myAccessConn);
                myDataAdapter = new OleDbDataAdapter(myAccessCommand);
                
                // Fill would open a closed connection itself; opening it here keeps one connection
                // for the builder and the fill, and the finally block closes it.
                myAccessConn.Open();
                //Builds insert, update, and delete commands. (When not using command builders, you must explicitly set these commands)
                OleDbCommandBuilder myAccessCommandBuilder =
                    new OleDbCommandBuilder(myDataAdapter);
                // On failure the error is written to the console and passed on to the caller.
                myDataAdapter.Fill(myDataSet, tableName);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: Failed to retrieve the required data from the DataBase." +
                    "\n{0}", e.Message);
                throw;
            }
            finally
            {
                //zamknij połączenie
                myAccessConn.Close();
            }
        }

        /// <summary>
        /// Writes added, changed and deleted rows of the named DataTable back through the commands
        /// the builder in ConectBase generates; the adapter opens and closes the connection itself.
        /// </summary>
        public void updateBase(string tableName)
        {
            // Update the table from the data in the myDataSet.

            try
            {
                myDataAdapter.Update(myDataSet, tableName);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Creates workingFolder (no effect if it already exists), clears read-only on masterPath
        /// and copies that file to unregisteredPath, overwriting any file there.
        /// </summary>
        public void Wyrejestroj(string workingFolder, string masterPath, string unregisteredPath)
        {
            DirectoryInfo folder = new DirectoryInfo(workingFolder);
            folder.Create();
            
            // odblokuj katalog jesli jest starged-only (w innym wypadku program wywala wyjatek))
            bool isReadOnly = false;
            try
            {
                isReadOnly = (File.GetAttributes(masterPath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
                if (isReadOnly == true)
                {
                    File.SetAttributes(masterPath, File.GetAttributes(masterPath) & ~FileAttributes.ReadOnly);
                }

                File.Copy(masterPath, unregisteredPath, true);
            }
            catch (IOException)
            {                
                throw;
            }
        }

        /// <summary>
        /// Copies unregisteredPath back over masterPath, then waits until nothing else holds
        /// unregisteredPath open before deleting the whole workingFolder tree.
        /// </summary>
        public void Zarejestruj(string workingFolder, string masterPath, string unregisteredPath)
        {
            // odblokuj katalog jesli jest starged-only (w innym wypadku program wywala wyjatek))
            bool isReadOnly = false;
            try
            {
                isReadOnly = (File.GetAttributes(unregisteredPath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
                if (isReadOnly == true)
                {
                    File.SetAttributes(unregisteredPath, File.GetAttributes(unregisteredPath) & ~FileAttributes.ReadOnly);
                }

                File.Copy(unregisteredPath, masterPath, true);

                // Checks every 2 seconds; the loop ends only when IsFileClosed returns true,
                // blocking the calling thread meanwhile.
                while (true)
                {
                    if (IsFileClosed(unregisteredPath))
                    {
                        Directory.Delete(workingFolder, true);
                        break;
                    }
                    Thread.Sleep(2000);
                }
            }
            catch (IOException)
            {
                throw;
            }
        }

        /// <summary>
        /// Opening with FileShare.None fails with an IOException while any other handle is open,
        /// and the using block releases the handle at once. A missing file also raises an
        /// IOException, so it returns false too.
        /// </summary>
        public static bool IsFileClosed(string filename)
        {
            try
            {
                using (File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return true;
                }
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes unregisteredPath and then masterPath as directory trees, each only if it exists;
        /// an error on the first stops before the second is tried.
        /// </summary>
        public void Usun(string masterPath, string unregisteredPath)
        {
            bool isReadOnly = false;
            if (Directory.Exists(unregisteredPath)) //jeśli katalog istnieje to go usuń
            {
                try
                {
                    // File.GetAttributes also reads directories; only the directory's own
                    // read-only flag is cleared, not the flags of the files inside.
                    isReadOnly = (File.GetAttributes(unregisteredPath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
                    if (isReadOnly == true)
                    {
                        File.SetAttributes(unregisteredPath, File.GetAttributes(unregisteredPath) & ~FileAttributes.ReadOnly);
                    }
                    Directory.Delete(unregisteredPath, true);                    
                }
                catch (IOException)
                {
                    throw;
                }
            }
            if (Directory.Exists(masterPath)) //jeśli katalog istnieje to go usuń
            {
                try
                {
                    isReadOnly = (File.GetAttributes(masterPath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
                    if (isReadOnly == true)
                    {
                        File.SetAttributes(masterPath, File.GetAttributes(masterPath) & ~FileAttributes.ReadOnly);
                    }
                    
                    Directory.Delete(masterPath, true);
                }
                catch (IOException)
                {
                    throw;
                }
            }
        }
    }
}
