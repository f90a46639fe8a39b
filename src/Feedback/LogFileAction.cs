namespace Eltador.Feedback
{
    /// <summary>
    /// Defines what is to do with log files, plain or zipped
    /// </summary>
    public enum LogFileAction
    {
        /// <summary>
        /// Do not send log file
        /// </summary>
        DontSend = 0,
        
        /// <summary>
        /// Send log file plain
        /// </summary>
        SendPlain,
        
        /// <summary>
        /// Send log file zipped
        /// </summary>
        SendZipped,
    }
}
