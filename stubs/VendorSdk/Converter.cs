// Stand-in for the vendor fingerprint SDK (not the vendor's code): template import, export and
// conversion between the formats of FingerTemplate.
using System;
using System.Linq;

namespace Sagem.MorphoKit
{
    public class Converter : IDisposable
    {
        /// <summary>Reads a template into the working form, the 512-byte ISO record.</summary>
        public byte[] Import(byte[] template, TemplateFormat format, byte fingerId)
        {
            return FingerTemplate.Read(template, format, fingerId).Write(TemplateFormat.MORPHO_PK_NORMAL);
        }

        public byte[] Export(byte[] ckf, byte fingerPos, TemplateFormat format)
        {
            FingerTemplate t = FingerTemplate.Read(ckf, TemplateFormat.MORPHO_PK_NORMAL, fingerPos);
            t.FingerPosition = fingerPos;
            return t.Write(format);
        }

        /// <summary>One record per finger view of an ISO or ANSI record; anything else as it is.</summary>
        public byte[][] Split(byte[] template, TemplateFormat format)
        {
            if (template != null && (format == TemplateFormat.MK_ISO_FMR || format == TemplateFormat.MK_ANSI_378))
            {
                try
                {
                    return FingerTemplate.ReadViews(template, format == TemplateFormat.MK_ANSI_378)
                        .Select(view => view.Write(format)).ToArray();
                }
                catch (MorphoKitException)
                {
                }
            }
            return new byte[][] { template };
        }

        public byte[] Convert(byte[] template, TemplateFormat from, byte fingerPos, TemplateFormat to)
        {
            return Export(Import(template, from, fingerPos), fingerPos, to);
        }

        public void Dispose()
        {
        }
    }

    public class TemplateCompressor : IDisposable
    {
        /// <summary>The best-quality minutiae that fit in requestedSize bytes (135 to 256).</summary>
        public byte[] Compress(byte[] ckf, short requestedSize)
        {
            if (requestedSize < 135 || requestedSize > 256)
                throw FingerTemplate.BadParameter();
            return FingerTemplate.Read(ckf, TemplateFormat.MORPHO_PK_NORMAL, 0).WriteCompressed(requestedSize);
        }

        public byte[] Decompress(byte[] compressed)
        {
            return FingerTemplate.Read(compressed, TemplateFormat.MORPHO_PK_COMP, 0).Write(TemplateFormat.MORPHO_PK_NORMAL);
        }

        public void Dispose()
        {
        }
    }
}
