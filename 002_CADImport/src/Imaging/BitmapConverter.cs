/*
 * Converts a Bitmap into a 1, 4 or 8 bit indexed copy. It reads each source pixel with GetPixel
 * and writes packed palette indices into the locked pixel memory of a new bitmap. The 1 bit path
 * applies a brightness threshold. The 4 bit path picks the nearest entry of the new bitmap's own
 * palette, measured by the largest channel difference. The 8 bit path first looks the color up in
 * a table built around each palette entry and otherwise falls back to a grid of colors stepped by
 * 51. Both the 8 bit palette and that table are built lazily into static fields on first use and
 * reused by later calls.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Imaging
{
    internal class BitmapConverter
    {
        /// <summary>
        /// Compared with Color.Equals in GetColorIndex, so only a pixel with exactly these ARGB
        /// values takes the white shortcut.
        /// </summary>
        private static readonly System.Drawing.Color WhiteColor = System.Drawing.Color.FromArgb(255, 255, 255, 255);
        private static readonly Color BlackColor = Color.FromArgb(255, 0, 0, 0);

        /// <summary>
        /// For the three indexed formats this returns a new bitmap; for any other format it returns
        /// the same instance unchanged, so the result alone does not show whether a new object was
        /// created.
        /// </summary>
        internal static Bitmap ConvertBitmap(Bitmap i, PixelFormat j)
        {
            switch (j)
            {
                case PixelFormat.Format1bppIndexed:
                    return ConvertTo1bpp(i);
                case PixelFormat.Format4bppIndexed:
                    return ConvertTo4bpp(i);
                case PixelFormat.Format8bppIndexed:
                    return ConvertTo8bpp(i);
                default:
                    return i;
            }
        }

        //
        // Functions for 1Bpp
        //
        private static Bitmap ConvertTo1bpp(Bitmap i)
        {
            // Create the target bitmap
            Bitmap j = new Bitmap(i.Width, i.Height, PixelFormat.Format1bppIndexed);

            // Lock all the pixels
            BitmapData k = j.LockBits(new Rectangle(0, 0, j.Width, j.Height), ImageLockMode.ReadWrite, PixelFormat.Format1bppIndexed);
            // Stride is the padded byte length of one row, so row y starts at Scan0 + y * stride
            // rather than at y * width / 8.
            int l = k.Stride;
            // Scan0 is held as a plain integer so SetPixel1bpp can add byte offsets to it.
            Int64 n = k.Scan0.ToInt64();
            
            for (int o = 0; o < i.Height; o++)
            {
                for (int p = 0; p < i.Width; p++)
                {
                    // A new 1bpp bitmap starts with every bit cleared, so only pixels brighter
                    // than 0.5 need a write and darker pixels keep index 0.
                    float r = i.GetPixel(p, o).GetBrightness();
                    if (r > 0.5f)
                    {
                        SetPixel1bpp(p, o, k, true, l, n);
                    }
                }
            }
            // Unlocking commits the bits written through the raw pointer to the bitmap before it
            // is returned.
            j.UnlockBits(k);
            return j;
        }

        private static void SetPixel1bpp(int i, int j, BitmapData k, bool l, int m, Int64 n)
        {
            // Eight pixels share a byte, with the leftmost pixel in the highest bit. For x = 10, y
            // = 2 and stride 4, the offset is 2 * 4 + (10 >> 3) = 9 and the mask is 0x80 >> 2 =
            // 0x20.
            int o = (j * m) + (i >> 3);
            byte p = (byte)(0x80 >> (i & 0x7));
            IntPtr r = new IntPtr(n + o);
            // The byte is read first because it also holds seven neighbouring pixels that must be
            // kept.
            byte q = System.Runtime.InteropServices.Marshal.ReadByte(r);
            if (l == true)
            {
                q = (byte)(q | p);
            }
            else
            {
                // p ^ 0xff inverts the mask, so the AND clears only this pixel's bit.
                q = (byte)(q & (p ^ 0xff));
            }

            System.Runtime.InteropServices.Marshal.WriteByte(r, q);
        }

        //
        // Functions for 4Bpp
        //
        public static Bitmap ConvertTo4bppFormat(Bitmap image)
        {
            int width = image.Width;
            int height = image.Height;

            //adjust width
            if (((width % 2) != 0))
            {
                width --;
            }

            // Create the target bitmap
            Bitmap i = new Bitmap(width, height, PixelFormat.Format4bppIndexed);
            // No palette is assigned, so the indices refer to the default palette that the new
            // 4bpp bitmap already carries.
            BitmapData k = i.LockBits(new Rectangle(0, 0, i.Width, i.Height), ImageLockMode.ReadWrite, i.PixelFormat);

            byte high_pixel = 0;
            
            int x = 0;
            int y = 0;

            int srcStride = k.Stride;
            bool pair = false;
            // The buffer covers whole padded rows and is copied in one block at the end, so
            // padding bytes are written as zero.
            int data_size = height * srcStride;
            byte[] data = new byte[data_size];
            for (y = 0; y < height; y++)
            {
                for (x = 0; x < (width); x++)
                {
                    Color c = image.GetPixel(x, y);
                    byte index = GetColorIndex(i.Palette, c);

                    // The first pixel of a pair is held in high_pixel. On the second pixel x is
                    // odd and x / 2 names the shared byte: indices 3 then 10 at x = 0 and 1 store
                    // 0x3A in byte 0. Because the width is even, pair is false again at the start
                    // of each row.
                    if (pair==false)
                    {
                        high_pixel = index;
                        pair = true;
                    }
                    else
                    {
                        data[(x / 2) + (y * srcStride)] = (byte)((high_pixel << 4) + index);
                        pair = false;
                    }
                }
            }

            System.Runtime.InteropServices.Marshal.Copy(data, 0, k.Scan0, data_size);
            i.UnlockBits(k);

            return i;
        }

        /// <summary>
        /// White and black return 15 and 0 directly. Any other color scans every palette entry and
        /// keeps the first one with the strictly smallest distance. Result starts at 255, so if no
        /// entry comes closer than 255 the default index 15 is returned.
        /// </summary>
        private static byte GetColorIndex(ColorPalette palette, Color color)
        {
            byte Result = 255;
            byte index = 15;

            if (color.Equals(WhiteColor))
            {
                return 15;
            }
            if (color.Equals(BlackColor))
            {
                return 0;
            }
            for (byte i = 0; i<palette.Entries.Length; i++)
            {
                byte test = GetColorDistance(color, palette.Entries[i]);
                if (test<Result)
                {
                    Result = test;
                    index = i;
                }
            }

            return index;
        }

        /// <summary>
        /// Distance is the largest absolute channel difference, and alpha is ignored. For example,
        /// (10,200,30) against (0,180,60) gives differences 10, 20 and 30, so the distance is 30.
        /// </summary>
        private static byte GetColorDistance(Color color1, Color color2)
        { 
            // Take the largest difference of the color components
            byte res_b = Convert.ToByte(Math.Abs((short)(color1.B-color2.B)));
            byte res_g = Convert.ToByte(Math.Abs((short)(color1.G-color2.G)));
            byte res_r = Convert.ToByte(Math.Abs((short)(color1.R-color2.R)));
            return Math.Max(res_r,Math.Max(res_b,res_g));
        }

        private static Bitmap ConvertTo4bpp(Bitmap i)
        {
            return ConvertTo4bppFormat(i);
        }

        //
        // Functions for 8Bpp
        //
        private static Bitmap ConvertTo8bpp(Bitmap i)
        {
            int width = i.Width;
            int height = i.Height;

            // Create the target bitmap
            Bitmap j = new Bitmap(width, height, PixelFormat.Format8bppIndexed);

            // Lock all the pixels
            BitmapData k = j.LockBits(new Rectangle(0, 0, i.Width, i.Height), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
            int l = k.Stride;
            // The cached palette is assigned so the written indices match the entries
            // PalettenFarben was built from.
            j.Palette = Color8bppPalette;

            // Map the websafe colors to their palette entries
            System.Collections.Hashtable indexedcolors = new System.Collections.Hashtable();
            // Six steps per channel (0, 51, ..., 255) give 216 grid colors, numbered 40 through
            // 255, which ends exactly at the top of the byte range.
            byte index = 40;
            Color color;

            // Loop through all possible websafe colors
            for (int red = 0; red <= 255; red = red + 51)
            {
                for (int blue = 0; blue <= 255; blue = blue + 51)
                {
                    for (int green = 0; green <= 255; green = green + 51)
                    {
                        indexedcolors[Color.FromArgb(red, green, blue)] = index++;        
                    }
                }
            }

            int data_size = height * l;
            byte[] data = new byte[data_size];
            // Pixels are visited column by column, but the offset y * stride + x places each byte
            // by row, so the visiting order does not change the output.
            for (int x = 0; x<width; x++)
            {
                for (int y = 0; y<height; y++)
                {
                    color = i.GetPixel(x, y);
                    int pixel_index = (y * l) + x;
                    // Colors close to a palette entry take that entry's index; every other color
                    // is rounded to a grid color, which is always a key of indexedcolors.
                    if (PalettenFarben.ContainsKey(color))
                    {
                        data[pixel_index] = (byte)(PalettenFarben[color]);
                    }
                    else 
                    {
                        data[pixel_index] = (byte)indexedcolors[GetClosestWebsafeColor(color)];
                    }
                }
            }

            IntPtr result = k.Scan0;
            System.Runtime.InteropServices.Marshal.Copy(data, 0, result, data_size);

            j.UnlockBits(k);

            return j;
        }

        //
        // This function returns the websafe color closest to
        // the specified color
        //
        private Color Closestcolor(Color color)
        {
            // Round the specified color down
            // to a multiple of 51
            return Color.FromArgb(color.R - (color.R % 51),
                                  color.B - (color.B % 51),
                                  color.G - (color.G % 51));
        }

        /// <summary>
        /// Each channel is rounded down to a multiple of 51 after adding diff. With diff 0, a
        /// channel value of 130 becomes 130 - 130 % 51 = 102.
        /// </summary>
        private static Color GetClosestWebsafeColor(Color color, int diff = 0)
        {
            // Round the specified color down
            // to a multiple of 51
            int r = color.R + diff - (color.R + diff) % 51;
            int g = color.G + diff - (color.G + diff) % 51;
            int b = color.B + diff - (color.B + diff) % 51;
            return Color.FromArgb(r, b, g);
        }

        private static System.Collections.Hashtable paletteColors;
        private static ColorPalette palette8bpp;
        /// <summary>
        /// Built once. For each entry of the 8bpp palette, every color in a cube of up to ten
        /// values per channel, starting five below the entry and clamped at 0, maps to that entry's
        /// index; red 128 covers 123 through 132. Existing keys are never overwritten, so where
        /// cubes overlap the earlier palette entry keeps the color.
        /// </summary>
        private static System.Collections.Hashtable PalettenFarben
        {
            get
            {
                if (paletteColors == null)
                {
                    paletteColors = new System.Collections.Hashtable();

                    int upper, upperG, upperB, lower, lowerG, lowerB;
                    Color color;
                    ColorPalette pal = Color8bppPalette;

                    for (int x = 0; x < pal.Entries.Length; x++)
                    {
                        color = pal.Entries[x];
                        lower = Math.Max(color.R - 5, 0);
                        lowerG = Math.Max(color.G - 5, 0);
                        lowerB = Math.Max(color.B - 5, 0);
                        upper = Math.Min(lower + 10, 255);
                        upperG = Math.Min(lowerG + 10, 255);
                        upperB = Math.Min(lowerB + 10, 255);
                        for (int r = lower; r < upper; r++)
                        {
                            for (int g = lowerG; g < upperG; g++)
                            {
                                for (int b = lowerB; b < upperB; b++)
                                {
                                    if (!paletteColors.ContainsKey(Color.FromArgb(r, g, b)))
                                    {
                                        paletteColors[Color.FromArgb(r, g, b)] = (byte)x;
                                    }
                                }
                            }
                        }
                    }
                }
                return paletteColors;
            }
        }

        /// <summary>
        /// The default palette of a freshly created 1x1 8bpp bitmap is read once and cached for all
        /// later conversions.
        /// </summary>
        private static ColorPalette Color8bppPalette
        {
            get
            {
                if (palette8bpp == null)
                {
                    Bitmap dummy8bpp = new Bitmap(1, 1, PixelFormat.Format8bppIndexed);
                    palette8bpp = dummy8bpp.Palette;
                }
                return palette8bpp;
            }
        }
    }
}
