using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace RalbeVel
{
    /// <summary>
    /// Tells whether this is the first running instance of a program, by name. On Windows a named
    /// mutex; elsewhere (Mono does not share named mutexes between processes) an exclusive lock
    /// on a file named after the mutex in the temp folder, released when the process ends.
    /// </summary>
    public sealed class SingleInstanceMutex : IDisposable
    {
        private const int LOCK_EX = 2;
        private const int LOCK_NB = 4;

        private Mutex _mutex;
        private FileStream _lockFile;
        private bool _firstInstance;

        [DllImport("libc", SetLastError = true)]
        private static extern int flock(int fd, int operation);

        public SingleInstanceMutex(string name)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                _lockFile = new FileStream(Path.Combine(Path.GetTempPath(), name + ".instance.lock"),
                    FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                _firstInstance = flock(_lockFile.SafeFileHandle.DangerousGetHandle().ToInt32(), LOCK_EX | LOCK_NB) == 0;
            }
            else
            {
                _mutex = new Mutex(true, name, out _firstInstance);
            }
        }

        public bool FirstInstance
        {
            get { return _firstInstance; }
        }

        public void Dispose()
        {
            if (_mutex != null)
            {
                if (_firstInstance)
                    _mutex.ReleaseMutex();
                _mutex.Close();
                _mutex = null;
            }
            if (_lockFile != null)
            {
                // Closing the file drops the lock.
                _lockFile.Dispose();
                _lockFile = null;
            }
        }
    }
}
