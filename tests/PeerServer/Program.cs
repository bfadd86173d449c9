using System;
using CyveNix;
using RalbeVel;

namespace Zalmelia.Tests.PeerServer
{
    // Test-only: the partner of CommandLineTests' /r test, in its own process since UserSettings holds one user.
    // ZalmeliaCLStartup's start steps for this process's XDG_DATA_HOME and Skype profile, then /p /w:1.
    public static class Program
    {
        public static int Main()
        {
            UserSettings settings = UserSettings.GetSettings();
            if (settings.HasBackupIndexManager && settings.BackupIndexManager.DoLocationStartup())
                settings.Save(PersistItems.BackupIndexManager);
            int exitCode;
            using (CommandLineProcessor processor = new CommandLineProcessor(new[] { "/p", "/w:1" }))
                exitCode = processor.Run();
            if (settings.HasBackupIndexManager)
                settings.BackupIndexManager.UnloadAll();
            UserSettings.FreeSettings();
            return exitCode;
        }
    }
}
