using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace GetResource.Tests
{
    /// <summary>
    /// GetResource.exe run as a user runs it, from the test's folder, where the build lays it
    /// with its pictures and the main-program stand-in; it needs a display (xvfb-run).
    /// </summary>
    public class AppTests
    {
        [Fact]
        public void OpensItsWindow_ClosesWhenThereIsNothingToFetch_ThenStartsTheMainProgram()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
            File.Delete(dir + "User.ini");
            File.Delete(dir + "main-program.log");

            Process app = Process.Start(new ProcessStartInfo("mono", "GetResource.exe") { WorkingDirectory = dir, UseShellExecute = false });
            bool ended = app.WaitForExit(60000);
            if (!ended)
                app.Kill();

            Assert.True(ended);
            Assert.Equal(0, app.ExitCode);
            for (int i = 0; i < 50 && !File.Exists(dir + "main-program.log"); i++)
                System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(dir + "main-program.log"));
        }
    }
}
