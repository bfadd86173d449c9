using System;
using System.IO;
using VolumeShadowCopy;

namespace ElvaTor
{
    /// <summary>
    /// Copies files from a shadow copy of their volume, so files held open by other programs can be backed up.
    /// </summary>
    public class Vss : IDisposable
    {
        private ShadowCopySet m_Snapshots = new ShadowCopySet();
        private string m_LastErrorText = String.Empty;
        private bool m_AbortRequested;

        public bool FileCopy(string source, string destination)
        {
            try
            {
                if (m_AbortRequested)
                    throw new OperationCanceledException("Shadow copy aborted");
                File.Copy(m_Snapshots.GetSnapshotPath(source), destination, true);
                m_LastErrorText = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                m_LastErrorText = ex.Message;
                return false;
            }
        }

        public string GetLastErrorText()
        {
            return m_LastErrorText;
        }

        public void Abort()
        {
            m_AbortRequested = true;
        }

        public void Dispose()
        {
            if (m_Snapshots != null)
                m_Snapshots.Dispose();
            m_Snapshots = null;
        }
    }
}
