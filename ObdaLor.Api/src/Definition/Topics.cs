/*
 * Topic strings for device messaging. Names containing {0} are format patterns, so
 * string.Format(Requests, "T1") gives "/clients/requests/T1". The entries ending in Regx match
 * incoming topic names.
 */
namespace ObdaLor.Api.Definition
{
    public static class Topics
    {
        public const string Requests                   = "/clients/requests/{0}";
        public const string SoftwareUpdates            = "/clients/updates/software/{0}";
        public const string Responses                  = "/clients/responses/+";
        /// <summary>
        /// Anchored only at the start and needing one word character after the prefix, so
        /// "/clients/responses/T1/x" matches too.
        /// </summary>
        public const string ResponsesRegx              = @"^\/clients\/responses\/\w";
        public const string LiveTrafficsRegx           = @"^\/clients\/live\/\w";

        public const string RemoteAuthenticationRequestsRegx   = @"^\/clients\/authentication\/requests\/\w";
        public const string RemoteAuthenticationResponses      = "/clients/authentication/responses/{0}";
        public const string AccessRequestsRegx                 = @"^\/clients\/access\/requests\/\w";
        public const string AccessResponses                    = "/clients/access/responses/{0}";
    }
}
