/*
 * Runs the Test.exe generator under mono in a fresh folder and checks what it writes. With no
 * argument it prints a usage line. With a user id it writes a copy script and an SQL file under a
 * folder named D:, and the SQL is replayed into SQLite to check that there is one row per copy.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CloudRecorderClient.Tests
{
    public class TestDataTests
    {
        static string Run(string folder, string arguments)
        {
            // The working directory is the fresh folder, so the output files land in it.
            var info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Test.exe") + " " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = folder,
            };
            // Turns on mono's path mapping for the Windows-style paths the program uses.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var test = Process.Start(info))
            {
                // Output is read to the end before WaitForExit, so a full pipe cannot stall the
                // child.
                var output = test.StandardOutput.ReadToEnd();
                test.WaitForExit();
                return output.Trim();
            }
        }

        [Fact]
        public void WritesCopyScriptAndSqlThatInsertsARowForEachCopy()
        {
            var folder = Helpers.NewFolder();
            // Created beforehand because the test expects the generated files inside it.
            Directory.CreateDirectory(Path.Combine(folder, "D:"));
            Assert.Equal("USAGE: Test {user_id}", Run(folder, ""));

            Run(folder, "5");
            var copies = File.ReadAllLines(Path.Combine(folder, "D:", "cp.sh"));
            Assert.Equal("cp /elvanix/test.ogg /elvanix/rec/rec_00000.ogg", copies[0]);
            using (var db = new SQLiteConnection("Data Source=" + Path.Combine(folder, "check.db")))
            {
                db.Open();
                var command = db.CreateCommand();
                // The table is made by hand with the columns the generated inserts fill.
                command.CommandText = "CREATE TABLE uploaded_files (user_id, filepath, filename, filesize, length, recorded, computer_user, called_id_name, called_id_number, account_name, status, chank_count, created, modified)";
                command.ExecuteNonQuery();
                // All the lines run in one transaction and are committed together.
                using (var transaction = db.BeginTransaction())
                {
                    foreach (var line in File.ReadLines(Path.Combine(folder, "D:", "Insert.sql")))
                    {
                        command.CommandText = line;
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
                command.CommandText = "SELECT (SELECT count(*) FROM uploaded_files) || ' ' || user_id || ' ' || filepath || ' ' || filename || ' ' || filesize || ' ' || length FROM uploaded_files WHERE rowid = 1";
                // The row count must equal the number of copy lines, one row per copy. The first
                // row carries user id 5, the first copy's path and name, the file size and the
                // length.
                Assert.Equal(copies.Length + " 5 /elvanix/rec/rec_00000.ogg rec_00000.ogg 30880 5", command.ExecuteScalar());
            }
        }
    }
}
