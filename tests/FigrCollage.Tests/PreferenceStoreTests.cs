using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Collage.Tests
{
    // Every test that touches the settings, licence or trial files runs in this one collection.
    [CollectionDefinition("SettingsFiles")]
    public class SettingsFilesCollection
    {
    }

    // PaperSize.GetAllSizes reads the screen size from WPF, which Mono does not have.
    public sealed class WpfFactAttribute : FactAttribute
    {
        public WpfFactAttribute()
        {
            try
            {
                Assembly.Load("PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
            }
            catch (Exception)
            {
                Skip = "needs WPF (PresentationFramework)";
            }
        }
    }

    [Collection("SettingsFiles")]
    public class PreferenceStoreTests
    {
        [Fact]
        public void CustomSizeComesBackFromTheStoreAsPaperSizeWroteIt()
        {
            // The store half of SaveCustomSize: the size's own ToDictionary, written with SetArrayList.
            PaperSize size = new PaperSize(10.0, 20.0, TriLevelMode.Value1, 200, true, "Banner");
            object entry = typeof(PaperSize).GetMethod("ToDictionary", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(size, null);
            PreferenceStore.SetArrayList(AppConstants.CustomSizesSettingKey, new ArrayList { entry });

            PaperSize saved = PaperSize.GetCustomSizes().Cast<PaperSize>().Single();
            Assert.Equal("Banner (10 X 20 cm)", saved.DisplayText);
            Assert.True(saved.OrientationMatters);
            Assert.Equal(200, saved.Resolution);
            // 10 cm at 200 dpi is 787.4 pixels, truncated.
            Assert.Equal(787, saved.WidthPixels);
            Assert.Equal(1574, saved.HeightPixels);
            Assert.Equal(10.0, PaperSize.FromPixels(saved.WidthPixels, TriLevelMode.Value1, 200), 1);
        }

        [WpfFact]
        public void SavedCustomSizeIsListedOnceAmongAllSizes()
        {
            PreferenceStore.Remove(AppConstants.CustomSizesSettingKey);
            PaperSize.SaveCustomSize(new PaperSize(10.0, 20.0, TriLevelMode.Value1, 200, false, "Banner"));
            // 3000 x 2400 pixels at 300 dpi is the 8 X 10 print turned sideways: not saved again.
            PaperSize.SaveCustomSize(new PaperSize(3000.0, 2400.0, TriLevelMode.Value3, 300, false, ""));
            Assert.Equal("Banner (10 X 20 cm)", PaperSize.GetCustomSizes().Cast<PaperSize>().Single().DisplayText);
            Assert.Contains(PaperSize.GetAllSizes().Cast<PaperSize>(), s => s.DisplayText == "Banner (10 X 20 cm)");
        }

        [Fact]
        public void MissingOrCorruptFileGivesTheDefaults()
        {
            PreferenceStore.SetBool(AppConstants.GettingStartedHiddenKey, true);
            foreach (string content in new[] { null, "{not json", "null" })
            {
                File.Delete(PreferenceStore.GetFilePath());
                if (content != null)
                {
                    File.WriteAllText(PreferenceStore.GetFilePath(), content);
                }
                Assert.False(PreferenceStore.GetBool(AppConstants.GettingStartedHiddenKey));
                Assert.Equal(0, PreferenceStore.GetInt(AppConstants.SubscribePromptCountKey));
                Assert.Null(PreferenceStore.GetArrayList(AppConstants.CustomSizesSettingKey));
                Assert.Null(PreferenceStore.getValueMap(LicenseCheck.ResultCacheName));
                Assert.False(PreferenceStore.containsKey(LicenseCheck.PiracyTimeName));
            }
            // A setter still writes a whole new file over the corrupt one.
            PreferenceStore.SetBool(AppConstants.GettingStartedHiddenKey, true);
            Assert.True(PreferenceStore.GetBool(AppConstants.GettingStartedHiddenKey));
        }
    }
}
