using System;
using CyveNix;
using RalbeVel;

namespace Zalmelia.Tests.CommandLineHost
{
    // Test-only: one user of CommandLineTests' /r test (the user with /r, the partner with /p), each in its own process
    // since UserSettings holds one user and WinForms loops end only on the thread that first used WinForms.
    // ZalmeliaCLStartup's start steps for this process's XDG_DATA_HOME and Skype profile, then the given command.
    public static class Program
    {
        public static int Main(string[] args)
        {
            UserSettings settings = UserSettings.GetSettings();
            if (settings.HasBackupIndexManager && settings.BackupIndexManager.DoLocationStartup())
                settings.Save(PersistItems.BackupIndexManager);
            int exitCode;
            using (CommandLineProcessor processor = new CommandLineProcessor(args))
                exitCode = processor.Run();
            if (settings.HasBackupIndexManager)
                settings.BackupIndexManager.UnloadAll();
            UserSettings.FreeSettings();
            return exitCode;
        }
    }
}
