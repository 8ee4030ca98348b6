namespace ObdaLor.Protocol.Utility
{
    /// <summary>
    /// Level of a trace line: Error lines go to the log at Solmevel's Level1, Info lines at Level2.
    /// </summary>
    public enum TraceLevel
    {
        Error,
        Info
    }
}
