// Stand-in for the Windows Volume Shadow Copy service, which this machine does not have: a snapshot of a
// file's volume is the live volume itself, so the snapshot path of a file is its live path.
using System;

namespace VolumeShadowCopy
{
    public class ShadowCopySet : IDisposable
    {
        public string GetSnapshotPath(string livePath)
        {
            return livePath;
        }

        public void Dispose()
        {
        }
    }
}
