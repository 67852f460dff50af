/*
 * Runs a print action, then waits for the printer stub to drop new files into $HOME/PDF and
 * returns the text of each new file, extracted with pdftotext. Test parallelization is turned off
 * for the assembly, so only one test at a time watches that folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What the stand-in printer (stubs/printer.sh) made of a print: the text of each new PDF in $HOME/PDF.
internal static class Printer
{
    private static readonly string Folder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");

    internal static List<string> Print(Action print, int seconds = 60)
    {
        Directory.CreateDirectory(Folder);
        string[] before = Directory.GetFiles(Folder);
        print();
        // Polls every half second, so seconds * 2 rounds cover the timeout: 120 polls for the
        // default 60. If no file appears in that time, the result is an empty list.
        for (int i = 0; i < seconds * 2; i++)
        {
            Thread.Sleep(500);
            string[] added = Directory.GetFiles(Folder).Except(before).ToArray();
            if (added.Length > 0)
            {
                // Pauses before reading, so that a file still being written can be completed.
                Thread.Sleep(2000);
                return added.Select(Text).ToList();
            }
        }
        return new List<string>();
    }

    private static string Text(string pdf)
    {
        // The path is quoted so that spaces survive, and "-" sends the text to standard output,
        // which is read to the end before waiting for exit.
        ProcessStartInfo info = new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -");
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        using (Process process = Process.Start(info))
        {
            string text = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return text;
        }
    }
}
