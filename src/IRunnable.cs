using System;

namespace Autorun
{
    /// <summary>
    /// An entry of the menu, program or script, listed by MdlMain and run by MdlMain.Run.
    /// </summary>
    internal interface IRunnable
    {
        string Name { get; }
        string Category { get; }
        string ShortCut { get; }
        string Run();
    }

}
