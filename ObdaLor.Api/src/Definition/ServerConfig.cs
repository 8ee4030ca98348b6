/*
 * A fixed local server name, with the IPv6 loopback address as its host.
 */
namespace ObdaLor.Api.Definition
{
    public static class ServerConfig
    {
        public const string ServerName = "server";
        public const string ServerHostname = "::1";
    }
}
