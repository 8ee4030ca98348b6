namespace ObdaLor.Protocol
{
    /// <summary>
    /// TLS version of the secure listener; None leaves the choice to the system.
    /// </summary>
    public enum TiaraSslProtocols
    {
        None,
        SSLv3,
        TLSv1_0,
        TLSv1_1,
        TLSv1_2
    }
}
