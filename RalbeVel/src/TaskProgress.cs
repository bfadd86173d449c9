/*
 * Lists progress states for tasks and individual files, from start through success, failure and
 * the separate per-file transfer steps.
 */
namespace RalbeVel
{
    public enum TaskProgress
    {
        Started,
        Success,
        Failed,
        VerifyTidyFailed,
        VerifyOrphanRemoved,
        NoAction,
        Unwrapping,
        GettingFilesFromPeer,
        FailedToDeleteBackupFile,
        FileRecordNotFound,
        SendFailed,
        FileUpToDate,
        PreparingDiffFileForTransmission,
        PreparingFullFileForTransmission,
        SendingFileToPeer
    }   
}
