// Stand-in for the vendor fingerprint SDK (not the vendor's code): the template formats it reads and
// writes. The working form and MORPHO_PK_NORMAL are an ISO/IEC 19794-2:2005 finger minutiae record of
// one view in a zero-padded 512-byte buffer; MORPHO_PK_COMP is this stand-in's own packed form.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sagem.MorphoKit
{
    internal class Minutia
    {
        public int X, Y, Type, Quality;

        /// <summary>Degrees, counter-clockwise from the x axis, with y growing downwards.</summary>
        public double Angle;
    }

    internal class FingerTemplate
    {
        public const int NormalSize = 512;
        public const int PixelsPerCm = 197; // 500 dpi
        private const byte CompressedMarker = 0xC7;
        private const int CompressedHeader = 8;

        public int Width, Height;
        public byte FingerPosition, Impression, Quality;
        public List<Minutia> Minutiae = new List<Minutia>();

        public static MorphoKitException BadParameter()
        {
            return new MorphoKitException((int)MKErrors.MK_BAD_PARAMETER);
        }

        /// <summary>Reads a template; fingerId is the finger of the formats that carry none.</summary>
        public static FingerTemplate Read(byte[] data, TemplateFormat format, byte fingerId)
        {
            if (data == null)
                throw BadParameter();
            switch (format)
            {
                case TemplateFormat.MORPHO_PK_NORMAL:
                case TemplateFormat.MK_ISO_FMR:
                case TemplateFormat.MK_ANSI_378:
                    return ReadViews(data, format == TemplateFormat.MK_ANSI_378)[0];
                case TemplateFormat.MK_ISO_FMC_NS:
                    return ReadCard(data, 5, fingerId);
                case TemplateFormat.MK_ISO_FMC_CS:
                    return ReadCard(data, 3, fingerId);
                case TemplateFormat.MORPHO_PK_COMP:
                    return ReadCompressed(data);
                default:
                    throw BadParameter();
            }
        }

        public byte[] Write(TemplateFormat format)
        {
            switch (format)
            {
                case TemplateFormat.MORPHO_PK_NORMAL:
                case TemplateFormat.MK_ISO_FMR:
                    return WriteRecord(false);
                case TemplateFormat.MK_ANSI_378:
                    return WriteRecord(true);
                case TemplateFormat.MK_ISO_FMC_NS:
                    return WriteCard(5);
                case TemplateFormat.MK_ISO_FMC_CS:
                    return WriteCard(3);
                case TemplateFormat.MORPHO_PK_COMP:
                    return WriteCompressed(256);
                default:
                    throw BadParameter();
            }
        }

        private static int U16(byte[] d, int p)
        {
            return d[p] << 8 | d[p + 1];
        }

        private static void Put16(byte[] d, int p, int v)
        {
            d[p] = (byte)(v >> 8);
            d[p + 1] = (byte)v;
        }

        /// <summary>Every finger view of an ISO 19794-2:2005 or ANSI INCITS 378-2004 record.</summary>
        public static List<FingerTemplate> ReadViews(byte[] d, bool ansi)
        {
            if (d.Length < 30 || d[0] != 'F' || d[1] != 'M' || d[2] != 'R' || d[3] != 0)
                throw BadParameter();
            int length, p;
            if (!ansi)
            {
                length = U16(d, 8) << 16 | U16(d, 10);
                p = 14;
            }
            else if (U16(d, 8) != 0)
            {
                length = U16(d, 8);
                p = 16;
            }
            else
            {
                length = U16(d, 10) << 16 | U16(d, 12);
                p = 20;
            }
            if (length > d.Length || length < p + 16 || d[p + 8] == 0)
                throw BadParameter();
            int width = U16(d, p), height = U16(d, p + 2), views = d[p + 8];
            p += 10;
            List<FingerTemplate> result = new List<FingerTemplate>();
            for (int v = 0; v < views; v++)
            {
                if (p + 4 > length || p + 6 + 6 * d[p + 3] > length)
                    throw BadParameter();
                FingerTemplate t = new FingerTemplate
                {
                    Width = width,
                    Height = height,
                    FingerPosition = d[p],
                    Impression = (byte)(d[p + 1] & 0x0F),
                    Quality = d[p + 2]
                };
                int count = d[p + 3];
                p += 4;
                for (int i = 0; i < count; i++, p += 6)
                    t.Minutiae.Add(new Minutia
                    {
                        Type = d[p] >> 6,
                        X = U16(d, p) & 0x3FFF,
                        Y = U16(d, p + 2) & 0x3FFF,
                        Angle = ansi ? d[p + 4] * 2.0 : d[p + 4] * 360.0 / 256,
                        Quality = d[p + 5]
                    });
                p += 2 + U16(d, p);
                result.Add(t);
            }
            return result;
        }

        /// <summary>One view; the ISO form is padded to 512 bytes with as many minutiae as fit.</summary>
        private byte[] WriteRecord(bool ansi)
        {
            int header = ansi ? 26 : 24;
            int count = Math.Min(Minutiae.Count, ansi ? 255 : (NormalSize - header - 6) / 6);
            int length = header + 6 + 6 * count;
            byte[] d = new byte[ansi ? length : NormalSize];
            d[0] = (byte)'F'; d[1] = (byte)'M'; d[2] = (byte)'R';
            d[4] = (byte)' '; d[5] = (byte)'2'; d[6] = (byte)'0';
            int p = header - 10;
            if (ansi)
                Put16(d, 8, length);
            else
                Put16(d, 10, length);
            Put16(d, p, Width);
            Put16(d, p + 2, Height);
            Put16(d, p + 4, PixelsPerCm);
            Put16(d, p + 6, PixelsPerCm);
            d[p + 8] = 1;
            p = header;
            d[p] = FingerPosition;
            d[p + 1] = Impression;
            d[p + 2] = Quality;
            d[p + 3] = (byte)count;
            p += 4;
            foreach (Minutia m in Minutiae.Take(count))
            {
                Put16(d, p, m.Type << 14 | Math.Min(m.X, 0x3FFF));
                Put16(d, p + 2, Math.Min(m.Y, 0x3FFF));
                d[p + 4] = ansi ? (byte)(Math.Round(m.Angle / 2) % 180) : AngleUnits(m.Angle, 256);
                d[p + 5] = (byte)m.Quality;
                p += 6;
            }
            return d;
        }

        private static byte AngleUnits(double angle, int steps)
        {
            return (byte)(Math.Round(angle * steps / 360) % steps);
        }

        private static int Scale(double value, double factor, int max)
        {
            return (int)Math.Max(0, Math.Min(max, Math.Round(value * factor)));
        }

        /// <summary>
        /// ISO card formats, minutiae only: normal size (5 bytes: type and x, y in 0.01 mm, angle in
        /// 360/256) and compact size (3 bytes: x, y in 0.1 mm, type and angle in 360/64).
        /// </summary>
        private byte[] WriteCard(int size)
        {
            int count = Math.Min(Minutiae.Count, 255);
            byte[] d = new byte[count * size];
            for (int i = 0, p = 0; i < count; i++, p += size)
            {
                Minutia m = Minutiae[i];
                if (size == 5)
                {
                    Put16(d, p, m.Type << 14 | Scale(m.X, 1000.0 / PixelsPerCm, 0x3FFF));
                    Put16(d, p + 2, Scale(m.Y, 1000.0 / PixelsPerCm, 0x3FFF));
                    d[p + 4] = AngleUnits(m.Angle, 256);
                }
                else
                {
                    d[p] = (byte)Scale(m.X, 100.0 / PixelsPerCm, 255);
                    d[p + 1] = (byte)Scale(m.Y, 100.0 / PixelsPerCm, 255);
                    d[p + 2] = (byte)(m.Type << 6 | AngleUnits(m.Angle, 64));
                }
            }
            return d;
        }

        private static FingerTemplate ReadCard(byte[] d, int size, byte fingerId)
        {
            if (d.Length == 0 || d.Length % size != 0)
                throw BadParameter();
            FingerTemplate t = new FingerTemplate { FingerPosition = fingerId };
            for (int p = 0; p < d.Length; p += size)
            {
                Minutia m = size == 5
                    ? new Minutia { Type = d[p] >> 6, X = Scale(U16(d, p) & 0x3FFF, PixelsPerCm / 1000.0, 0x3FFF), Y = Scale(U16(d, p + 2) & 0x3FFF, PixelsPerCm / 1000.0, 0x3FFF), Angle = d[p + 4] * 360.0 / 256 }
                    : new Minutia { Type = d[p + 2] >> 6, X = Scale(d[p], PixelsPerCm / 100.0, 0x3FFF), Y = Scale(d[p + 1], PixelsPerCm / 100.0, 0x3FFF), Angle = (d[p + 2] & 0x3F) * 360.0 / 64 };
                t.Width = Math.Max(t.Width, m.X + 1);
                t.Height = Math.Max(t.Height, m.Y + 1);
                t.Minutiae.Add(m);
            }
            return t;
        }

        /// <summary>
        /// MORPHO_PK_COMP: marker, finger, width, height, quality, count, then 5 bytes a minutia
        /// (x and y in 12 bits each, angle in 360/256, type in 2 bits and quality in 6), the
        /// best-quality minutiae that fit in maxSize bytes.
        /// </summary>
        public byte[] WriteCompressed(int maxSize)
        {
            List<Minutia> kept = Minutiae.OrderByDescending(m => m.Quality)
                .Take(Math.Min(255, (maxSize - CompressedHeader) / 5)).ToList();
            byte[] d = new byte[CompressedHeader + 5 * kept.Count];
            d[0] = CompressedMarker;
            d[1] = FingerPosition;
            Put16(d, 2, Width);
            Put16(d, 4, Height);
            d[6] = Quality;
            d[7] = (byte)kept.Count;
            int p = CompressedHeader;
            foreach (Minutia m in kept)
            {
                int x = Math.Min(m.X, 0xFFF), y = Math.Min(m.Y, 0xFFF);
                d[p] = (byte)(x >> 4);
                d[p + 1] = (byte)(x << 4 | y >> 8);
                d[p + 2] = (byte)y;
                d[p + 3] = AngleUnits(m.Angle, 256);
                d[p + 4] = (byte)(m.Type << 6 | Math.Min(63, m.Quality * 63 / 100));
                p += 5;
            }
            return d;
        }

        private static FingerTemplate ReadCompressed(byte[] d)
        {
            if (d.Length < CompressedHeader || d[0] != CompressedMarker || d.Length != CompressedHeader + 5 * d[7])
                throw BadParameter();
            FingerTemplate t = new FingerTemplate { FingerPosition = d[1], Width = U16(d, 2), Height = U16(d, 4), Quality = d[6] };
            for (int p = CompressedHeader; p < d.Length; p += 5)
                t.Minutiae.Add(new Minutia
                {
                    X = d[p] << 4 | d[p + 1] >> 4,
                    Y = (d[p + 1] & 0x0F) << 8 | d[p + 2],
                    Angle = d[p + 3] * 360.0 / 256,
                    Type = d[p + 4] >> 6,
                    Quality = (d[p + 4] & 0x3F) * 100 / 63
                });
            return t;
        }
    }
}
