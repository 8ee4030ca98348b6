using System;

namespace ObdaLor.Protocol.Intermediates
{
    public static class ClientGenerationHelper
    {
        public static ClientHwGenerations GetClientHwGeneration(string version)
        {
            // Rule: no version gives Undefined, a version starting with "Amin" (any case) gives Amin,
            // any other version gives Gen.
            if (string.IsNullOrEmpty(version))
            {
                return ClientHwGenerations.Undefined;
            }
            return version.StartsWith("Amin", StringComparison.OrdinalIgnoreCase) ? ClientHwGenerations.Amin : ClientHwGenerations.Gen;
        }
    }
}
