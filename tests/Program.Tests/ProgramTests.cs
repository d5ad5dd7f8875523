/*
 * These tests run the built Program.dll as a separate dotnet process, passing the SMS fields as
 * arguments, and compare its standard output with exact gateway reply strings. Tests that need a
 * database first build Subscription.db in the working folder, holding one serial, and read the log
 * table back afterwards. xUnit creates a new class instance for each test, so each test gets its
 * own folder, database and log file.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Data.Sqlite;
using Xunit;

namespace caltarix.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// CreateTempSubdirectory makes a new, uniquely named folder. It is the process's working
        /// folder, where the database and the day's log are found.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        // Starts the built program as the gateway does: the SMS on the command line, standard input closed.
        private string Run(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Program.dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using Process process = Process.Start(start);
            // Closing input means any read from standard input sees end of stream instead of
            // waiting.
            process.StandardInput.Close();
            // All output is read before WaitForExit, because a full output pipe could otherwise
            // leave both processes waiting on each other.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Exit code 0 is required on every run, even the one that prints a failure.
            Assert.Equal(0, process.ExitCode);
            return output;
        }

        // Makes the working folder's database from Subscription.sql, with the serial 12345.
        private SqliteConnection MakeDatabase()
        {
            SqliteConnection conn = new SqliteConnection("Data Source=" + Path.Combine(folder, "Subscription.db"));
            conn.Open();
            SqliteCommand cmd = conn.CreateCommand();
            // The schema script and the insert run as one command text, which
            // Microsoft.Data.Sqlite executes statement by statement.
            cmd.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Subscription.sql")) + "insert into serials (BarCodes) values ('12345');";
            cmd.ExecuteNonQuery();
            return conn;
        }

        [Fact]
        public void KnownSerialIsThankedAndLogged()
        {
            using SqliteConnection conn = MakeDatabase();
            string reply = "Hi john.Thank you for participating in the Minemex Mother's Love competition. Keep purchasing Minemex for more chances of winning our amazing experiences";

            // The sender 0712345678 comes back as +254712345678, the short code 2022555 as +22555,
            // and John is greeted as john.
            Assert.Equal("{SMS:TEXT}{}{+22555}{+254712345678}{" + reply + "}" + Environment.NewLine, Run("0712345678", "2022555", "John", "12345"));

            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "select Sender, Message, ID from SerialsLog_Taltanex";
            using SqliteDataReader row = cmd.ExecuteReader();
            Assert.True(row.Read());
            // The ID column stores the short code without the plus sign.
            Assert.Equal(("+254712345678", reply, "22555"), (row.GetString(0), row.GetString(1), row.GetString(2)));
            Assert.False(row.Read());
        }

        [Fact]
        public void UnknownSerialIsRefusedByName()
        {
            using SqliteConnection conn = MakeDatabase();

            Assert.Equal("{SMS:TEXT}{}{+22555}{+254712345678}{Sorry john, the submitted details are invalid. Kindly check the number on the barcode and try again.}" + Environment.NewLine, Run("0712345678", "22555", "john", "99999"));
        }

        [Fact]
        public void EntryWithNoNumberIsRefused()
        {
            using SqliteConnection conn = MakeDatabase();

            // The serial "doe" has no digits, so the reply omits the name, unlike an unknown
            // numeric serial.
            Assert.Equal("{SMS:TEXT}{}{+22555}{+254712345678}{Sorry, the submitted details are invalid. Kindly check the number on the barcode and try again.}" + Environment.NewLine, Run("0712345678", "22555", "john", "doe"));
        }

        [Fact]
        public void ShortCodeUnderFiveDeliveryReportAndEmptyMessageAreLeftAlone()
        {
            // No reply is expected for a three-digit short code, for fields starting id: and
            // stat:, or when only two arguments are given.
            Assert.Equal("", Run("0712345678", "225", "john", "12345"));
            Assert.Equal("", Run("0712345678", "22555", "id:1234", "stat:DELIVRD"));
            Assert.Equal("", Run("0712345678", "22555"));
        }

        [Fact]
        public void FailureIsPrintedAndAppendedToTheDaysLog()
        {
            string message = "Index was outside the bounds of the array.";

            Assert.Equal(message + Environment.NewLine, Run("0712345678"));
            Assert.Equal(message + Environment.NewLine, Run("0712345678"));

            // When the second path is rooted, as on Windows, Path.Combine returns it alone.
            // Elsewhere the backslashes are ordinary file-name characters, so the file lands
            // inside the test folder.
            string[] lines = File.ReadAllLines(Path.Combine(folder, "C:\\wasp\\" + DateTime.Now.ToString("yyyyMMdd") + ".txt"));
            Assert.Equal(2, lines.Length);
            Assert.All(lines, line => Assert.EndsWith("-" + message, line));
        }
    }
}
