using System.IO;
using evdaro.Settings;
using Xunit;

namespace ScreensDesigner.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void LayoutDefaultsAndWindowPositionsSurviveSaveAndLoad()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Settings settings = XMLSettings.LoadFromFile<Settings>(file);
            Assert.Equal(240, settings.DefaultLayoutWidth);
            settings.DefaultLayoutWidth = 1920;
            settings.DefaultLayouHeight = 1080;
            settings.WindowPosition.PositionPersistanceEnabled = false;
            settings.Save();

            Settings loaded = XMLSettings.LoadFromFile<Settings>(file);
            File.Delete(file);
            Assert.Equal(1920, loaded.DefaultLayoutWidth);
            Assert.Equal(1080, loaded.DefaultLayouHeight);
            // The design windows' position is kept apart from the main window's.
            Assert.False(loaded.WindowPosition.PositionPersistanceEnabled);
            Assert.True(loaded.DesignerWindowPosition.PositionPersistanceEnabled);
        }
    }
}
