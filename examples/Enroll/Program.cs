/*
 * Reads one or two image files given on the command line and, for each, converts it to grey,
 * passes its raw pixels and size to MKCoder.Coding, and stores the template it returns in an
 * MKMinutiae. With two files, it then passes both to MKAcquisition.Authentify and prints the
 * result with matchingScore.
 */
using System;
using ActiveMKit_Enroll;

namespace Enroll
{
    /// <summary>
    /// Codes each fingerprint image given into minutiae and, given two, says whether they match:
    /// Enroll A.bmp [B.bmp]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.Error.WriteLine("usage: Enroll A.bmp [B.bmp]");
                return 2;
            }

            MKMinutiae[] templates = new MKMinutiae[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                MKImage image = new MKImage();
                image.ReadFile(args[i], 0, 0, 0);
                image.Grayscale();

                object minutiae;
                short quality;
                // The status and quality are only printed, so the file is still stored and
                // compared whatever status comes back.
                short status = new MKCoder().Coding(image.get_raw_image(), image.sizeX, image.sizeY, out minutiae, out quality);
                // Coding returns the template as an object, and anything other than a byte array
                // prints as 0 bytes. SetRawData below still receives the object unchanged.
                byte[] template = minutiae as byte[];
                Console.WriteLine("{0}: status 0x{1:X4}, quality {2}, template {3} bytes",
                    args[i], status, quality, template == null ? 0 : template.Length);

                templates[i] = new MKMinutiae();
                templates[i].SetRawData(0, ref minutiae);
            }

            if (args.Length == 2)
            {
                MKAcquisition acquisition = new MKAcquisition();
                short match = acquisition.Authentify(templates[0], templates[1]);
                // Only a return of 1 prints as a match; any other value prints as no match.
                Console.WriteLine("Authentify: {0} ({1}), matchingScore {2}",
                    match, match == 1 ? "match" : "no match", acquisition.matchingScore);
            }
            return 0;
        }
    }
}
