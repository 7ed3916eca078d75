/*
 * Installs a staged Java runtime: once no I3_gui process runs, it replaces the jrebac backup with
 * the current jre7 folder and renames jreupdate to jre7.
 */
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace jreupd
{
    class Program
    {
        static void Main(string[] args)
        {
            // Ends with a backslash because folder names are appended by plain concatenation.
            string exePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\";
            string jreupdatePath = exePath + "jreupdate";

            // wenn kein update da, nichts machen
            if (!Directory.Exists(jreupdatePath))
                return;

            // warten bis i3 beendet wurde
            Process[] procGui = Process.GetProcessesByName("I3_gui");
            while (procGui.Length > 0)
            {
                // Polls every ten seconds with no timeout.
                Thread.Sleep(10 * 1000);
                procGui = Process.GetProcessesByName("I3_gui");
            }

            // sichern alt
            string jrebakPath = exePath + "jrebac";
            if (Directory.Exists(jrebakPath))
            {
                var dirDelete = new DirectoryInfo(jrebakPath);
                // Directory.Move fails if the target exists, so the old backup goes first.
                dirDelete.Delete(true);
            }

            string jrePath = exePath + "jre7";
            if (Directory.Exists(jrePath))
            {
                Directory.Move(jrePath, jrebakPath);
            }

            // jre austauschen
            Directory.Move(jreupdatePath, jrePath);
        }
    }
}
