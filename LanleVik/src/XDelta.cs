/*
 * Runs an external xdelta executable behind a diff-and-patch interface that also carries a
 * compression level, an overwrite flag, and abort, suspend and resume operations. XDelta derives
 * from ZalmeliaThread and can be shared through a static instance from GetXDelta. Each command
 * starts the executable as a hidden child process and gathers its standard error into LastStderr
 * through an event handler. It then polls for exit or an abort request, kills the process on abort
 * and stores its exit code.
 */
using ElvaTor;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace LanleVik
{
    public interface IDiff {
        int LastExitCode { get; }
        CompressionLevel CompressLevel { get; set; }
        bool ForceOverwrite { get; set; }

        void Diff(string originalPath, string updatedPath, string differencePath);
        void Patch(string originalPath, string updatedPath, string differencePath);
        void Abort();

        void Suspend();
        void Resume();

        /// <summary>
        /// Each member's value equals its level digit, so Level6 converts to the integer 6.
        /// </summary>
        public enum CompressionLevel {
            Level9 = 9,
            Level8 = 8,
            Level7 = 7,
            Level6 = 6,
            Level5 = 5,
            Level4 = 4,
            Level3 = 3,
            Level2 = 2,
            Level1 = 1,
            Level0 = 0
        }
    }
    public partial class XDelta : ZalmeliaThread, IDiff
    {
        String                                  m_XDeltaExe;
        String                                  m_LastStderr;
        int                                     m_LastExitCode;
        IDiff.CompressionLevel                  m_CompressLevel;
        bool                                    m_ForceOverwrite;
        /// <summary>
        /// Throws ArgumentException unless the given path is an existing file; otherwise it starts
        /// with level 0, overwrite enabled and an empty stderr text.
        /// </summary>
        public XDelta(string xdeltaExePath) : base(false, false, "XDelta") {
            String	fullPath			= PathUtils.ProcessPath(xdeltaExePath, false);
            if(System.IO.File.Exists(xdeltaExePath))
            {
                m_LastStderr					= String.Empty;
                m_CompressLevel					= IDiff.CompressionLevel.Level0;
                m_ForceOverwrite				= true;
                m_XDeltaExe						= xdeltaExePath;
            }
            else
                throw new System.ArgumentException("xdelta path does not exist" + xdeltaExePath, "xdeltaExePath");
        }
        public XDelta() : base(false, false, "XDelta") {
        }
        public String LastStderr {
            get {
                return m_LastStderr;
            }
        }
        public virtual int LastExitCode {
            get {
                return m_LastExitCode;
            }
        }
        public virtual IDiff.CompressionLevel CompressLevel {
            get {
                return m_CompressLevel;
            }
            set {
                m_CompressLevel = value;
            }
        }
        public virtual bool ForceOverwrite {
            get {
                return m_ForceOverwrite;
            }
            set {
                m_ForceOverwrite = value;
            }
        }
        public virtual void Abort(){
            Stop();
        }
        /// <summary>
        /// Reuses one static instance: the first call creates it, and later calls return it
        /// unchanged unless forceNewInstance is true, so a second call with another path but false
        /// still runs the first executable.
        /// </summary>
        public static XDelta GetXDelta(string xdeltaExePath, bool forceNewInstance){
            if(forceNewInstance || m_Instance == null){
                m_Instance = new XDelta(xdeltaExePath);
            }
            return m_Instance;
        }
        private static XDelta m_Instance = null;

        /// <summary>
        /// Returns false only when an abort was requested; xdelta's own success or failure is left
        /// in LastExitCode and LastStderr.
        /// </summary>
        private bool ExecuteXDeltaCommand(string commandLine){
            // Cleared per run so LastStderr holds only this command's output.
            m_LastStderr = "";

            Process      xdelta = new Process();
            xdelta.StartInfo.FileName = m_XDeltaExe;
            xdelta.StartInfo.Arguments = commandLine;
            // Shell execution must be off for standard error to be redirected.
            xdelta.StartInfo.UseShellExecute = false;
            xdelta.StartInfo.RedirectStandardError = true;
            xdelta.StartInfo.CreateNoWindow = true;
           
            xdelta.ErrorDataReceived += new DataReceivedEventHandler(ErrorReceived);
            xdelta.Start();
            // Standard error is read asynchronously through ErrorReceived, and this call is valid
            // only once the process has started.
            xdelta.BeginErrorReadLine();
            if(!AbortRequested){
                do{
                    // Waits in two-second slices so an abort request is noticed within about two
                    // seconds.
                    xdelta.WaitForExit(2000);
                } while(!xdelta.HasExited && !AbortRequested);
            }
            if(AbortRequested && !xdelta.HasExited){
                // Kill can fail when the process exits between the check and the call, so these
                // errors are ignored.
                try{
                    xdelta.Kill();
                    xdelta.WaitForExit();
                }
                catch(System.ComponentModel.Win32Exception){
                }
                catch (System.InvalidOperationException){
                }
                catch(System.SystemException){
                }
                
            }
            int exitCode = xdelta.ExitCode;

            m_LastExitCode =  exitCode;
            if(exitCode == 1 && string.IsNullOrEmpty(m_LastStderr))
            {   
                //workaround for "file in use exception - retry later, maybe process quit to late -> not yet 100% accurate"...
                //do some "anti-race" sleeping ...
                Thread.Sleep(200);
            }
            if(xdelta != null)
                xdelta.Dispose();
            return !AbortRequested;
        }
        /// <summary>
        /// Appends each non-empty stderr line plus a newline; the null Data that marks the end of
        /// the stream is skipped.
        /// </summary>
        private void ErrorReceived(object __, DataReceivedEventArgs errLine) {
            if(errLine != null && !string.IsNullOrEmpty(errLine.Data))
            {
                m_LastStderr += errLine.Data + "\n";
            }
        }
    }
}
