/*
 * Checks the grid and bitmap extension methods against a fixed 3 by 2 grid. It covers round trips
 * at 32 and 24 bits, grey conversion at 8 bits, palette lookup, rejection of formats under eight
 * bits, and resizing. Grids are indexed [x, y], so the first dimension is the width.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Xunit;

namespace CalmeFen.Tests
{
    public class ProgramTests
    {
        // 3 wide and 2 high: 24-bit and 8-bit rows of 3 pixels need stride filler.
        static Color[,] Grid()
        {
            // Each inner brace is one x column holding y = 0 and y = 1, so this reads like 3 rows
            // but is 3 wide and 2 high. The mixed alphas (0, 64, 128, 200) expose any lost alpha.
            return new Color[3, 2]
            {
                { Color.FromArgb(255, 10, 20, 33), Color.FromArgb(128, 200, 100, 50) },
                { Color.FromArgb(64, 1, 2, 3), Color.FromArgb(255, 255, 255, 255) },
                { Color.FromArgb(0, 90, 80, 70), Color.FromArgb(200, 0, 0, 255) },
            };
        }

        /// <summary>
        /// Compares through ToArgb because Color equality also weighs named-colour state, and
        /// GetPixel returns unnamed colours. Taking a function lets one loop check a Bitmap or a
        /// read-back array.
        /// </summary>
        static void AssertPixels(Color[,] expected, Func<int, int, Color> actual)
        {
            for (int y = 0; y < expected.GetLength(1); y++)
                for (int x = 0; x < expected.GetLength(0); x++)
                    Assert.Equal(expected[x, y].ToArgb(), actual(x, y).ToArgb());
        }

        static Color[,] Map(Color[,] grid, Func<Color, Color> map)
        {
            var result = new Color[grid.GetLength(0), grid.GetLength(1)];
            for (int y = 0; y < grid.GetLength(1); y++)
                for (int x = 0; x < grid.GetLength(0); x++)
                    result[x, y] = map(grid[x, y]);
            return result;
        }

        /// <summary>
        /// Keeps RGB and forces alpha to 255, which is what a 24-bit format without an alpha
        /// channel can hold.
        /// </summary>
        static Color Opaque(Color c) => Color.FromArgb(255, c);

        [Fact]
        public void ToBitmap_Default_KeepsEveryColourAndAlpha()
        {
            using (var bmp = Grid().ToBitmap())
            {
                Assert.Equal(new Size(3, 2), bmp.Size);
                Assert.Equal(PixelFormat.Format32bppArgb, bmp.PixelFormat);
                AssertPixels(Grid(), bmp.GetPixel);
            }
        }

        [Fact]
        public void ToBitmap_24bpp_KeepsRgbOpaque()
        {
            using (var bmp = Grid().ToBitmap(PixelFormat.Format24bppRgb))
                AssertPixels(Map(Grid(), Opaque), bmp.GetPixel);
        }

        [Fact]
        public void ToBitmap_8bpp_GivesGreyAtTruncatedMean()
        {
            using (var bmp = Grid().ToBitmap(PixelFormat.Format8bppIndexed))
            {
                // The mean truncates: (200 + 100 + 50) / 3 = 116.67 becomes 116. Alpha is dropped,
                // so every expected grey is opaque.
                var grey = Map(Grid(), c => { int g = (c.R + c.G + c.B) / 3; return Color.FromArgb(g, g, g); });
                Assert.Equal(Color.FromArgb(21, 21, 21), grey[0, 0]);
                AssertPixels(grey, bmp.GetPixel);
                // Reading back through ToColorArray must yield the same greys, testing the 8-bit
                // read path as well as the write.
                var read = bmp.ToColorArray();
                AssertPixels(grey, (x, y) => read[x, y]);
            }
        }

        [Fact]
        public void ToBitmap_UnderEightBits_ThrowsFormatException()
        {
            Assert.Throws<FormatException>(() => Grid().ToBitmap(PixelFormat.Format4bppIndexed));
        }

        [Theory]
        [InlineData(PixelFormat.Format32bppArgb)]
        [InlineData(PixelFormat.Format24bppRgb)]
        public void ToColorArray_ReadsBitmapIntoGrid(PixelFormat format)
        {
            var grid = Grid();
            using (var bmp = new Bitmap(3, 2, format))
            {
                for (int y = 0; y < 2; y++)
                    for (int x = 0; x < 3; x++)
                        bmp.SetPixel(x, y, grid[x, y]);

                var read = bmp.ToColorArray();
                AssertPixels(format == PixelFormat.Format24bppRgb ? Map(grid, Opaque) : grid, (x, y) => read[x, y]);
            }
        }

        [Fact]
        public void ToColorArray_8bpp_ReadsColourFromPalette()
        {
            using (var bmp = Grid().ToBitmap(PixelFormat.Format8bppIndexed))
            {
                ColorPalette palette = bmp.Palette;
                // Index 21 is the entry pixel (0, 0) uses, per the grey check above. Turning it
                // red shows reads resolve indices through the palette. The Palette getter returns
                // a copy, so the edit must be assigned back.
                palette.Entries[21] = Color.Red;
                bmp.Palette = palette;
                Assert.Equal(Color.Red.ToArgb(), bmp.ToColorArray()[0, 0].ToArgb());
            }
        }

        [Fact]
        public void ToColorArray_1bpp_ThrowsFormatException()
        {
            using (var bmp = new Bitmap(3, 2, PixelFormat.Format1bppIndexed))
                Assert.Throws<FormatException>(() => bmp.ToColorArray());
        }

        [Fact]
        public void Resize_ScalesToNewSizeAndLeavesSource()
        {
            // Left half red, right half blue. After halving, the split falls between x = 1 and x =
            // 2, so those pixels must keep pure colours.
            var grid = new Color[8, 4];
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 8; x++)
                    grid[x, y] = x < 4 ? Color.Red : Color.Blue;

            using (var src = grid.ToBitmap())
            using (var half = src.Resize(new Size(4, 2)))
            {
                Assert.Equal(new Size(4, 2), half.Size);
                Assert.Equal(Color.Red.ToArgb(), half.GetPixel(1, 1).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), half.GetPixel(2, 1).ToArgb());
                // Resize must return a new bitmap and leave the source's size and pixels
                // unchanged.
                Assert.Equal(new Size(8, 4), src.Size);
                AssertPixels(grid, src.GetPixel);
            }
        }
    }
}
