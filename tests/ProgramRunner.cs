/*
 * Locates the built executables beside the solution, launches them under mono with quoted
 * arguments and optional environment changes, and captures their output within a time limit. Start
 * is the common launcher. Run wraps it for programs expected to end on their own, while tests that
 * watch a running process call Start directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

/// <summary>
/// Starts a built program of this repository under Mono, as a user would, and collects what it
/// writes on standard output.
/// </summary>
internal static class ProgramRunner
{
    public static string RepositoryRoot()
    {
        DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        // Climbs from the test output folder until a folder holds PrintAutomation.sln, so the
        // tests must run somewhere below the solution folder.
        while (!File.Exists(Path.Combine(dir.FullName, "PrintAutomation.sln")))
        {
            dir = dir.Parent;
        }
        return dir.FullName;
    }

    /// <summary>
    /// The program's path in its part's output folder, built in the same configuration as the
    /// tests (the name of the folder the tests run from).
    /// </summary>
    public static string ProgramPath(string part, string exeName)
    {
        // The trailing separator is trimmed first so Name gives the last folder: .../bin/Debug/
        // yields Debug, and the path becomes <root>/PrintHTML/bin/Debug/PrintHTML.exe.
        string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Name;
        return Path.Combine(RepositoryRoot(), part, "bin", configuration, exeName);
    }

    public static Process Start(string exePath, IDictionary<string, string> environment, params string[] args)
    {
        StringBuilder arguments = new StringBuilder("\"" + exePath + "\"");
        foreach (string arg in args)
        {
            // Every argument is quoted and its inner quotes escaped, so /e"NoSuchCloseEvent"
            // reaches mono as "/e\"NoSuchCloseEvent\"".
            arguments.Append(" \"" + arg.Replace("\"", "\\\"") + "\"");
        }
        ProcessStartInfo info = new ProcessStartInfo("mono", arguments.ToString());
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        info.RedirectStandardError = true;
        if (environment != null)
        {
            foreach (KeyValuePair<string, string> pair in environment)
            {
                // Entries override or add to the inherited environment, and an empty value still
                // sets the variable.
                info.EnvironmentVariables[pair.Key] = pair.Value;
            }
        }
        return Process.Start(info);
    }

    public static int Run(string exePath, IDictionary<string, string> environment, out byte[] output, params string[] args)
    {
        using (Process process = Start(exePath, environment, args))
        using (MemoryStream buffer = new MemoryStream())
        {
            // Both pipes are drained concurrently from the start, so a child that writes a lot to
            // either one cannot block on a full pipe before it exits.
            System.Threading.Tasks.Task copy = process.StandardOutput.BaseStream.CopyToAsync(buffer);
            System.Threading.Tasks.Task<string> errors = process.StandardError.ReadToEndAsync();
            if (!process.WaitForExit(120000))
            {
                process.Kill();
                throw new TimeoutException(exePath + " did not end");
            }
            // Waiting on the copies after the exit ensures the buffer holds all of the output;
            // standard error is drained but discarded.
            copy.Wait();
            errors.Wait();
            output = buffer.ToArray();
            return process.ExitCode;
        }
    }

    public static string NewTempFolder()
    {
        // Each call makes a fresh, uniquely named folder that is not removed afterwards.
        string path = Path.Combine(Path.GetTempPath(), "pa-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }
}
