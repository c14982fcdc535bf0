/*
 * Loads the image named by the first argument, copies its pixels into a colour grid, and saves two
 * PNG versions next to the source.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace CalmeFen.Example
{
    // Writes NAME.grey.png (8-bit grey) and NAME.half.png (half the width and height) beside the image.
    static class Example
    {
        static void Main(string[] args)
        {
            string path = args[0];
            // The full path fixes the output directory even for a bare file name, and only the
            // extension is dropped, so cat.jpg gives that folder's absolute path plus cat.
            string name = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), Path.GetFileNameWithoutExtension(path));

            using (var image = new Bitmap(path))
            {
                Color[,] grid = image.ToColorArray();

                using (var grey = grid.ToBitmap(PixelFormat.Format8bppIndexed))
                    grey.Save(name + ".grey.png", ImageFormat.Png);

                // Integer division truncates odd sizes: 5 by 3 gives 2 by 1.
                using (var half = image.Resize(new Size(image.Width / 2, image.Height / 2)))
                    half.Save(name + ".half.png", ImageFormat.Png);
            }

            Console.WriteLine("Wrote " + name + ".grey.png and " + name + ".half.png");
        }
    }
}
