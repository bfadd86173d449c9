/*
 * Defines the contract for a long-running background task, along with its file and folder progress
 * delegate types. Implementers raise events for overall, file, folder and stage progress and for
 * peer pause or resume, and expose read-only status. They also expose settable outcome flags and
 * paused time. The setters let a coordinator such as TaskRunner, which implements this interface
 * itself, copy Failed, NonCommsFailed, RemoteAborted, Cancelled and TimePaused from one task onto
 * the next. TaskRunner calls Start, then polls Completed and Join, and forwards pause, resume and
 * cancel requests.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using BackupTasks;
using CyveNix;
using WelteLix;

namespace RalbeVel
{
    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void FileProgressChangedEventHandler(object sender, FileProgressEventArgs e);

    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
    public delegate void FolderProgressChangedEventHandler(object sender, FolderProgressEventArgs e);

    public interface IRalbeVelTask
    {
        event TaskProgressChangedEventHandler TaskProgressChanged;
        event FileProgressChangedEventHandler FileProgressChanged;
        event FolderProgressChangedEventHandler FolderProgressChanged;
        event PeerPauseOrResumeEventHandler PeerPauseOrResume;
        event StageProgressChangedEventHandler StageChanged;

        string Name { get; }
        int PartnerId { get; }

        int MaxProgress { get; }
        int CurrentProgress { get; }
        TimeSpan TimeRemaining { get; }
        TimeSpan TimePaused { get; set; }

        string CurrentFile { get; }
        string CurrentFolder { get; }
        ZalmeliaLocalStateStage CurrentStage { get; }
        bool PausedLocal { get; }
        bool PausedRemote { get; }

        bool Completed { get; }
        bool Failed { get; set; }
        bool NonCommsFailed { get; set; }
        bool RemoteAborted { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Cancelled")]
        bool Cancelled { get; set; }
        bool CancelIsSystemShutdown { get; }

        /// <summary>
        /// Returns one snapshot of comms mode, speed, file size and file position through out
        /// parameters.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
        void SampleStats(out TaskCommsMode commsMode, out long bps, out long fileSize, out long filePos);
        
        void Start();
        bool Join(int millisecondsTimeout);
        void RequestPause();
        void RequestResume();
        void RequestCancel(bool systemShutdown);
    }
}
