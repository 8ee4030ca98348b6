namespace ObdaLor.Api.Definition
{
    /// <summary>
    /// What an update file holds; the value is byte 8 of every chunk header.
    /// </summary>
    public enum UpdateTypes
    {
        Software = 0,
        Kernel = 1,
    }
}
