/*
 * Runs an interactive console menu of commands read from an XML settings file. CreateProgramList
 * loads programs, scripts, a default entry and a root line into the static collections; ShowList
 * draws them by category and rebuilds the code table; Main's key loop edits a typed code, moves
 * the selection and launches entries. Launching writes the entry's command text into a temporary
 * batch file and waits for cmd to finish it. After each CreateProgramList, ShowList must run
 * before any code lookup, because mCodes stays empty until it does.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace Autorun
{
    internal sealed class MdlMain
    {
        public static System.Xml.XmlDocument mDocument = new System.Xml.XmlDocument();
        /// <summary>
        /// Every program and script by name, used to resolve script steps; a later entry with the
        /// same name replaces the earlier one.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, IRunnable> mProgramLst = new System.Collections.Generic.Dictionary<string, IRunnable>();
        /// <summary>
        /// Category name to entries by name; both levels are sorted, which fixes the letters and
        /// numbers ShowList assigns.
        /// </summary>
        private static System.Collections.Generic.SortedList<string, System.Collections.Generic.SortedList<string, IRunnable>> mCategories = new System.Collections.Generic.SortedList<string, System.Collections.Generic.SortedList<string, IRunnable>>();
        /// <summary>
        /// Typed code to entry, rebuilt by every ShowList; an entry with a shortcut can sit under
        /// two keys, its generated code and its shortcut.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, IRunnable> mCodes = new System.Collections.Generic.Dictionary<string, IRunnable>();
        /// <summary>
        /// Highlighted entry, which Enter runs when the typed code is not itself a key.
        /// </summary>
        private static IRunnable mSelected = null;
        /// <summary>
        /// Text of the root element, written as its own batch line before every launched command.
        /// </summary>
        private static string mRoot = "";

        [STAThread]
        public static void Main(string[] pArgs)
        {
            try
            {
                // Any argument at all writes the help text to ReadMe.txt in the working directory,
                // prints it and exits without showing the menu.
                if (pArgs.Length > 0)
                {
                    My.MyProject.Computer.FileSystem.WriteAllText("ReadMe.txt", Autorun.My.Resources.Resources.Help, false);
                    Console.WriteLine("{0}", Autorun.My.Resources.Resources.Help);
                    return;
                }
                CreateProgramList();
                ShowList(false);

                ConsoleKeyInfo key;
                string code = "";
                if (mSelected != null)
                {
                    System.Collections.Generic.List<IRunnable> lstPrg = new System.Collections.Generic.List<IRunnable>();
                    System.Collections.Generic.List<string> lstCode = new System.Collections.Generic.List<string>();
                    
                    lstPrg.AddRange(mCodes.Values);
                    lstCode.AddRange(mCodes.Keys);
                    // Keys and Values of a Dictionary enumerate in the same order, so an index in
                    // one list gives the matching key in the other, here the first code mapped to
                    // the default entry.
                    code = lstCode[lstPrg.IndexOf(mSelected)];
                }
                while (true)
                {

                    // Tant qu'on n'a pas appuyé sur Echap
                    ShowList(false);
                    Console.Write("Code du programme à lancer : {0}   ", code);
                    // The three trailing spaces blank the tail of a longer previous code before
                    // the cursor steps back onto them; going from A12 to A1 writes "A1   " and
                    // leaves the cursor right after A1.
                    Console.CursorLeft = Console.CursorLeft - 3;
                    // Grows the window when the prompt row lies below it; a height larger than the
                    // screen allows throws, and the largest allowed height is used instead.
                    if (Console.WindowHeight < Console.CursorTop + 1)
                    {
                        try
                        {
                            Console.WindowHeight = Console.CursorTop + 1;
                        }
                        catch (Exception)
                        {
                            Console.WindowHeight = Console.LargestWindowHeight;
                        }
                        Console.WindowTop = 0;
                    }
                    key = Console.ReadKey();
                    if (key.Key == ConsoleKey.Escape)
                    {
                        return;
                    }
                    else if (key.Key == ConsoleKey.Delete)
                    {
                        // Remet à 0
                        code = "";
                        mSelected = null;
                    }
                    else if (key.Key == ConsoleKey.Backspace)
                    {
                        // Efface le dernier caractère
                        if (code.Length > 1)
                        {
                            code = code.Substring(0, code.Length - 1);
                        }
                        else if (code.Length > 0)
                        {
                            code = "";
                        }
                        else
                        {
                            MdlFriend.Beep(MdlFriend.ESound.Avert);
                        }
                    }
                    else if (key.Key == ConsoleKey.Enter)
                    {
                        IRunnable prg = null;
                        // An exact key wins; otherwise a partial code falls back to the entry it
                        // selected while typing.
                        if (mCodes.TryGetValue(code, out prg))
                        {
                            // Run blocks until cmd exits, so the menu waits for the launched
                            // commands before beeping.
                            Run(prg);
                            MdlFriend.Beep(MdlFriend.ESound.RunPrg);
                        }
                        else if (mSelected != null)
                        {

                            // Exécute le programme souhaité
                            Run(mSelected);
                            MdlFriend.Beep(MdlFriend.ESound.RunPrg);
                        }
                        else
                        {
                            MdlFriend.Beep(MdlFriend.ESound.Erreur);
                        }
                    }
                    else if (key.Key == ConsoleKey.DownArrow)
                    {
                        // Passe au programme suivant
                        System.Collections.Generic.List<IRunnable> lstPrg = new System.Collections.Generic.List<IRunnable>();
                        System.Collections.Generic.List<string> lstCode = new System.Collections.Generic.List<string>();
                        lstPrg.AddRange(mCodes.Values);
                        lstCode.AddRange(mCodes.Keys);
                        if (mSelected == null)
                        {
                            mSelected = lstPrg[0];
                            code = lstCode[0];
                        }
                        else if (lstPrg.LastIndexOf(mSelected) < lstPrg.Count - 1)
                        {
                            mSelected = lstPrg[lstPrg.LastIndexOf(mSelected) + 1];
                            code = lstCode[lstPrg.IndexOf(mSelected)];
                        }
                        else
                        {
                            MdlFriend.Beep(MdlFriend.ESound.Avert);
                        }

                    }
                    else if (key.Key == ConsoleKey.UpArrow)
                    {
                        // Passe au programme précédent
                        System.Collections.Generic.List<IRunnable> lstPrg = new System.Collections.Generic.List<IRunnable>();
                        System.Collections.Generic.List<string> lstCode = new System.Collections.Generic.List<string>();
                        lstPrg.AddRange(mCodes.Values);
                        lstCode.AddRange(mCodes.Keys);
                        if (mSelected == null)
                        {
                            // From no selection, Up starts at the last entry and shows that
                            // entry's first code.
                            mSelected = lstPrg[lstPrg.Count - 1];
                            code = lstCode[lstPrg.IndexOf(mSelected)];
                        }
                        else if (lstPrg.IndexOf(mSelected) > 0)
                        {
                            mSelected = lstPrg[lstPrg.IndexOf(mSelected) - 1];
                            code = lstCode[lstPrg.IndexOf(mSelected)];
                        }
                        else
                        {
                            MdlFriend.Beep(MdlFriend.ESound.Avert);
                        }

                    }
                    else if (key.Key == ConsoleKey.F1)
                    {
                        // Active / Désactive les sons
                        MdlFriend.BeepEnabled = !MdlFriend.BeepEnabled;
                    }
                    else if (key.Key == ConsoleKey.F5)
                    {
                        // Recharger le fichier des programmes
                        Console.Clear();
                        try
                        {
                            // The window shrinks first so the loop's growth check resizes it to
                            // fit the reloaded list.
                            Console.WindowHeight = 10;
                        }
                        catch (Exception)
                        {
                            // Pas grave si la fenêtre ne peut pas être redimensionnée
                        }
                        // Reloading clears the selection, then the file's default entry, if found,
                        // sets it again; with no default the typed code keeps its old text.
                        CreateProgramList();
                        ShowList(false);
                        if (mSelected != null)
                        {
                            System.Collections.Generic.List<IRunnable> lstPrg = new System.Collections.Generic.List<IRunnable>();
                            System.Collections.Generic.List<string> lstCode = new System.Collections.Generic.List<string>();
                            lstPrg.AddRange(mCodes.Values);
                            lstCode.AddRange(mCodes.Keys);
                            code = lstCode[lstPrg.IndexOf(mSelected)];
                        }
                    }
                    else if (Char.IsLetter(key.KeyChar) | Char.IsNumber(key.KeyChar))
                    {
                        // Rajoute le caractère
                        System.Collections.Generic.List<string> lst = new System.Collections.Generic.List<string>();
                        // The new character is appended and the whole code upper-cased, matching
                        // the generated codes and upper-cased shortcuts.
                        string s = (code + Conversions.ToString(key.KeyChar)).ToUpper();
                        IRunnable prg = null;
                        lst.AddRange(mCodes.Keys);
                        foreach (string str in lst)
                        {
                            // Tester le pattern du premier tâtonnement trouvé
                            if (str == s | LikeOperator.LikeString(str, s + "*", CompareMethod.Binary))
                            {
                                prg = mCodes[str];
                                break;
                            }
                        }
                        // Si il est bon
                        if (prg != null)
                        {
                            mSelected = prg;
                            code = s;
                        }
                    }
                    else
                    {
                        MdlFriend.Beep(MdlFriend.ESound.Avert);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from loading or the key loop lands here; after printing, the
                // window is resized so the message stays visible, and the program waits for a key
                // before ending.
                Console.WriteLine("Une exception non gérée est survenue :");
                Console.WriteLine("{0}", ex);
                Console.WriteLine("");
                Console.WriteLine("");
                Console.WriteLine("Si le problème persiste sans raison, contactez-moi :");
                Console.WriteLine(" - contact@maker.example");
                Console.WriteLine(" - http://www.maker.example/");
                Console.WriteLine("");
                Console.WriteLine("Appuyez sur une touche pour quitter le programme.");
                if (Console.CursorTop > Console.WindowHeight)
                {
                    Console.WindowTop = 0;
                    if (Console.CursorTop > Console.LargestWindowHeight)
                    {
                        Console.WindowHeight = Console.LargestWindowHeight;
                    }
                    else
                    {
                        Console.WindowHeight = Console.CursorTop;
                    }
                }
                Console.ReadKey(); // On arrête la console le temps de la lecture
            }
        }

        private static void CreateProgramList()
        {
            System.Collections.Generic.SortedList<string, IRunnable> cat = null;
            IRunnable prg = null;
            ClsScript script = null;
            mProgramLst.Clear();
            mCategories.Clear();
            mCodes.Clear();
            mSelected = null;
            // A missing settings file is replaced by the built-in template, saved if possible and
            // used from memory either way; a malformed existing file makes Load throw into Main's
            // catch.
            if (System.IO.File.Exists(Autorun.My.Resources.Resources.FileName))
            {
                mDocument.Load(Autorun.My.Resources.Resources.FileName);
            }
            else
            {
                mDocument.LoadXml(Autorun.My.Resources.Resources.NewFile);
                try
                {
                    mDocument.Save(Autorun.My.Resources.Resources.FileName);
                }
                catch (Exception)
                {
                    // Pas grave si l'enregistrement échoue
                }
            }

            // Programs are read in a first pass so that scripts can name them wherever they appear
            // in the file.
            foreach (System.Xml.XmlNode node in mDocument.DocumentElement)
            {
                // Element names compare case-insensitively; missing attributes become empty
                // strings, so an entry without category goes under the empty name, which sorts
                // first.
                if (node.Name.ToLower() == "program")
                {
                    prg = new ClsProgram(GetAttribute(node, "name", ""), GetAttribute(node, "category", ""), GetAttribute(node, "shortcut", ""), node.InnerText);
                    mProgramLst[prg.Name] = prg;
                    if (!mCategories.TryGetValue(prg.Category, out cat))
                    {
                        mCategories[prg.Category] = new System.Collections.Generic.SortedList<string, IRunnable>();
                        cat = mCategories[prg.Category];
                    }
                    cat[prg.Name] = prg;
                }
            }

            foreach (System.Xml.XmlNode node in mDocument.DocumentElement)
            {
                if (node.Name.ToLower() == "script")
                {
                    script = new ClsScript(GetAttribute(node, "name", ""), GetAttribute(node, "category", ""), GetAttribute(node, "shortcut", ""));
                    foreach (System.Xml.XmlNode StepPrg in node)
                    {
                        // A step is kept only when its name is already in mProgramLst: any
                        // program, or a script placed earlier in the file; unknown names are
                        // skipped without notice.
                        if (StepPrg.Name.ToLower() == "program" && mProgramLst.TryGetValue(GetAttribute(StepPrg, "name", ""), out prg))
                        {
                            // The step's text is copied into the script now, as it was at load
                            // time.
                            script.Add(prg);
                        }
                    }
                    if (!mCategories.TryGetValue(script.Category, out cat))
                    {
                        mCategories[script.Category] = new System.Collections.Generic.SortedList<string, IRunnable>();
                        cat = mCategories[script.Category];
                    }
                    // A script replaces a program of the same name and category, both in the menu
                    // and in mProgramLst.
                    cat[script.Name] = script;
                    mProgramLst[script.Name] = script;
                }
            }

            // Vérifier si on a un programme par défaut
            foreach (System.Xml.XmlNode node in mDocument.DocumentElement)
            {
                // Categories are searched in sorted order and the first entry with the default
                // name is selected; the check after the inner loop leaves the category loop too.
                if (node.Name.ToLower() == "default")
                {
                    string name = GetAttribute(node, "name", "");
                    foreach (System.Collections.Generic.SortedList<string, IRunnable> category in mCategories.Values)
                    {
                        foreach (IRunnable program in category.Values)
                        {
                            if (name == program.Name)
                            {
                                mSelected = program;
                                break;
                            }
                        }
                        if (mSelected != null)
                        {
                            break;
                        }
                    }
                }
                else if (node.Name.ToLower() == "root")
                {
                    // With several root elements the last one wins.
                    mRoot = node.InnerText;
                }
            }
        }

    /// <summary>
    /// Affiche la liste des programmes dans la console
    /// </summary>
    private static void ShowList(bool pReplaceCursor = true)
    {
        int i;
        // The cursor position is saved here and restored at the end only when pReplaceCursor is
        // true.
        System.Drawing.Point p = new System.Drawing.Point(Console.CursorLeft, Console.CursorTop);
        Console.CursorLeft = 0;
        Console.CursorTop = 0;
        int Len = 0;
        // The widest name over all entries sets one column width for every category; for a widest
        // name of 10 characters the name field below becomes {2,-12}.
        foreach (IRunnable prg in mProgramLst.Values)
        {
            Len = Math.Max(prg.Name.Length, Len);
        }
        // Codes are rebuilt with the drawing so typed codes always match what is on screen.
        mCodes.Clear();
        // Category letters start at 65, A, and rise by one per category in sorted order; entries
        // are numbered from 1 inside their category, so the second entry of the first category
        // gets A2.
        i = 65;
        int j = 0;
        foreach (System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.SortedList<string, IRunnable>> cat in mCategories)
        {
            // Onglet de catégorie
            Console.ForegroundColor = ConsoleColor.Green;
            Console.BackgroundColor = ConsoleColor.Black;
            Console.WriteLine("{0}    {1}", Strings.Chr(i), cat.Key);
            j = 1;
            foreach (IRunnable prg in cat.Value.Values)
            {
                // Programme de la liste, et surbrillance si sélectionné
                if ((prg == mSelected))
                {
                    Console.ForegroundColor = ConsoleColor.White;
                    Console.BackgroundColor = ConsoleColor.Black;
                }
                else
                {
                    Console.ForegroundColor = ConsoleColor.DarkYellow;
                    Console.BackgroundColor = ConsoleColor.Black;
                }
                // The name field width is put into the format string at run time, and a shortcut,
                // if any, is shown in parentheses after the name.
                Console.WriteLine(" {0}{1,-2} {2,-" + Conversions.ToString(Len + 2) + "} {3}", Strings.Chr(i), j, prg.Name, MdlFriend.IIF((prg.ShortCut.Length > 0), "(" + prg.ShortCut + ")", ""));
                // Ajoute les codes de la touche et du programme dans le dictionnaire. The generated
                // code takes its key back from an earlier shortcut equal to it.
                mCodes[Conversions.ToString(Strings.Chr(i)) + Conversions.ToString(j)] = prg;
                if (prg.ShortCut.Length > 0)
                {
                    try
                    {
                        // If the shortcut is already a key, Add throws and the first owner keeps
                        // it. A shortcut equal to a generated code never wins over that code.
                        mCodes.Add(prg.ShortCut, prg);
                    }
                    catch (Exception)
                    {
                        //  Au cas où un code est déjà prévu pour ca
                    }
                }
                j += 1;
            }
            i += 1;
        }
        Console.ForegroundColor = ConsoleColor.Magenta;
        Console.BackgroundColor = ConsoleColor.Black;
        // Each footer line is padded to the window width and written without a line break, so a
        // full-width line moves the cursor to the next row.
        string str = "-";
        while ((str.Length < Console.WindowWidth))
        {
                str += "-";
        }
        Console.Write(str);
        str = "| ";
        str = str + "F1:Sound(" + MdlFriend.IIF(MdlFriend.BeepEnabled, "ON", "OFF") + ") - F5:Rafraichir liste";
        while ((str.Length < Console.WindowWidth - 1))
        {
                str += " ";
        }
        str += "|";
        Console.Write(str);
        str = "|";
        while ((str.Length < Console.WindowWidth - 1))
        {
                str += "-";
        }
        str += "|";
        Console.Write(str);
        str = "Programme AUTORUN V1.0 créé par Jean DUPONT, http://www.maker.example/";
        // Centering adds a space on both sides at a time, then pads the right up to width minus 2
        // before the borders; with width 80 a 70-character text grows to 72, 74, 76, 78, stops,
        // and the borders make 80.
        while ((str.Length < Console.WindowWidth - 3))
        {
            str = " " + str + " ";
        }
        while ((str.Length < Console.WindowWidth - 2))
        {
                str += " ";
        }
        str = "|" + str + "|";
        Console.Write(str);
        str = "-";
        while ((str.Length < Console.WindowWidth))
        {
                str += "-";
        }
        Console.Write(str);
        Console.ForegroundColor = ConsoleColor.Gray;
        Console.BackgroundColor = ConsoleColor.Black;
        // All calls shown pass false, so the cursor is left after the footer.
        if (pReplaceCursor)
        {
            Console.CursorLeft = p.X;
            Console.CursorTop = p.Y;
        }
    }

        private static void Run(IRunnable pPrg)
        {
            string s;
            // One fixed file in the temporary folder is overwritten on every launch.
            string f = System.IO.Path.Combine(My.MyProject.Computer.FileSystem.SpecialDirectories.Temp, "Autorun.bat");
            // The first two characters of the program folder form a drive command that switches
            // drive before the cd; for D:\Tools the file starts with D: then cd D:\Tools.
            s = My.MyProject.Application.Info.DirectoryPath.Substring(0, 2) + "\r\n";
            s = s + "cd " + My.MyProject.Application.Info.DirectoryPath + "\r\n";
            // The root text goes on its own line before the entry's commands, so it runs first on
            // every launch.
            s = s + mRoot + "\r\n";
            s += pPrg.Run();
            My.MyProject.Computer.FileSystem.WriteAllText(f, s, false);
            // cmd /c runs the quoted batch path and then ends; WaitForExit keeps the menu blocked
            // until then.
            System.Diagnostics.Process.Start("cmd", "/c \"" + f + "\"").WaitForExit();
        }

        public static string GetAttribute(System.Xml.XmlNode pNode, string pName, string pDefault = "")
        {
            // pNode is reused to hold the attribute node; a missing attribute returns pDefault,
            // and only element nodes have an Attributes collection, so callers check the node name
            // first.
            pNode = pNode.Attributes.GetNamedItem(pName);
            if (pNode == null) return pDefault;
            return pNode.InnerText;
        }
    }

}
