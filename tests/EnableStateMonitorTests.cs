/*
 * Checks how EnableStateMonitor.UpdateEnableState derives five bound flags from five booleans. The
 * fifth tells whether a valid image is loaded; without one every flag but FileNotAvailable is
 * false. The first two each make HasUnsavedChanges true, and the third and fourth are needed for
 * the mask editor flags. xUnit builds a new instance per test, so each test starts from a freshly
 * initialised monitor.
 */
using BGR.classes;
using System.Collections.Generic;
using Xunit;

namespace BGR.Tests
{
    /// <summary>
    /// The enable flags that the main window's buttons and menus bind to.
    /// </summary>
    public class EnableStateMonitorTests
    {
        private readonly EnableStateMonitor m_Monitor = new EnableStateMonitor();

        public EnableStateMonitorTests()
        {
            m_Monitor.Init();
        }

        [Fact]
        public void UpdateEnableState_ValidImageWithMaskEdits_EnablesEditingAndRaisesTheFiveFlags()
        {
            List<string> aChanged = new List<string>();
            m_Monitor.PropertyChanged += (sender, e) => aChanged.Add(e.PropertyName);

            // Worked case: the image flags are false and the mask editor flags are true, yet
            // HasUnsavedChanges is true, so mask edits alone count as unsaved.
            m_Monitor.UpdateEnableState(false, false, true, true, true);

            Assert.True(m_Monitor.FileAvailable);
            Assert.False(m_Monitor.FileNotAvailable);
            Assert.True(m_Monitor.HasUnsavedChanges);
            Assert.True(m_Monitor.MaskEditorHasChanges);
            Assert.True(m_Monitor.MaskEditorHasResetEnabled);
            // Pins both the order of the names and that each flag is raised exactly once.
            Assert.Equal(new[] { "FileAvailable", "FileNotAvailable", "HasUnsavedChanges", "MaskEditorHasChanges", "MaskEditorHasResetEnabled" }, aChanged);
        }

        [Fact]
        public void UpdateEnableState_NoValidImage_OnlyFileNotAvailableHolds()
        {
            // All edit flags are true but the fifth argument is false, so every flag except
            // FileNotAvailable must stay false.
            m_Monitor.UpdateEnableState(true, true, true, true, false);

            Assert.True(m_Monitor.FileNotAvailable);
            Assert.False(m_Monitor.FileAvailable);
            Assert.False(m_Monitor.HasUnsavedChanges);
            Assert.False(m_Monitor.MaskEditorHasChanges);
            Assert.False(m_Monitor.MaskEditorHasResetEnabled);
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void UpdateEnableState_ImageChangesOrEditorEdits_AreUnsavedButNoMaskEdits(bool bUnsavedChanges, bool bUnsavedEdits)
        {
            // Either of the first two flags alone makes HasUnsavedChanges true; with the third and
            // fourth false, both mask editor flags stay false.
            m_Monitor.UpdateEnableState(bUnsavedChanges, bUnsavedEdits, false, false, true);

            Assert.True(m_Monitor.HasUnsavedChanges);
            Assert.False(m_Monitor.MaskEditorHasChanges);
            Assert.False(m_Monitor.MaskEditorHasResetEnabled);
        }
    }
}
