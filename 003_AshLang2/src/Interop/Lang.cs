/*
 * Translation helpers for code: the underscore methods look up a string ID through AshLangManager,
 * returning the default unchanged in the WPF designer, and _to creates a TranslationObject that
 * keeps a dependency property translated.
 */
using LangID2.Interop;
using Peru;
using System.ComponentModel;
using System.Windows;

namespace Ash_Lang2.Interop
{
    public class Lang
    {
        #region API

        public readonly static bool IsInDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());

        /// <summary>
        /// The one-argument form derives the ID from the text, e.g. "Save" becomes "cs.Save".
        /// </summary>
        public static string _(string sDefault)
        {
            if (IsInDesignMode)
            {
                return sDefault;
            }

            return AshLangManager.GetLocalString("cs." + sDefault, sDefault);
        }

        public static string _(string sID, string sDefault)
        {
            if (IsInDesignMode)
            {
                return sDefault;
            }

            return AshLangManager.GetLocalString(sID, sDefault);
        }

        public static TranslationObject _to(string sID, string sDefault, DependencyObject target, DependencyProperty property)
        {
            return new TranslationObject(sID, sDefault, target, property);
        }
        #endregion
    }
}
