namespace Solmevel
{
    /// <summary>
    /// Level of a log line. Level1 is the most important and the default; Logger drops a line
    /// whose level is greater than the configured one.
    /// </summary>
    public enum LoggingLevel
    {
        Level1 = 1,
        Level2,
        Level3,
        Level4,
        Level5
    }
}
