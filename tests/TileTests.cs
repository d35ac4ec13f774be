/*
 * Tests of the live tile setters. Each test sets a template type on the first active tile and
 * restarts the app so its tile data is built for that template. It then calls setters and reads
 * the tile's Data back. Setters for another template are expected to leave that template's static
 * data untouched. The template stays set on the shared tile between tests, so the cycle test puts
 * the flip template back.
 */
using System;
using System.Linq;
using Microsoft.Phone.Shell;
using WinPhoneRunnerAppComponent;
using Xunit;

namespace WinPhoneRunnerAppInterop.Tests
{
    public class TileTests
    {
        // the app started anew with its primary tile made from that template
        private static ICPPInterface StartWithTile(Type _template)
        {
            // The template is set before Restart, because the new app builds its tile data while
            // starting.
            ShellTile.ActiveTiles.First().Template = _template;
            return Phone.Restart();
        }

        private static T TileData<T>()
        {
            // T has no constraint, so the cast goes through object.
            return (T)(object)ShellTile.ActiveTiles.First().Data;
        }

        [Fact]
        public void FlipTileTakesCountTitleBackContentAndImages()
        {
            ICPPInterface app = StartWithTile(typeof(FlipTileData));
            app.SetTile_Common_Count(5);
            app.SetTile_Common_Title("Tennis");
            app.SetTile_Flip_BackContent("Play again");
            app.SetTile_Flip_FrontImage("front.png");
            // An iconic setter under a flip tile is expected to be ignored, which the last
            // assertion checks.
            app.SetTile_Iconic_WideContent("ignored", 0);
            FlipTileData data = TileData<FlipTileData>();
            Assert.Equal(5, data.Count);
            Assert.Equal("Tennis", data.Title);
            Assert.Equal("Play again", data.BackContent);
            // Image names are resolved under /Assets/, so "front.png" becomes the relative URI
            // "/Assets/front.png".
            Assert.Equal(new Uri("/Assets/front.png", UriKind.Relative), data.BackgroundImage);
            Assert.Null(MainPage.ms_IconicTileData.WideContent1);
        }

        [Fact]
        public void IconicTileTakesColourAndWideContentAndIgnoresFlipCalls()
        {
            ICPPInterface app = StartWithTile(typeof(IconicTileData));
            Assert.Equal(MainPage.TileType.Iconic, MainPage.ms_TileType);
            app.SetTile_Iconic_BackgroundColour(10, 20, 30);
            app.SetTile_Iconic_WideContent("second", 1);
            // With these indexes, "second" at 1 ends in WideContent2 and "first" at 7 ends in
            // WideContent1.
            app.SetTile_Iconic_WideContent("first", 7);
            app.SetTile_Flip_BackTitle("ignored");
            IconicTileData data = TileData<IconicTileData>();
            // Full opacity is added, so the colour reads as alpha 255 with red 10, green 20 and
            // blue 30.
            Assert.Equal(new byte[] { 255, 10, 20, 30 }, new byte[] { data.BackgroundColor.A, data.BackgroundColor.R, data.BackgroundColor.G, data.BackgroundColor.B });
            Assert.Equal("first", data.WideContent1);
            Assert.Equal("second", data.WideContent2);
            Assert.Null(MainPage.ms_FlipTileData.BackTitle);
        }

        [Fact]
        public void CycleTileTakesUpToNineImagesAndIgnoresAShortList()
        {
            ICPPInterface app = StartWithTile(typeof(CycleTileData));
            // Two names with a count of 2 fill the first two of nine slots. The other seven hold
            // empty relative URIs.
            app.SetTile_Cycle_CycleImages(new[] { "a.png", "b.png" }, 2);
            Uri[] images = TileData<CycleTileData>().CycleImages.ToArray();
            Assert.Equal(9, images.Length);
            Assert.Equal(new Uri("/Assets/b.png", UriKind.Relative), images[1]);
            Assert.Equal("", images[2].OriginalString);
            // A count of 3 with one name, and a count of 0, are both expected to leave the nine
            // images as they were.
            app.SetTile_Cycle_CycleImages(new[] { "c.png" }, 3);
            app.SetTile_Cycle_CycleImages(new[] { "c.png" }, 0);
            Assert.Equal(images, TileData<CycleTileData>().CycleImages);
            // The flip template is restored so later tests start from the default tile.
            ShellTile.ActiveTiles.First().Template = typeof(FlipTileData);
        }
    }
}
