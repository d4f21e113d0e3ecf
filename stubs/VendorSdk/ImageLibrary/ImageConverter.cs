// Stand-in for the vendor fingerprint SDK's image library (not the vendor's code): BMP and JPEG through
// System.Drawing, JPEG 2000 through opj_compress and opj_decompress (Debian's libopenjp2-tools).
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;

namespace Sagem.MorphoKit.ImageLibrary
{
    public static class ImageConverter
    {
        /// <summary>A BMP, a JPEG, a JP2 file or a bare JPEG 2000 codestream.</summary>
        public static void ConvertImageToBmp(byte[] data, out Bitmap bmp)
        {
            bool codestream = data.Length > 3 && data[0] == 0xFF && data[1] == 0x4F && data[2] == 0xFF && data[3] == 0x51;
            bool jp2 = data.Length > 7 && data[3] == 0x0C && data[4] == 'j' && data[5] == 'P' && data[6] == ' ' && data[7] == ' ';
            if (codestream || jp2)
                data = OpenJpeg("opj_decompress", data, codestream ? ".j2k" : ".jp2", ".bmp", "");
            bmp = new Bitmap(new MemoryStream(data));
        }

        /// <summary>Factor -1 is the encoder's default (lossless); 1 to 10000 the compression ratio.</summary>
        public static void ConvertBmpToJpeg2000(Bitmap bmp, int factor, out byte[] jp2)
        {
            bool grey = bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed;
            using (MemoryStream pnm = new MemoryStream())
            {
                byte[] header = System.Text.Encoding.ASCII.GetBytes((grey ? "P5\n" : "P6\n") + bmp.Width + " " + bmp.Height + "\n255\n");
                pnm.Write(header, 0, header.Length);
                for (int y = 0; y < bmp.Height; y++)
                    for (int x = 0; x < bmp.Width; x++)
                    {
                        Color c = bmp.GetPixel(x, y);
                        if (grey)
                            pnm.WriteByte(c.R);
                        else
                            pnm.Write(new[] { c.R, c.G, c.B }, 0, 3);
                    }
                // A small image takes fewer resolution levels than the encoder's default of 6.
                int levels = Math.Min(6, 1 + (int)Math.Log(Math.Min(bmp.Width, bmp.Height), 2));
                jp2 = OpenJpeg("opj_compress", pnm.ToArray(), grey ? ".pgm" : ".ppm", ".jp2", "-n " + levels + (factor > 0 ? " -r " + factor : ""));
            }
        }

        private static byte[] OpenJpeg(string tool, byte[] input, string inExtension, string outExtension, string options)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string inFile = Path.Combine(dir, "in" + inExtension), outFile = Path.Combine(dir, "out" + outExtension);
                File.WriteAllBytes(inFile, input);
                ProcessStartInfo start = new ProcessStartInfo(tool, "-i \"" + inFile + "\" -o \"" + outFile + "\" " + options)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                using (Process process = Process.Start(start))
                {
                    System.Threading.Tasks.Task<string> errors = process.StandardError.ReadToEndAsync();
                    process.StandardOutput.ReadToEnd();
                    errors.Wait();
                    process.WaitForExit();
                    if (process.ExitCode != 0 || !File.Exists(outFile))
                        throw new MorphoKitException((int)MKErrors.MK_BAD_PARAMETER);
                }
                return File.ReadAllBytes(outFile);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
