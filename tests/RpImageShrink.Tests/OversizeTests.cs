/*
 * Tests of oversize marking: one fact expects rows listed in a ShrinkModel's Items to update their
 * flag as their size changes, and one theory calls CheckOversized directly on a row outside any
 * model, with a limit of 1200.
 */
using RpImageShrink;
using Xunit;

namespace RpImageShrink.Tests
{
    public class OversizeTests
    {
        [Fact]
        public void ModelMarksAnItemPastMaxPixelsWhileItIsListed()
        {
            ShrinkModel model = new ShrinkModel { MaxPixels = 1000 };
            ItemRow wide = new ItemRow(model.MaxPixels);
            ItemRow tall = new ItemRow(model.MaxPixels);
            model.Items.Add(wide);
            model.Items.Add(tall);

            // A side equal to MaxPixels is expected not to count; only 1001 and above marks the
            // row, for width and height alike.
            wide.Width = 1000;
            tall.Height = 1000;
            Assert.False(wide.Isoversized);
            Assert.False(tall.Isoversized);

            wide.Width = 1001;
            tall.Height = 1001;
            Assert.True(wide.Isoversized);
            Assert.True(tall.Isoversized);

            // A row added and then removed is expected to stop reacting, so a width of 5000 leaves
            // it unmarked once it has left Items.
            ItemRow removed = new ItemRow(model.MaxPixels);
            model.Items.Add(removed);
            model.Items.Remove(removed);
            removed.Width = 5000;
            Assert.False(removed.Isoversized);
        }

        /// <summary>
        /// With a limit of 1200, 1600 by 900 should be oversized and landscape, while 800 by 1200
        /// is neither oversized, the height only equalling the limit, nor landscape.
        /// </summary>
        [Theory]
        [InlineData(1600, 900, true, false)]
        [InlineData(800, 1200, false, true)]
        public void CheckOversizedTellsOversizeAndOrientation(int width, int height, bool oversized, bool portrait)
        {
            // The row belongs to no model, so the assertions depend on the explicit CheckOversized
            // call.
            ItemRow row = new ItemRow(1200) { Width = width, Height = height };

            row.CheckOversized();

            Assert.Equal(oversized, row.Isoversized);
            Assert.Equal(portrait, row.Isportrait);
        }
    }
}
