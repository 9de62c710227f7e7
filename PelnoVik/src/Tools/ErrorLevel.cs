namespace PelnoVik.Tools
{
    /// <summary>
    /// Bit flags matched against the Debug errorLevel mask; the first five bits are the values
    /// BaseConfigOptions documents.
    /// </summary>
    public enum ErrorLevel
    {
        Notice = 1,
        Warning = 2,
        Error = 4,
        FatalError = 8,
        Information = 16,
        SelectQuery = 32,
        ModifyQuery = 64,
        Audit = 128,
        Execution = 256
    }
}
