namespace ObdaLor.Protocol.Intermediates
{
    /// <summary>
    /// Hardware generation of a terminal; Undefined until its first device info arrives.
    /// </summary>
    public enum ClientHwGenerations
    {
        Undefined = 0,
        Gen = 1,
        Amin = 2
    }
}
