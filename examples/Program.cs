// Short examples of the three libraries:
//   Examples.exe sharpen <input image> <output.png> <centre weight>
//   Examples.exe license <net_config.xml address> <application guid> <version>
//   Examples.exe catalog <working folder>
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Examples
{
    public static partial class Program
    {
        public static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "sharpen":
                    Bitmap bm = sharpen.ImSharpen.ChangePixelFormat(Image.FromFile(args[1]), PixelFormat.Format24bppRgb);
                    sharpen.ImSharpenPr.Sharpen(bm, int.Parse(args[3])).Save(args[2], ImageFormat.Png);
                    Console.WriteLine("Sharpened {0} into {1}", args[1], args[2]);
                    return 0;
                case "catalog":
                    return Catalog(args[1]);
                case "license":
                    return License(args[1], args[2], args[3]);
                default:
                    Console.Error.WriteLine("usage: Examples.exe sharpen <in> <out.png> <weight> | license <config url> <guid> <version> | catalog <folder>");
                    return 2;
            }
        }
    }
}
