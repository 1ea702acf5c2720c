/*
 * Serves the app's localized UI text. One shared ResourceManager reads the StrResource resources
 * embedded in this assembly, and each static property looks up its key afresh on every get, so the
 * lookup follows the current UI culture at that moment. The views read these properties while
 * building their windows, so a culture change shows only in windows opened afterwards.
 */
using System.Resources;

namespace EvveTia.Resx
{
    /// <summary>
    /// The strings of StrResource.resx.
    /// </summary>
    public class StrResource
    {
        /// <summary>
        /// The base name must match the namespace-qualified name of the embedded .resx, otherwise
        /// GetString throws MissingManifestResourceException.
        /// </summary>
        private static readonly ResourceManager resourceManager = new ResourceManager("EvveTia.Resx.StrResource", typeof(StrResource).Assembly);

        public static string title { get { return resourceManager.GetString("title"); } }
        /// <summary>
        /// The views use this as a format string, with title filling its placeholder, to build the
        /// window titles.
        /// </summary>
        public static string utility { get { return resourceManager.GetString("utility"); } }
        public static string next { get { return resourceManager.GetString("next"); } }
        public static string pair { get { return resourceManager.GetString("pair"); } }
        public static string start { get { return resourceManager.GetString("start"); } }
        public static string step1 { get { return resourceManager.GetString("step1"); } }
        public static string step1_tips { get { return resourceManager.GetString("step1_tips"); } }
        public static string step2 { get { return resourceManager.GetString("step2"); } }
        public static string step2_tips { get { return resourceManager.GetString("step2_tips"); } }
        public static string pair_success { get { return resourceManager.GetString("pair_success"); } }
        public static string dongle_not_opened { get { return resourceManager.GetString("dongle_not_opened"); } }
        public static string device_not_opened { get { return resourceManager.GetString("device_not_opened"); } }
        public static string pair_failed { get { return resourceManager.GetString("pair_failed"); } }
        public static string try_again { get { return resourceManager.GetString("try_again"); } }
        public static string close { get { return resourceManager.GetString("close"); } }
    }
}
