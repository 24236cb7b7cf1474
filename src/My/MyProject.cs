namespace Autorun.My
{
    /// <summary>
    /// VB's My module: one MyComputer and one MyApplication for the whole program.
    /// </summary>
    internal static class MyProject
    {
        private static MyComputer mComputer = new MyComputer();
        private static MyApplication mApplication = new MyApplication();

        public static MyComputer Computer
        {
            get { return mComputer; }
        }

        public static MyApplication Application
        {
            get { return mApplication; }
        }
    }
}
