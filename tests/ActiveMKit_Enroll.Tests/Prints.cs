using System;

namespace ActiveMKit_Enroll.Tests
{
    /// <summary>
    /// Synthetic fingerprints: ridges whose phase carries spiral terms, each one a real ridge ending
    /// or bifurcation. A capture of the same finger may be shifted and turned on the sensor.
    /// </summary>
    internal static class Prints
    {
        public const int Width = 320, Height = 360;

        public static byte[] Capture(int finger, double shiftX = 0, double shiftY = 0, double turnDegrees = 0)
        {
            Random random = new Random(finger);
            int count = 24;
            double[] sx = new double[count], sy = new double[count], sign = new double[count];
            for (int k = 0; k < count; k++)
            {
                sx[k] = random.Next(-110, 110);
                sy[k] = random.Next(-130, 130);
                sign[k] = random.Next(2) * 2 - 1;
            }
            double direction = random.NextDouble() * Math.PI, bend = 0.0004 + random.NextDouble() * 0.0004, period = 8.5 + random.NextDouble();
            double turn = turnDegrees * Math.PI / 180, cos = Math.Cos(turn), sin = Math.Sin(turn);
            byte[] image = new byte[Width * Height];
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                {
                    // The finger's own coordinates of this pixel, centred on the print.
                    double ix = x - Width / 2.0 - shiftX, iy = y - Height / 2.0 - shiftY;
                    double fx = ix * cos + iy * sin, fy = -ix * sin + iy * cos;
                    double value = 255;
                    if (fx * fx / (135.0 * 135) + fy * fy / (160.0 * 160) < 1)
                    {
                        double phase = 2 * Math.PI / period * (fx * Math.Cos(direction) + fy * Math.Sin(direction)) + bend * (fx * fx - fy * fy);
                        for (int k = 0; k < count; k++)
                            phase += sign[k] * Math.Atan2(fy - sy[k], fx - sx[k]);
                        value = 140 + 100 * Math.Cos(phase);
                    }
                    image[y * Width + x] = (byte)Math.Max(0, Math.Min(255, value));
                }
            return image;
        }

        /// <summary>A template coded from a capture by MKCoder.</summary>
        public static byte[] Template(int finger, double shiftX = 0, double shiftY = 0, double turnDegrees = 0)
        {
            object minutiae;
            short quality;
            new MKCoder().Coding(Capture(finger, shiftX, shiftY, turnDegrees), Width, Height, out minutiae, out quality);
            return (byte[])minutiae;
        }

        public static MKMinutiae Minutiae(byte[] template)
        {
            MKMinutiae minutiae = new MKMinutiae();
            object data = template;
            minutiae.SetRawData(0, ref data);
            return minutiae;
        }

        /// <summary>A grey raw image saved as a BMP file by MKImage.</summary>
        public static string SaveBmp(byte[] raw, int width = Width, int height = Height)
        {
            string path = System.IO.Path.GetTempFileName();
            MKImage image = new MKImage();
            image.SetImage(0, width, height, 1, raw);
            image.SaveBmp(path);
            return path;
        }
    }
}
