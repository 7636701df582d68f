// Replacement of the maker's language-id library (LangID2.Interop), which can't be had:
// a language id such as "en-us" with the English names that .NET's culture data gives.
using System;
using System.Globalization;

namespace LangID2.Interop
{
    public class LanguageID
    {
        private readonly string m_sFullID;

        public LanguageID(string sID)
        {
            m_sFullID = (sID ?? "").Trim().Replace('_', '-').ToLowerInvariant();
        }

        /// <summary>
        /// The id in lower case, e.g. "de-de".
        /// </summary>
        public string FullID
        {
            get { return m_sFullID; }
        }

        /// <summary>
        /// The language of the system's user interface.
        /// </summary>
        public static LanguageID SystemLanguageID
        {
            get { return new LanguageID(CultureInfo.InstalledUICulture.Name); }
        }

        public string EnglishLanguageName
        {
            get
            {
                CultureInfo culture = getCulture();
                if (culture == null)
                    return m_sFullID;
                return culture.IsNeutralCulture ? culture.EnglishName : culture.Parent.EnglishName;
            }
        }

        public string EnglishCountryName
        {
            get
            {
                CultureInfo culture = getCulture();
                if (culture == null || culture.IsNeutralCulture)
                    return "";
                try
                {
                    return new RegionInfo(culture.Name).EnglishName;
                }
                catch (ArgumentException)
                {
                    return "";
                }
            }
        }

        private CultureInfo getCulture()
        {
            try
            {
                return m_sFullID.Length == 0 ? null : CultureInfo.GetCultureInfo(m_sFullID);
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }

        public override bool Equals(object obj)
        {
            LanguageID other = obj as LanguageID;
            return other != null && other.m_sFullID == m_sFullID;
        }

        public override int GetHashCode()
        {
            return m_sFullID.GetHashCode();
        }
    }
}
