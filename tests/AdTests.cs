/*
 * Drives the app's ad calls through the ICPPInterface it hands the runner, and checks the page's
 * element tree. Each created ad appears as a Grid holding an AdControl inside the
 * DrawingSurfaceBackground panel. One test creates, places, shows and hides an ad; the other
 * expects out-of-range slot indexes to change nothing.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Controls;
using WinPhoneRunnerAppComponent;
using Xunit;

namespace WinPhoneRunnerAppInterop.Tests
{
    public class AdTests
    {
        private static int AdCount()
        {
            // Counts the ad containers, one Grid per created ad, so a call that adds nothing
            // leaves the count as it was.
            return Phone.Find<Panel>("DrawingSurfaceBackground").Children.OfType<Grid>().Count();
        }

        [Fact]
        public void AdIsCreatedPlacedShownAndHidden()
        {
            ICPPInterface app = Phone.Restart();
            app.CreateAd("app", "unit", 1, 2);
            Phone.Idle();
            // Slot 2 is already taken, so this CreateAd must add nothing: the Single calls below
            // expect one container, still holding ad unit "unit".
            app.CreateAd("app", "other", 0, 2);
            Phone.Idle();
            Grid container = Phone.Find<Panel>("DrawingSurfaceBackground").Children.OfType<Grid>().Single();
            AdControl ad = (AdControl)container.Children.Single();
            Assert.Equal("unit", ad.AdUnitId);
            // Type 1 gives a 300 by 50 ad, and a new ad stays collapsed until EnableAd.
            Assert.Equal(300, ad.Width);
            Assert.Equal(50, ad.Height);
            Assert.Equal(Visibility.Collapsed, container.Visibility);

            app.EnableAd(1, 2, 30, 40, 1, 2);
            Phone.Idle();
            Matrix matrix = ((MatrixTransform)ad.RenderTransform).Matrix;
            // With rotation modifier 1, EnableAd(1, 2, 30, 40, 1, 2) gives a quarter-turn matrix
            // (M12 1, M21 -1) offset to 180, 65, while the getters keep the original position 1,
            // 2.
            Assert.Equal(new double[] { 0, 1, -1, 0, 180, 65 }, new double[] { matrix.M11, matrix.M12, matrix.M21, matrix.M22, matrix.OffsetX, matrix.OffsetY });
            Assert.Equal(Visibility.Visible, container.Visibility);
            Assert.True(app.IsAdVisible(2));
            Assert.Equal(new[] { 1, 2, 300, 50, 5 }, new[] { app.GetAdOrigPosX(2), app.GetAdOrigPosY(2), app.GetAdWidth(2), app.GetAdHeight(2), app.GetMaxAds() });

            app.SetAdVisible(2, false);
            Phone.Idle();
            Assert.Equal(Visibility.Collapsed, container.Visibility);
            Assert.False(app.IsAdVisible(2));

            app.SetAdVisible(2, true);
            // Turning the page collapses the ad, even though SetAdVisible has just shown it.
            Phone.Ui(() => Phone.Page.ChangeOrientation(PageOrientation.LandscapeLeft));
            Assert.Equal(Visibility.Collapsed, container.Visibility);
        }

        [Fact]
        public void IndexOutsideTheSlotsChangesNothing()
        {
            ICPPInterface app = Phone.Start();
            int before = AdCount();
            // GetMaxAds answers 5, so the slots run from 0 to 4; index 5 and index -1 must be
            // ignored, and the getters answer false or 0 for them.
            app.CreateAd("app", "unit", 0, 5);
            app.CreateAd("app", "unit", 0, -1);
            app.EnableAd(1, 2, 3, 4, 0, 5);
            app.SetAdVisible(-1, true);
            Phone.Idle();
            Assert.Equal(before, AdCount());
            Assert.False(app.IsAdVisible(5));
            Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { app.GetAdOrigPosX(-1), app.GetAdOrigPosY(5), app.GetAdWidth(5), app.GetAdHeight(-1) });
        }
    }
}
