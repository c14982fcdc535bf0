/*
 * Converts between GDI+ bitmaps and two-dimensional Color arrays indexed [x, y], and scales
 * bitmaps to a new size. Both converters lock the whole pixel area and walk the raw bytes row by
 * row, skipping each row's padding. They handle pixels of 4, 3 or 1 bytes and throw
 * FormatException for any other size. A grey level written into an indexed bitmap is read back
 * through that bitmap's grey palette.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace CalmeFen
{
    public static class Program
    {
        /// <summary>
        /// The first array dimension becomes the width and the second the height. The caller owns
        /// the returned bitmap and must dispose it.
        /// </summary>
        public unsafe static Bitmap ToBitmap(this Color[,] cls, PixelFormat format = PixelFormat.Format32bppArgb)
        {
            // These are declared outside the try so the catch and finally blocks can release them.
            Bitmap bitmap = null;
            BitmapData bitmapData = null;

            try
            {
                int width = cls.GetLength(0);
                int height = cls.GetLength(1);

                // An indexed format gets a bitmap of its own with a palette whose entry i is grey i,
                // so the written grey levels need no conversion. Any other format is created as
                // 32bpp ARGB, and locking it in that format lets GDI+ convert the written buffer
                // back when it is unlocked.
                bool indexed = (format & PixelFormat.Indexed) != 0;
                bitmap = new Bitmap(width, height, indexed ? format : PixelFormat.Format32bppArgb);

                if (indexed)
                {
                    ColorPalette palette = bitmap.Palette;
                    for (int i = 0; i < palette.Entries.Length; i++)
                        palette.Entries[i] = Color.FromArgb(i, i, i);
                    bitmap.Palette = palette;
                }

                // The lock uses the requested format, which need not match the bitmap's own
                // format, so the written bytes follow the requested layout.
                bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);

                byte* ptrTarget = (byte*)(void*)bitmapData.Scan0;

                // For example, 32bpp gives 4, 24bpp gives 3 and 8bpp gives 1. A 16bpp format gives
                // 2 and reaches the default case.
                int Bpp = (int)Image.GetPixelFormatSize(format) / 8; // Bytes per pixel

                // GDI+ pads each row to a multiple of 4 bytes. A width of 5 at 3 bytes per pixel
                // gives 15 bytes, a stride of 16 and a filler of 1.
                int filler = bitmapData.Stride - (width * Bpp);

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        switch (Bpp)
                        {
                            case 4:
                                // GDI+ keeps pixel bytes in memory in the order B, G, R, A, so
                                // offset 0 holds blue.
                                ptrTarget[3] = cls[x, y].A;
                                ptrTarget[2] = cls[x, y].R;
                                ptrTarget[1] = cls[x, y].G;
                                ptrTarget[0] = cls[x, y].B;
                                break;
                            case 3:
                                ptrTarget[2] = cls[x, y].R;
                                ptrTarget[1] = cls[x, y].G;
                                ptrTarget[0] = cls[x, y].B;
                                break;
                            case 1:
                                // The grey level is the integer mean. R 10, G 20 and B 31 give 61
                                // / 3 = 20.
                                ptrTarget[0] = (Byte)((cls[x, y].R + cls[x, y].G + cls[x, y].B) / 3);
                                break;
                            default:
                                throw new FormatException();
                        }

                        ptrTarget += Bpp;
                    }

                    // This skips the padding so the pointer reaches the first pixel of the next
                    // row.
                    ptrTarget += filler;
                }

                return bitmap;
            }
            catch (Exception ex)
            {
                // The caller gets no bitmap, so it is unlocked, if it was locked, and released here, and
                // the finally has nothing left to unlock.
                if (bitmap != null && bitmapData != null)
                    bitmap.UnlockBits(bitmapData);
                if (bitmap != null)
                    bitmap.Dispose();
                bitmap = null;
                throw ex;
            }
            finally
            {
                // On success this unlocks before the bitmap is handed back. After a failure the
                // catch has set bitmap to null, so nothing is unlocked twice.
                if (bitmap != null)
                    bitmap.UnlockBits(bitmapData);
            }
        }

        public unsafe static Color[,] ToColorArray(this Bitmap bmp)
        {
            Color[,] cls = null;
            BitmapData bitmapData = null;

            try
            {
                int width = bmp.Width;
                int height = bmp.Height;

                cls = new Color[width, height];
                // The bitmap is read in its own pixel format, so the byte size follows the source.
                bitmapData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);

                byte* ptrSource = (byte*)(void*)bitmapData.Scan0;

                int Bpp = (int)Image.GetPixelFormatSize(bmp.PixelFormat) / 8; // Bytes per pixel

                int filler = bitmapData.Stride - (width * Bpp);

                // An 8-bit bitmap holds indexes into its palette.
                Color[] palette = bmp.Palette.Entries;

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        switch (Bpp)
                        {
                            case 4:
                                // Unlike the 3-byte case, the alpha byte at offset 3 is kept.
                                cls[x, y] = Color.FromArgb(ptrSource[3], ptrSource[2], ptrSource[1], ptrSource[0]);
                                break;
                            case 3:
                                // The three-argument FromArgb sets alpha to 255.
                                cls[x, y] = Color.FromArgb(ptrSource[2], ptrSource[1], ptrSource[0]);
                                break;
                            case 1:
                                // The single byte is the index of the colour in the palette.
                                cls[x, y] = palette[ptrSource[0]];
                                break;
                            default:
                                throw new FormatException();
                        }

                        ptrSource += Bpp;
                    }

                    ptrSource += filler;
                }

                return cls;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // This unlocks only when the lock succeeded, whatever the outcome.
                if (bmp != null && bitmapData != null)
                    bmp.UnlockBits(bitmapData);
            }
        }

        public static Bitmap Resize(this Bitmap src, Size size)
        {
            // The new bitmap uses the default 32bpp ARGB format. The source is left undisposed.
            Bitmap wimg = new Bitmap(size.Width, size.Height);

            var gr = Graphics.FromImage(wimg);
            // The whole source is stretched to fill the target rectangle, so the aspect ratio
            // changes whenever the sizes differ in proportion.
            gr.DrawImage(src, new Rectangle(0, 0, size.Width, size.Height));
            gr.Dispose();

            return wimg;
        }
    }
}
