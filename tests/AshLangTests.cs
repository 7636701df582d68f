/*
 * Runs the translation manager against real files. Each test writes files named app id, language
 * id and ".lang" into its own temp folder and registers that folder through AddEx. It then checks
 * the listed languages, switching languages with LanguageChanged, the default for an unknown id,
 * rejection of a malformed id, and finding a localized file. xUnit creates a new instance for
 * every test, so the constructor and Dispose give each one a fresh folder. The current language is
 * global and carries over, so tests that depend on it set it first.
 */
using Ash_Lang2;
using Ash_Lang2.Interop;
using LangID2.Interop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace BGR.Tests
{
    /// <summary>
    /// The translation library over the native engine, on language files written into a temp folder.
    /// The engine keeps its state for the whole run, so each test uses its own application id.
    /// </summary>
    [Collection(NativeCollection.Name)]
    public class AshLangTests : IDisposable
    {
        /// <summary>
        /// GUIDs in "N" format are 32 hex digits without hyphens, so the folder name and the app id
        /// are unique per test and contain no separators.
        /// </summary>
        private readonly string m_sFolder = Path.Combine(Path.GetTempPath(), "lang_" + Guid.NewGuid().ToString("N"));
        private readonly string m_sAppID = "app" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Counts LanguageChanged calls for this instance only; each test starts at zero.
        /// </summary>
        private int m_nChanged;

        public AshLangTests()
        {
            Directory.CreateDirectory(m_sFolder);
        }

        public void Dispose()
        {
            Directory.Delete(m_sFolder, true);
        }

        #region helpers

        private void writeLanguage(string sLanguageID, string sText)
        {
            // UTF8Encoding(false) writes no byte order mark, so the first line of the file starts
            // with its own text. A German file for the app id "app1f…" is named
            // "app1f….de-de.lang".
            File.WriteAllText(Path.Combine(m_sFolder, m_sAppID + "." + sLanguageID + ".lang"), sText, new UTF8Encoding(false));
        }

        private void register()
        {
            // The folder goes in as a URI string; asserting OK stops the test right away when
            // registration fails, before the later checks.
            Assert.Equal(Types.ASH_LANG2_OK, AshLangManager.AddEx(Peru.Pathes.NativePathToUri(m_sFolder).ToString(), m_sAppID));
        }

        private void onLanguageChanged(object sender, EventArgs e)
        {
            m_nChanged++;
        }

        #endregion

        [Fact]
        public void AddEx_ListsTheFoldersLanguagesAndTheirFiles()
        {
            // Only the German file has a "#nativename" header line, yet the French file is
            // expected to report "French" as its native name.
            writeLanguage("de-de", "#nativename=Deutsch\n#author=Anna\ntitle=Titel\n");
            writeLanguage("fr-fr", "title=Titre\n");
            register();

            Assert.Equal(2, AshLangManager.GetLanguageCount(m_sAppID));
            Dictionary<string, string> aNames = new Dictionary<string, string>();
            // Languages are read by index without assuming an order, so names are collected by
            // FullID and checked afterwards.
            for (int i = 0; i < 2; i++)
            {
                using (LanguageFile file = AshLangManager.GetLanguageFile(m_sAppID, i))
                {
                    Assert.Equal(AshLangManager.GetLanguage(m_sAppID, i), file.LanguageID);
                    Assert.Equal(m_sAppID, file.AppID);
                    aNames[file.LanguageID.FullID] = file.NativeName;
                }
            }
            Assert.Equal("Deutsch", aNames["de-de"]);
            Assert.Equal("French", aNames["fr-fr"]);
        }

        [Fact]
        public void CurrentLanguage_RaisesLanguageChangedAndSwitchesTheTexts()
        {
            // The entries in the files carry the app id as a prefix, and the same full id is
            // passed to GetLocalString.
            string sKey = m_sAppID + ".title";
            writeLanguage("de-de", sKey + "=Titel\n");
            // The accented text checks that UTF-8 content comes back unchanged.
            writeLanguage("fr-fr", sKey + "=Titre äé\n");
            register();

            AshLangManager.LanguageChanged += onLanguageChanged;
            try
            {
                // "de-DE" in mixed case is expected to select the de-de file and give "Titel".
                AshLangManager.CurrentLanguage = new LanguageID("de-DE");
                Assert.Equal("Titel", AshLangManager.GetLocalString(sKey, "Title"));

                AshLangManager.CurrentLanguage = new LanguageID("fr-fr");
                Assert.Equal("Titre äé", AshLangManager.GetLocalString(sKey, "Title"));
                Assert.Equal("fr-fr", AshLangManager.CurrentLanguage.FullID);
                // One LanguageChanged call is expected for each of the two assignments.
                Assert.Equal(2, m_nChanged);
            }
            finally
            {
                // The event is static, so leaving the handler attached would keep this instance
                // alive and count changes made by later tests.
                AshLangManager.LanguageChanged -= onLanguageChanged;
            }
        }

        [Fact]
        public void GetLocalString_GivesTheDefaultForAnUnknownID()
        {
            writeLanguage("de-de", "known=Bekannt\n");
            register();
            AshLangManager.CurrentLanguage = new LanguageID("de-de");

            Assert.Equal("Default", AshLangManager.GetLocalString(m_sAppID + ".unknown", "Default"));
        }

        [Fact]
        public void CurrentLanguage_ThrowsOnAMalformedIDAndRaisesNothing()
        {
            // A valid language is set before subscribing, so the handler can only count the
            // failing assignment.
            AshLangManager.CurrentLanguage = new LanguageID("de-de");
            AshLangManager.LanguageChanged += onLanguageChanged;
            try
            {
                // Assert.Throws<Exception> passes only for exactly System.Exception, not for a
                // subclass. The language must stay de-de afterwards.
                Assert.Throws<Exception>(() => AshLangManager.CurrentLanguage = new LanguageID("no language"));
                Assert.Equal(0, m_nChanged);
                Assert.Equal("de-de", AshLangManager.CurrentLanguage.FullID);
            }
            finally
            {
                AshLangManager.LanguageChanged -= onLanguageChanged;
            }
        }

        [Fact]
        public void FindLocalizedFile_FindsTheCurrentLanguagesFileElseNull()
        {
            // The empty file only needs to exist; its name is the prefix "help_", the language id,
            // the suffix "_manual" and the extension ".pdf".
            File.WriteAllText(Path.Combine(m_sFolder, "help_de-de_manual.pdf"), "");
            Peru.Uri folder = Peru.Pathes.NativePathToUri(m_sFolder);

            AshLangManager.CurrentLanguage = new LanguageID("de-de");
            Assert.Equal("help_de-de_manual.pdf", AshLangManager.FindLocalizedFile(folder, "help_", "_manual", "pdf").Filename);

            AshLangManager.CurrentLanguage = new LanguageID("fr-fr");
            // With fr-fr current, the expected name help_fr-fr_manual.pdf does not exist, so null
            // is expected.
            Assert.Null(AshLangManager.FindLocalizedFile(folder, "help_", "_manual", "pdf"));
        }
    }
}
