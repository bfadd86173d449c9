namespace BackupTasks
{
    partial class BkupTask
    {
      //////////////
      #region Private methods
      //////////////

        void DisposeMemberObjects()
        {
            // Free the VSS object.
            ElvaTor.Vss tmpVss = m_VolumeShadowService;
            // Reads the field once, so the check and Dispose act on the same object.
            if (tmpVss != null)
            {
                tmpVss.Dispose();
            }
            m_VolumeShadowService = null;
        }

      //////////////
      #endregion Private methods
      //////////////
    }
}
