namespace VelveVio.Common
{
    /// <summary>
    /// This class holds the application wide names and versions.
    /// </summary>
    public static class Singleton
    {
        #region Public Field Token

        /// <summary>
        /// Name of the application shown in captions and messages.
        /// </summary>
        public static readonly string applicationName = "VelveVio";

        /// <summary>
        /// Name of the windows service (its executable is named the same without spaces).
        /// </summary>
        public static readonly string RichCopyServiceName = "CyveDor";

        /// <summary>
        /// Major version of the application; a registration key is valid for this version only.
        /// </summary>
        public static readonly int ApplicationMajorProductionVersion = 8;

        /// <summary>
        /// Full version of the application, sent when checking for updates.
        /// </summary>
        public static readonly string ApplicationProductionVersion = "8.0";

        #endregion
    }
}
