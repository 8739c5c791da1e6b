/*
 * Runs MainForm in an Eto application on the platform Eto detects.
 */
using System;

namespace SimpleNotes
{
    static class Program
    {
        [STAThread]
        static void Main() => new Eto.Forms.Application(Eto.Platform.Detect).Run(new MainForm());
    }
}
