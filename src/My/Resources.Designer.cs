namespace Autorun.My.Resources
{
    /// <summary>
    /// The strings of My/Resources.resx, as VB's My Project/Resources hands them out.
    /// </summary>
    internal static class Resources
    {
        private static global::System.Resources.ResourceManager mResourceManager = new global::System.Resources.ResourceManager("Autorun.My.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// The list of programs, read and written in the current folder.
        /// </summary>
        internal static string FileName
        {
            get { return mResourceManager.GetString("FileName"); }
        }

        /// <summary>
        /// The XML saved as FileName when that file is missing.
        /// </summary>
        internal static string NewFile
        {
            get { return mResourceManager.GetString("NewFile"); }
        }

        /// <summary>
        /// The text that any command-line argument writes to ReadMe.txt.
        /// </summary>
        internal static string Help
        {
            get { return mResourceManager.GetString("Help"); }
        }
    }
}
