/*
 * Plays console beep patterns switched by a sound option kept in the XML document shared as
 * MdlMain.mDocument. BeepEnabled reads the option once through InitParams on first use, and its
 * setter writes a change back through UpdateOptionValue, which saves the document to the settings
 * file. The document must already be loaded, so the first use has to come after
 * MdlMain.CreateProgramList.
 */
using System;
using Microsoft.VisualBasic;

namespace Autorun
{
    internal sealed class MdlFriend
    {
        public enum ESound
        {
            Aucun, Erreur, RunPrg, Avert
        }

        /// <summary>
        /// Counts as enabled when the document has no matching option.
        /// </summary>
        private static bool mBeepEnabled = true;
        /// <summary>
        /// Once set, the option is not read again, even after the document is reloaded.
        /// </summary>
        private static bool mInit = false;
        public static void Beep(ESound pSound)
        {
            if (!BeepEnabled) return;

            try
            {
                // Aucun has no case and plays nothing; Erreur falls through 1200, 1000, 800 Hz and
                // RunPrg rises through 800, 1000, 1200 Hz.
                switch (pSound)
                {
                    case ESound.Avert:
                        {
                            Console.Beep(1000, 50);
                            break;
                        }
                    case ESound.Erreur:
                        {
                            Console.Beep(1200, 75);
                            Console.Beep(1000, 50);
                            Console.Beep(800, 75);
                            break;
                        }
                    case ESound.RunPrg:
                        {
                            Console.Beep(800, 75);
                            Console.Beep(1000, 50);
                            Console.Beep(1200, 75);
                            break;
                        }
                }
            }
            catch (Exception)
            {
                // Pas de carte son, ou son coupé, ou volume à zéro !
            }
        }

        private static void InitParams()
        {
            if (mInit) return;

            foreach (System.Xml.XmlNode node in MdlMain.mDocument.DocumentElement)
            {
                // The name test comes before GetAttribute because comment and text children have
                // no Attributes collection.
                if (node.Name == "option")
                {
                    switch (MdlMain.GetAttribute(node, "name", "").ToLower())
                    {
                        case "beepenabled":
                            {
                                // The option name was matched case-insensitively; sound is enabled
                                // only when the value is exactly "1", a missing value attribute
                                // counts as "1", and with several matching options the last one
                                // wins.
                                mBeepEnabled = MdlMain.GetAttribute(node, "value", "1") == "1";
                                break;
                            }
                    }
                }
            }

            mInit = true;
        }

        private static void UpdateOptionValue(string pOptName, string pValue)
        {
            foreach (System.Xml.XmlNode node in MdlMain.mDocument.DocumentElement)
            {
                // Unlike InitParams, the name match here is case-sensitive, and only the first
                // matching option has its value attribute replaced.
                if (node.Name == "option" && MdlMain.GetAttribute(node, "name", "") == pOptName)
                {
                    System.Xml.XmlAttribute attrib = MdlMain.mDocument.CreateAttribute("value");
                    attrib.InnerText = pValue;
                    node.Attributes.SetNamedItem(attrib);
                    try
                    {
                        // If saving fails, the change lives only in the in-memory document.
                        MdlMain.mDocument.Save(My.Resources.Resources.FileName);
                    }
                    catch (Exception)
                    {
                        // Pas grave si la sauvegarde échoue
                    }
                    return;
                }
            }
            // No matching option: a new option element with name and value is appended and saved
            // the same way.
            System.Xml.XmlNode eOption = MdlMain.mDocument.CreateElement("option");
            System.Xml.XmlAttribute ae = MdlMain.mDocument.CreateAttribute("name");
            ae.InnerText = pOptName;
            eOption.Attributes.Append(ae);
            ae = MdlMain.mDocument.CreateAttribute("value");
            ae.InnerText = pValue;
            eOption.Attributes.Append(ae);
            MdlMain.mDocument.DocumentElement.AppendChild(eOption);
            try
            {
                MdlMain.mDocument.Save(My.Resources.Resources.FileName);
            }
            catch (Exception)
            {
                // Pas grave si la sauvegarde échoue
            }
        }

        public static bool BeepEnabled
        {
            get { InitParams(); return mBeepEnabled; }
            set
            {
                InitParams();
                // InitParams runs first so the comparison uses the stored value; an unchanged
                // value writes nothing.
                if (value == mBeepEnabled) return;
                mBeepEnabled = value;
                UpdateOptionValue("BeepEnabled", IIF(mBeepEnabled, "1", "0"));
            }
        }

        public static T IIF<T>(bool pCondition, T pTrue, T pFalse)
        {
            if (pCondition)
            {
                return pTrue;
            }
            else
            {
                return pFalse;
            }
        }
    }
}
