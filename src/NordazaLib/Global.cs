/*
 * Shared constants: the name-and-version string, contact strings, the single-instance port, and
 * the three signal words a server receives as the signal parameter.
 */
namespace NordazaLib
{
    public static class Global
    {
        public const string NAME_VERSION = "Program 1.0";
        public const string NX_COMPANY = "Nordaza";
        public const string NX_HOMEPAGE = "https://nordaza.example";
        public const string NX_EMAIL = "support@nordaza.example";
        // Only one copy can hold this loopback port.
        public const int MY_PORT = 17190;
        public const string SIGNAL_START = "START";
        public const string SIGNAL_IPUPDATE = "IPUPDATE";
        public const string SIGNAL_STOP = "STOP";
    }
}
