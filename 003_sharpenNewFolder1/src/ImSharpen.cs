/*
 * Sharpens a bitmap by 3x3 convolution: Sharpen builds a kernel of -1 weights with a caller-chosen
 * centre weight and passes it to Convolve. Convolve unpacks a Format24bppRgb bitmap into three
 * width-by-height int arrays and weights each inner pixel's neighbours by the kernel. It divides
 * each sum by the kernel total and packs the result back through RgbArraysToImage, which clamps
 * every channel to 0..255. ChangePixelFormat can redraw other images into Format24bppRgb first,
 * because the array conversion reads no other format.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace sharpen.NewFolder1
{
    class test1
    {
    }
}

namespace sharpen
{
    public class ImSharpenPr
    {
        public static System.Drawing.Bitmap Sharpen(System.Drawing.Bitmap bm, int ile)
        {
            int[,] kernel = { { -1, -1, -1 }, 
                              { -1,  0, -1 }, 
                              { -1, -1, -1 } };
            // The centre weight sets the divisor Convolve derives: the eight -1 entries sum to -8,
            // so ile 9 gives divisor 1, ile 10 gives 2, and ile 8 gives 0, which Convolve replaces
            // with 1.
            kernel[1, 1] = ile;
            return ImSharpen.Convolve(kernel, bm);
        }
    }
    
    public class ImSharpen
    {
        public static Bitmap ChangePixelFormat(Image im, PixelFormat pf)
        {
            Bitmap bm = new Bitmap(im);
            // Graphics.FromImage throws for indexed pixel formats, so such targets land in the
            // catch, which frees both bitmaps and returns null; callers must check for null.
            Bitmap res = new Bitmap(bm.Size.Width, bm.Size.Height, pf);
            Graphics gr;
            try
            {
                gr = Graphics.FromImage(res);
            }
            catch
            {
                bm.Dispose();
                res.Dispose();
                MessageBox.Show("Conversion from " + im.PixelFormat.ToString() + " to " + pf.ToString() + " is not supported.");
                return null;
            }
            gr.DrawImage(bm, new Point(0, 0));
            gr.Dispose();
            bm.Dispose();
            return res;
        }

        // Extern RGB representation into internal arrays
        public static void RgbImageToArrays(Bitmap bm, out int[,] r, out int[,] g, out int[,] b)
        {
            int i, j;
            r = new int[bm.Width, bm.Height];
            g = new int[bm.Width, bm.Height];
            b = new int[bm.Width, bm.Height];

            // On a wrong format the caller still gets correctly sized arrays, but every value in
            // them is zero.
            if (bm.PixelFormat != PixelFormat.Format24bppRgb)
            {
                MessageBox.Show("Cannot convert image to array - wrong format."); return;
            }

            BitmapData bmd = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height),
                              ImageLockMode.ReadOnly,
                              bm.PixelFormat);
            // Stride can exceed Width*3 because rows are padded, so the buffer covers whole rows
            // and positions are computed from Stride, not from Width.
            int nb = bmd.Stride * bmd.Height;
            byte[] bytes = new byte[nb];
            IntPtr scan = bmd.Scan0;
            Marshal.Copy(scan, bytes, 0, nb);

            bm.UnlockBits(bmd);

            for (i = 0; i < bm.Width; i++) for (j = 0; j < bm.Height; j++)
                {
                    // A 24bpp pixel is stored blue, green, red; for example, pixel (2,1) with
                    // stride 12 starts at byte 2*3 + 1*12 = 18.
                    int pos = i * 3 + j * bmd.Stride;
                    b[i, j] = bytes[pos + 0];
                    g[i, j] = bytes[pos + 1];
                    r[i, j] = bytes[pos + 2];
                }
        }

        // Extern RGB representation of monochromatic image into internal array
        public static void MonoImageToArray(Bitmap bm, out int[,] px)
        {
            int[,] r, g, b;
            RgbImageToArrays(bm, out r, out g, out b);
            int xs = r.GetLength(0), ys = r.GetLength(1);
            px = new int[xs, ys];

            for (int i = 0; i < xs; i++) for (int j = 0; j < ys; j++)
                    px[i, j] = (r[i, j] + g[i, j] + b[i, j]) / 3;
        }

        // Internal representation into extern RGB representation
        public static void RgbArraysToImage(int[,] r, int[,] g, int[,] b, out Bitmap bm)
        {
            int i, j;
            bm = new Bitmap(r.GetLength(0), r.GetLength(1), PixelFormat.Format24bppRgb);
            BitmapData bmd = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height),
                              ImageLockMode.WriteOnly,
                              bm.PixelFormat);

            int nb = bmd.Stride * bmd.Height;
            byte[] bytes = new byte[nb];

            int v;

            for (i = 0; i < bm.Width; i++) for (j = 0; j < bm.Height; j++)
                {
                    int pos = i * 3 + j * bmd.Stride;
                    v = b[i, j];
                    // Convolution sums can fall below 0 or exceed 255, so each channel is clamped
                    // before the byte cast instead of wrapping.
                    if (v < 0) v = 0;
                    if (v > 255) v = 255;
                    bytes[pos + 0] = (byte)v;

                    v = g[i, j];
                    if (v < 0) v = 0;
                    if (v > 255) v = 255;
                    bytes[pos + 1] = (byte)v;

                    v = r[i, j];
                    if (v < 0) v = 0;
                    if (v > 255) v = 255;
                    bytes[pos + 2] = (byte)v;
                }
            IntPtr scan = bmd.Scan0;
            Marshal.Copy(bytes, 0, scan, nb);
            bm.UnlockBits(bmd);
        }

        // Internal array representation of monochromatic image into extern RGB representation
        public static void MonoArrayToImage(int[,] px, out Bitmap bm)
        {
            // Passing one array as all three channels writes equal R, G and B, giving a grey
            // image.
            RgbArraysToImage(px, px, px, out bm);
        }

        // Convolve with a kernel
        public static Bitmap Convolve(int[,] kernel, Bitmap bm)
        {
            int[,] rin, gin, bin, r, g, b;
            // The kernel is read as square, with h as its radius: size 3 gives h = 1.
            int size = kernel.GetLength(0);
            int h = size / 2;
            int divisor = 0;
            int i, j, k, l;

            for (i = 0; i < size; i++) for (j = 0; j < size; j++) divisor += kernel[j, i];
            // A zero-sum kernel would divide by zero, so it is left undivided.
            if (divisor == 0) divisor = 1;

            RgbImageToArrays(bm, out rin, out gin, out bin);
            r = new int[bm.Width, bm.Height];
            g = new int[bm.Width, bm.Height];
            b = new int[bm.Width, bm.Height];

            // Pixels within h of an edge are never visited and stay 0, leaving a black border; a
            // bitmap narrower or shorter than the kernel comes out all black.
            for (i = h; i < bm.Width - h; i++) for (j = h; j < bm.Height - h; j++)
                {
                    for (k = -h; k <= h; k++) for (l = -h; l <= h; l++)
                        {
                            // The kernel's first index is the vertical offset l and its second the
                            // horizontal offset k, matching how the literal is written row by row.
                            r[i, j] += (kernel[h + l, h + k] * rin[i + k, j + l]);
                            g[i, j] += (kernel[h + l, h + k] * gin[i + k, j + l]);
                            b[i, j] += (kernel[h + l, h + k] * bin[i + k, j + l]);
                        }
                    // Integer division truncates toward zero; negative results are clamped to 0
                    // later by RgbArraysToImage.
                    r[i, j] /= divisor;
                    g[i, j] /= divisor;
                    b[i, j] /= divisor;
                }
            Bitmap res;
            RgbArraysToImage(r, g, b, out res);
            return res;
        }
    }
}
