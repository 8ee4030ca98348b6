namespace ObdaLor.Protocol.Helpers
{
    /// <summary>
    /// Runtime licence strings of the outside components. The real strings are not part of the
    /// sources, so these are placeholders.
    /// </summary>
    public static class KeyHelper
    {
        public static string GetZIPKey()
        {
            return "YOUR_IPWORKS_RUNTIME_LICENSE";
        }

        public static string GetWSKey()
        {
            return "YOUR_IPWORKS_RUNTIME_LICENSE";
        }
    }
}
