using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Data.Sqlite;
using Xunit;

namespace caltarix.Tests
{
    public class ProgramTests
    {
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
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output;
        }

        [Fact]
        public void ShortCodeUnderFiveDeliveryReportAndEmptyMessageAreLeftAlone()
        {
            Assert.Equal("", Run("0712345678", "225", "john", "12345"));
            Assert.Equal("", Run("0712345678", "22555", "id:1234", "stat:DELIVRD"));
            Assert.Equal("", Run("0712345678", "22555"));
        }
    }
}
