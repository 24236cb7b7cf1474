/*
 * Holds one menu entry read from the settings XML: its name, category, upper-cased shortcut and
 * the raw command text that Run returns for writing into a batch file.
 */
using System;

namespace Autorun
{
    internal sealed class ClsProgram : IRunnable
    {
        private string mName;
        private string mCategory;
        private string mRun;
        private string mShortcut;


        public ClsProgram(string pName, string pCategory, string pShort, string pRun)
        {
            mName = pName;
            mCategory = pCategory;
            // Upper-cased so it compares equal to typed codes, which Main also upper-cases.
            mShortcut = pShort.ToUpper();
            mRun = pRun;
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
            get { return mShortcut; }
        }
    }

}
