// Stand-in for the vendor fingerprint SDK's WSQ codec: NOT a WSQ codec. It keeps the WSQ start and
// end markers (FF A0, FF A1) around a frame of its own (FF A2, width, height, rate) and the pixels
// deflated, so that the image comes back exactly as it went in.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;

namespace Sagem.MorphoKit
{
    public interface IDecompressedImage
    {
        int Width { get; }
        int Height { get; }
        byte[] ImageBuffer { get; }
    }

    public class WSQ : IDisposable
    {
        private const int BadParameter = 3;
        private const int Header = 11;

        private class Decompressed : IDecompressedImage
        {
            public int Width { get; set; }
            public int Height { get; set; }
            public byte[] ImageBuffer { get; set; }
        }

        /// <summary>An 8-bit grey image, row by row.</summary>
        public byte[] Compress(byte[] raw, uint sizeX, uint sizeY, int rate)
        {
            if (raw == null || sizeX == 0 || sizeY == 0 || sizeX > 0xFFFF || sizeY > 0xFFFF || raw.Length != sizeX * sizeY)
                throw new MorphoKitException(BadParameter);
            using (MemoryStream ms = new MemoryStream())
            {
                // The rate byte is only stored in the frame: a WSQ encoder uses its rate to set
                // the bit rate of its lossy wavelet coding, while here every rate gives the same
                // losslessly deflated pixels.
                ms.Write(new byte[] { 0xFF, 0xA0, 0xFF, 0xA2, 0, 5, (byte)(sizeX >> 8), (byte)sizeX, (byte)(sizeY >> 8), (byte)sizeY, (byte)rate }, 0, Header);
                using (DeflateStream deflate = new DeflateStream(ms, CompressionMode.Compress, true))
                    deflate.Write(raw, 0, raw.Length);
                ms.WriteByte(0xFF);
                ms.WriteByte(0xA1);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Decodes only what this stub's Compress writes, not the wavelet-coded data of a WSQ file,
        /// as a WSQ decoder would.
        /// </summary>
        public IDecompressedImage Decompress(byte[] wsq)
        {
            if (wsq == null || wsq.Length < Header + 2 || wsq[0] != 0xFF || wsq[1] != 0xA0 || wsq[2] != 0xFF || wsq[3] != 0xA2
                || wsq[wsq.Length - 2] != 0xFF || wsq[wsq.Length - 1] != 0xA1)
                throw new MorphoKitException(BadParameter);
            int width = wsq[6] << 8 | wsq[7], height = wsq[8] << 8 | wsq[9];
            byte[] raw = new byte[width * height];
            int read = 0;
            try
            {
                using (DeflateStream inflate = new DeflateStream(new MemoryStream(wsq, Header, wsq.Length - Header - 2), CompressionMode.Decompress))
                    for (int n = 1; n > 0 && read < raw.Length; read += n)
                        n = inflate.Read(raw, read, raw.Length - read);
            }
            catch (InvalidDataException)
            {
            }
            if (width == 0 || height == 0 || read != raw.Length)
                throw new MorphoKitException(BadParameter);
            return new Decompressed { Width = width, Height = height, ImageBuffer = raw };
        }

        /// <summary>An 8-bit indexed bitmap with a grey palette.</summary>
        public Bitmap DecompressBitmap(byte[] wsq)
        {
            IDecompressedImage image = Decompress(wsq);
            Bitmap bmp = new Bitmap(image.Width, image.Height, PixelFormat.Format8bppIndexed);
            ColorPalette palette = bmp.Palette;
            for (int i = 0; i < 256; i++)
                palette.Entries[i] = Color.FromArgb(i, i, i);
            bmp.Palette = palette;
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            for (int y = 0; y < image.Height; y++)
                System.Runtime.InteropServices.Marshal.Copy(image.ImageBuffer, y * image.Width, data.Scan0 + y * data.Stride, image.Width);
            bmp.UnlockBits(data);
            return bmp;
        }

        /// <summary>An 8-bit indexed bitmap with a grey palette, read through its palette.</summary>
        public byte[] CompressBitmap(Bitmap bmp, int rate)
        {
            if (bmp == null || bmp.PixelFormat != PixelFormat.Format8bppIndexed)
                throw new MorphoKitException(BadParameter);
            byte[] raw = new byte[bmp.Width * bmp.Height];
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
            for (int y = 0; y < bmp.Height; y++)
                System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, raw, y * bmp.Width, bmp.Width);
            bmp.UnlockBits(data);
            Color[] palette = bmp.Palette.Entries;
            for (int i = 0; i < raw.Length; i++)
                raw[i] = palette[raw[i]].R;
            return Compress(raw, (uint)bmp.Width, (uint)bmp.Height, rate);
        }

        public void Dispose()
        {
        }
    }
}
