/*
 * Calls the static AshInetManager API group by group and checks its answers. The groups are the
 * start check after Init, link URLs built from explicit arguments or from a product id and
 * language set beforehand, menu text, registration, channel and analytics queries, and a log
 * folder under a chosen base folder. The class belongs to the native collection, so xUnit never
 * runs it in parallel with the other tests that share this global state.
 */
using Ash_Inet;
using System;
using System.IO;
using Xunit;

namespace BGR.Tests
{
    /// <summary>
    /// The internet SDK wrapper over its stand-in: one test for each group of calls it offers.
    /// </summary>
    [Collection(NativeCollection.Name)]
    public class AshInetTests
    {
        [Fact]
        public void StartAllChecks_LetsTheStartGoOn()
        {
            // Init runs first in this test so the start check does not rely on another test having
            // initialised the manager.
            AshInetManager.Init();

            Assert.True(AshInetManager.StartAllChecks(IntPtr.Zero));
        }

        [Fact]
        public void MakeLinkTargetURL_CarriesItsArguments()
        {
            // The fourth argument is empty and leaves no parameter in the query, while the others
            // appear in order: "4711" as product, "1.2" as version, "de-de" as lang, and
            // "from=menu" appended unchanged. Only the tail is compared, so the host part of the
            // URL is not pinned down.
            string sUrl = AshInetManager.MakeLinkTargetURL("buy", "4711", "1.2", "", "de-de", "from=menu");

            Assert.EndsWith("/buy?product=4711&version=1.2&lang=de-de&from=menu", sUrl);
        }

        [Fact]
        public void MakeLinkTargetURLFromTarget_UsesTheProductSetBefore()
        {
            // Both setters change state that MakeLinkTargetURLFromTarget reads, so they must run
            // before it; the values persist for later tests in the run.
            AshInetManager.SetProductID("0815");
            AshInetManager.SetProductLang("fr-fr");

            Assert.EndsWith("/support?product=0815&lang=fr-fr", AshInetManager.MakeLinkTargetURLFromTarget("support", ""));
        }

        [Fact]
        public void MenuItemsGetText_GivesTheEntrysText()
        {
            Assert.Equal("Send problem report", AshInetManager.MenuItemsGetText(Ash_Inet2.AinetMenuID.SendProblemreport));
        }

        [Fact]
        public void Registration_AnswersNoFullVersionAndNoKey()
        {
            Assert.False(AshInetManager.RegistrationManagerIsFullVersion());
            Assert.Equal("", AshInetManager.GetRegistrationKey());
        }

        [Fact]
        public void ChannelsAndAnalytics_AnswerNone()
        {
            Assert.Equal(0, AshInetManager.ChannelsGetCount());
            Assert.False(AshInetManager.ChannelsGetEnabled("news"));
            Assert.False(AshInetManager.IsAnalyticsManagerEnabled());
        }

        [Fact]
        public void GetLogPath_IsAnExistingFolderUnderTheBaseFolder()
        {
            // A fresh GUID-named folder under the temp path keeps runs apart, and the finally
            // block removes it even when an assertion fails. Directory.Exists shows that
            // GetLogPath is expected to create the log folder, not only to name it.
            string sBase = Path.Combine(Path.GetTempPath(), "inet_" + Guid.NewGuid().ToString("N"));
            AshInetManager.SetBaseFolder(sBase);
            try
            {
                string sLogPath = AshInetManager.GetLogPath();

                Assert.StartsWith(sBase, sLogPath);
                Assert.True(Directory.Exists(sLogPath));
            }
            finally
            {
                Directory.Delete(sBase, true);
            }
        }
    }
}
