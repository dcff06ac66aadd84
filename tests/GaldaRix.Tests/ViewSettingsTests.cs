/*
 * A new view settings object allows a 3D background. Switching its view type to a floor plan
 * disallows the background and resets Background3D from 2 to 0.
 */
using Xunit;

namespace GaldaRix.Tests
{
    public class ViewSettingsTests
    {
        [Fact]
        public void BackgroundAppliesToTheDefault3DViewAndNotToAPlan()
        {
            var settings = new GaldaRixViewSettings();
            Assert.True(settings.IsBackgroundApplicable);

            settings.Background3D = 2;
            settings.GaldarixViewType = GaldaRixViewType.FloorPlan;
            Assert.False(settings.IsBackgroundApplicable);
            Assert.Equal(0, settings.Background3D);
        }
    }
}
