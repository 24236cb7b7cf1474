/*
 * Builds a composite entry whose command text joins the Run text of each added entry, so one batch
 * file runs them all in order.
 */
using System;

namespace Autorun
{
    internal sealed class ClsScript : IRunnable
    {
        private string mName;
        private string mCategory;
        private string mRun;
        private string mShortCut;

        public ClsScript(string pName, string pCategory, string pShort)
        {
            mRun = "";
            mName = pName;
            mCategory = pCategory;
            mShortCut = pShort.ToUpper();
        }

        public void Add(IRunnable pProgram)
        {
            // Every add puts a line break first, so adding entries with text a then b gives
            // "\r\na\r\nb", starting with an empty line.
            mRun = mRun + "\r\n" + pProgram.Run();
        }

        public string Category
        {
            get { return mCategory; }
        }

        public string Name
        {
            get { return mName; }
        }

        public string Run()
        {
            return mRun;
        }

        public string ShortCut
        {
            get { return mShortCut; }
        }
    }

}
