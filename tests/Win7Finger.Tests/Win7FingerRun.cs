/*
 * Each instance owns a fresh folder under the temp path, where tests write their input files
 * through File. Start runs the program with that folder as its working directory, so relative
 * names such as services.txt resolve there. OutLog then reads back the event log entries that mono
 * stored under the same folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Win7Finger.Tests
{
    // Starts Win7Finger.exe under mono the way the README does, in a new temporary folder.
    internal class Win7FingerRun
    {
        public string Folder = Path.Combine(Path.GetTempPath(), "Win7Finger." + Guid.NewGuid().ToString("N"));

        public Win7FingerRun()
        {
            Directory.CreateDirectory(Folder);
        }

        public int Start(string args)
        {
            string here = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs five levels from the test output folder to stubs/bin, where the stub
            // assemblies are built.
            string stubs = Path.GetFullPath(Path.Combine(here, "..", "..", "..", "..", "..", "stubs", "bin"));
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(here, "Win7Finger.exe") + "\" " + args);
            info.WorkingDirectory = Folder;
            info.UseShellExecute = false;
            // The local event log store keeps entries as files under log, in one subfolder per log
            // name, such as OutLog.
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Folder, "log");
            info.EnvironmentVariables["MONO_PATH"] = stubs;
            info.EnvironmentVariables["LD_LIBRARY_PATH"] = stubs;
            using (Process process = Process.Start(info))
            {
                // The wait has no timeout, so a program that never exits blocks the test.
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public string File(string name)
        {
            return Path.Combine(Folder, name);
        }

        public string[] OutLog()
        {
            string folder = Path.Combine(Folder, "log", "OutLog");
            if (!Directory.Exists(folder))
            {
                return new string[0];
            }
            // Entry files are named by number, so sorting by int puts 10 after 9 rather than after
            // 1. The last line of each file is taken as its message, with trailing NUL characters
            // removed.
            return Directory.GetFiles(folder).OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f)))
                .Select(f => System.IO.File.ReadAllLines(f).Last().TrimEnd('\0')).ToArray();
        }
    }
}
