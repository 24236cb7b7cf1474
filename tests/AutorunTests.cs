/*
 * End-to-end tests that run Autorun.exe through a Terminal, a tmux session of its own per test.
 * Each test writes an Autorun.xml into the test's folder or leaves it out, sends keys, and then
 * reads the screen, the text after "lancer :", or the files the program writes. The listed
 * programs append to out.txt, and WaitForOutput reads that file back, so the tests check which
 * commands ran and in what order. Every test disposes its Terminal, which kills the tmux server
 * and deletes the folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Xml;
using Xunit;

namespace Autorun.Tests
{
    public class AutorunTests
    {
        /// <summary>
        /// Uses the same base name as Resources.Designer, "Autorun.My.Resources", in the Autorun
        /// assembly, so the expected Help and NewFile text is the program's own.
        /// </summary>
        private static ResourceManager mResources = new ResourceManager("Autorun.My.Resources", Assembly.Load("Autorun"));

        /// <summary>
        /// Categories and the names within Outils are given out of order. The screens below expect
        /// Bureau as A and Outils as B, with Alpha as B1 before Zeta as B2, so the menu sorts both.
        /// The default Zeta then shows as B2, and the shortcut "zz" shows as (ZZ).
        /// </summary>
        private const string mTwoCategories =
            "<autorun>\n" +
            "  <option name=\"BeepEnabled\" value=\"0\" />\n" +
            "  <program name=\"Zeta\" category=\"Outils\" shortcut=\"zz\">echo z</program>\n" +
            "  <program name=\"Alpha\" category=\"Outils\">echo a</program>\n" +
            "  <program name=\"Editeur\" category=\"Bureau\" shortcut=\"ED\">echo e</program>\n" +
            "  <default name=\"Zeta\" />\n" +
            "</autorun>\n";

        /// <summary>
        /// Commands that append to out.txt in the test's folder: the root line, a program of two
        /// lines, one of one line with a shortcut, and a script whose second step names no program.
        /// </summary>
        private static string RunList(Terminal pTerminal)
        {
            // The path is absolute so the output lands in the test's folder wherever the command
            // runs, and "&gt;&gt;" is the XML escape for an appending >>. Sorted, Essais becomes A
            // with Deux as A1 and Un as A2, and Scripts becomes B with Suite as B1.
            string output = pTerminal.InFolder("out.txt");
            return
                "<autorun>\n" +
                "  <option name=\"BeepEnabled\" value=\"0\" />\n" +
                "  <root>echo racine &gt;&gt; " + output + "</root>\n" +
                "  <program name=\"Un\" category=\"Essais\">echo un1 &gt;&gt; " + output + "\n" +
                "echo un2 &gt;&gt; " + output + "</program>\n" +
                "  <program name=\"Deux\" category=\"Essais\" shortcut=\"D\">echo deux &gt;&gt; " + output + "</program>\n" +
                "  <script name=\"Suite\" category=\"Scripts\" shortcut=\"S\">\n" +
                "    <program name=\"Deux\" /><program name=\"Absent\" /><program name=\"Un\" />\n" +
                "  </script>\n" +
                "  <default name=\"Deux\" />\n" +
                "</autorun>\n";
        }

        /// <summary>
        /// Returns every line, not only the first pLines, so an exact comparison also catches
        /// commands that should not have run.
        /// </summary>
        private static string[] WaitForOutput(Terminal pTerminal, int pLines)
        {
            string output = pTerminal.InFolder("out.txt");
            pTerminal.WaitUntil(() => File.Exists(output) && File.ReadAllLines(output).Length >= pLines, pLines + " lines in out.txt");
            // The extra half second lets any late line reach the file before it is read.
            Thread.Sleep(500);
            return File.ReadAllLines(output);
        }

        [Fact]
        public void AnyArgumentWritesTheHelpToReadMeAndPrintsIt()
        {
            using (Terminal terminal = new Terminal())
            {
                // Any argument works here. "aide" is just one of them.
                terminal.Start("aide");
                terminal.WaitUntil(terminal.Ended, "the program to end");
                string help = mResources.GetString("Help");
                Assert.Equal(help, File.ReadAllText(terminal.InFolder("ReadMe.txt")));
                // tmux's line for the ended program scrolls the first line off the screen.
                Assert.Contains(help.Substring(help.IndexOf("Touches :")).Replace("\r", ""), terminal.Screen());
                // With an argument, the program writes the help and never creates the list.
                Assert.False(File.Exists(terminal.InFolder("Autorun.xml")));
            }
        }

        [Fact]
        public void FirstStartWritesTheNewFileAndShowsItsMenu()
        {
            using (Terminal terminal = new Terminal())
            {
                // A null list means no Autorun.xml, so the program has to write NewFile.
                string screen = terminal.Open(null);
                XmlDocument written = new XmlDocument();
                written.Load(terminal.InFolder("Autorun.xml"));
                XmlDocument newFile = new XmlDocument();
                newFile.LoadXml(mResources.GetString("NewFile"));
                // Both documents are parsed before comparing, so formatting whitespace does not
                // count.
                Assert.Equal(newFile.OuterXml, written.OuterXml);
                Assert.Contains("A    Exemples", screen);
                Assert.Matches(@"\n A1  Bonjour *\n A2  Salut +\(S\)", screen);
                // The prompt starts out filled with the default entry's code.
                Assert.Equal("A1", terminal.Prompt());
            }
        }

        [Fact]
        public void KeysPickAnEntryAndEscapeQuits()
        {
            using (Terminal terminal = new Terminal())
            {
                string screen = terminal.Open(mTwoCategories);
                Assert.Matches(@"^A    Bureau\n A1  Editeur +\(ED\)\nB    Outils\n B1  Alpha *\n B2  Zeta +\(ZZ\)\n", screen);
                Assert.Equal("B2", terminal.Prompt());
                // "DC" is tmux's name for the Delete key, and it clears the prompt.
                terminal.Keys("DC");
                Assert.Equal("", terminal.Prompt());
                terminal.Keys("e");
                Assert.Equal("E", terminal.Prompt());
                terminal.Keys("x");
                // After E, the x is refused, while the d that follows makes ED, the Editeur
                // shortcut, and is kept.
                Assert.Equal("E", terminal.Prompt());
                terminal.Keys("d");
                Assert.Equal("ED", terminal.Prompt());
                terminal.Keys("BSpace");
                Assert.Equal("E", terminal.Prompt());
                terminal.Keys("BSpace", "b");
                Assert.Equal("B", terminal.Prompt());
                terminal.Keys("DC", "Down");
                // From an empty prompt, Down goes to the first entry. Up and Down then step over
                // category lines: B2 to B1 to A1.
                Assert.Equal("A1", terminal.Prompt());
                terminal.Keys("Down");
                Assert.Equal("B1", terminal.Prompt());
                terminal.Keys("Down");
                Assert.Equal("B2", terminal.Prompt());
                terminal.Keys("Up", "Up");
                Assert.Equal("A1", terminal.Prompt());
                terminal.Keys("Escape");
                terminal.WaitUntil(terminal.Ended, "the program to end");
            }
        }

        [Fact]
        public void F1SwitchesTheSoundAndSavesIt()
        {
            using (Terminal terminal = new Terminal())
            {
                Assert.Contains("F1:Sound(ON)", terminal.Open(null));
                terminal.Keys("F1");
                terminal.WaitFor("F1:Sound(OFF)");
                // The switch is saved to Autorun.xml at once, with 0 for OFF and 1 for ON.
                Assert.Contains("<option name=\"BeepEnabled\" value=\"0\" />", File.ReadAllText(terminal.InFolder("Autorun.xml")));
                terminal.Keys("F1");
                terminal.WaitFor("F1:Sound(ON)");
                Assert.Contains("<option name=\"BeepEnabled\" value=\"1\" />", File.ReadAllText(terminal.InFolder("Autorun.xml")));
            }
        }

        [Fact]
        public void AMalformedFileShowsTheErrorAndEndsAtAKey()
        {
            using (Terminal terminal = new Terminal())
            {
                // The program element is never closed, so loading fails.
                File.WriteAllText(terminal.InFolder("Autorun.xml"), "<autorun><program name=\"Un\">");
                terminal.Start();
                terminal.WaitFor("Une exception non gérée est survenue");
                terminal.WaitFor("Appuyez sur une touche");
                // After the error, the program waits for a key instead of ending.
                Assert.False(terminal.Ended());
                terminal.Keys("q");
                terminal.WaitUntil(terminal.Ended, "the program to end");
            }
        }

        [Fact]
        public void ATypedCodeRunsItsProgram()
        {
            using (Terminal terminal = new Terminal())
            {
                terminal.Open(RunList(terminal));
                // A2 is Un, so the root line runs first, followed by both of Un's lines.
                terminal.Keys("DC", "a", "2", "Enter");
                Assert.Equal(new string[] { "racine", "un1", "un2" }, WaitForOutput(terminal, 3));
            }
            // A shortcut equal to a later category's code leaves that code to its own entry.
            using (Terminal terminal = new Terminal())
            {
                terminal.Open(RunList(terminal).Replace("shortcut=\"D\"", "shortcut=\"B1\""));
                terminal.Keys("DC", "b", "1", "Enter");
                // These four lines are Suite's output; Deux alone would give only racine and deux.
                Assert.Equal(new string[] { "racine", "deux", "un1", "un2" }, WaitForOutput(terminal, 4));
            }
        }

        [Fact]
        public void AShortcutRunsAScriptStepByStep()
        {
            using (Terminal terminal = new Terminal())
            {
                terminal.Open(RunList(terminal));
                terminal.Keys("DC", "s", "Enter");
                // The step naming Absent is skipped without stopping the script, and the root line
                // runs once for the whole pick.
                Assert.Equal(new string[] { "racine", "deux", "un1", "un2" }, WaitForOutput(terminal, 4));
            }
        }

        [Fact]
        public void EnterRunsTheDefaultAndNothingWithoutAPick()
        {
            using (Terminal terminal = new Terminal())
            {
                terminal.Open(RunList(terminal));
                terminal.Keys("Enter");
                // Enter on the filled prompt runs the default, Deux.
                Assert.Equal(new string[] { "racine", "deux" }, WaitForOutput(terminal, 2));
                terminal.Keys("DC", "Enter");
                // A fixed wait is used because the test is checking that nothing gets written.
                Thread.Sleep(2000);
                Assert.Equal(2, File.ReadAllLines(terminal.InFolder("out.txt")).Length);
                Assert.Equal("", terminal.Prompt());
                // An Enter with an empty prompt leaves the menu open.
                Assert.False(terminal.Ended());
            }
        }

        [Fact]
        public void F5ReloadsTheList()
        {
            using (Terminal terminal = new Terminal())
            {
                terminal.Open(mTwoCategories);
                // The list is rewritten while the menu is open. Atelier sorts first, which shifts
                // Bureau to B and Outils to C.
                File.WriteAllText(terminal.InFolder("Autorun.xml"), mTwoCategories.Replace("</autorun>", "<program name=\"Nouveau\" category=\"Atelier\" shortcut=\"N\">echo n</program></autorun>"));
                terminal.Keys("F5");
                string screen = terminal.WaitFor("Nouveau");
                Assert.Matches(@"^A    Atelier\n A1  Nouveau +\(N\)\nB    Bureau\n", screen);
                // After the reload, the default Zeta takes its new code, C2.
                Assert.Equal("C2", terminal.Prompt());
                terminal.Keys("DC", "n");
                Assert.Equal("N", terminal.Prompt());
                Assert.False(terminal.Ended());
            }
        }
    }
}
