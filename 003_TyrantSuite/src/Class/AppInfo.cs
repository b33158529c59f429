namespace TyrantSuite.Class
{
    public static class AppInfo
    {
        /// <summary>
        /// The program's version text, taken from GET_TYRANT_VERSION so both always agree.
        /// </summary>
        public static string Version
        {
            get
            {
                TyrantSuiteCommandProcessor.TryProcess("GET_TYRANT_VERSION", out string version);
                return version;
            }
        }
    }
}
