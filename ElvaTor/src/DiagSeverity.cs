namespace ElvaTor
{
    /// <summary>
    /// Severity of a diagnostic message; the callers use several names for one level.
    /// </summary>
    public enum DiagSeverity
    {
        None = 0,
        Verbose = 1,
        Diag = Verbose,
        Debug = 2,
        FirstChance = 3,
        Info = 4,
        Information = Info,
        Informational = Info,
        INFO = Info,
        Activity = Info,
        Notification = Info,
        ReportIgnore = Info,
        Minor = 5,
        Warning = 6,
        WARNING = Warning,
        Moderate = Warning,
        WarningDoNotContinue = 7,
        NonCriticalError = 8,
        Error = 9,
        EventError = Error,
        PopupError = Error,
        Failure = Error,
        High = 10,
        Critical = High,
        Alert = High,
        Fatal = 11
    }
}
