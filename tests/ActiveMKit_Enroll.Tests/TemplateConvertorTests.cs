/*
 * Tests how MKTemplateConvertor moves minutiae templates between numbered or named formats,
 * exports and imports finger views, and reports bad input with a status code and null output.
 * Round trips start from an MKCoder template, passed here as IsoFmr, and compare minutiae one by
 * one within each format's precision. The extended argument is passed by reference as null
 * throughout.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace ActiveMKit_Enroll.Tests
{
    public class TemplateConvertorTests
    {
        private const short Success = 4097, BadParameter = 12289;
        private const short IsoFmr = 2, AnsiFormat = 3;

        /// <summary>x, y and angle in degrees of each minutia of a one-view ISO 19794-2 record.</summary>
        private static double[][] IsoMinutiae(byte[] record)
        {
            // Byte 27 holds the minutia count, and each minutia takes six bytes from byte 28. The
            // top two bits of x are masked off, and the angle byte counts steps of 360 / 256 =
            // 1.40625 degrees, so 64 means 90 degrees.
            return Enumerable.Range(0, record[27]).Select(i => 28 + 6 * i)
                .Select(p => new double[] { (record[p] & 0x3F) << 8 | record[p + 1], record[p + 2] << 8 | record[p + 3], record[p + 4] * 360.0 / 256 })
                .ToArray();
        }

        private static void AssertSameMinutiae(byte[] expected, byte[] actual, double distance, double angle)
        {
            double[][] a = IsoMinutiae(expected), b = IsoMinutiae(actual);
            Assert.Equal(a.Length, b.Length);
            for (int i = 0; i < a.Length; i++)
            {
                Assert.InRange(Math.Abs(a[i][0] - b[i][0]), 0, distance);
                Assert.InRange(Math.Abs(a[i][1] - b[i][1]), 0, distance);
                // Angles are compared around the circle: 350 and 5 degrees differ by 345, and the
                // smaller way round is 15.
                double turn = Math.Abs(a[i][2] - b[i][2]) % 360;
                Assert.InRange(Math.Min(turn, 360 - turn), 0, angle);
            }
        }

        [Theory]
        [InlineData(AnsiFormat, 0, 2)]
        [InlineData(4 /* ISO_FMC_NS */, 1, 1.5)]
        [InlineData(5 /* ISO_FMC_CS */, 2, 5.7)]
        public void ConvertMinutiae_there_and_back_keeps_the_minutiae_within_the_format_precision(short number, double distance, double angle)
        {
            byte[] template = Prints.Template(1);
            MKTemplateConvertor convertor = new MKTemplateConvertor();
            object converted, back, extended = null;

            // The format is reached from the template and then converted back to ISO; the byte 3
            // reappears at byte 24 of the result, as the assertion below checks.
            Assert.Equal(Success, convertor.ConvertMinutiae(template, IsoFmr, number, out converted, (byte)3, ref extended));
            Assert.Equal(Success, convertor.ConvertMinutiae(converted, number, IsoFmr, out back, (byte)3, ref extended));

            AssertSameMinutiae(template, (byte[])back, distance, angle);
            Assert.Equal(3, ((byte[])back)[24]);
        }

        [Fact]
        public void ExportMinutiae_then_ImportMinutiae_by_name_gives_the_template_back()
        {
            byte[] template = Prints.Template(1);
            MKTemplateConvertor convertor = new MKTemplateConvertor();
            object exported, imported, fingerPos, extended = null;
            // ExportMinutiae takes templates as COM IUnknown pointers, and the reference taken
            // here is released at the end of the test.
            IntPtr[] ckf = { Marshal.GetIUnknownForObject(template) };

            // The position 7 given for the one template lands at byte 26 of the ANSI record.
            Assert.Equal(Success, convertor.ExportMinutiae(ckf, new byte[] { 7 }, "ANSI_378", out exported, ref extended));
            Assert.Equal(7, ((byte[])exported)[26]);
            Assert.Equal(Success, convertor.ImportMinutiae(exported, (short)((byte[])exported).Length, "ANSI_378", out imported, out fingerPos, ref extended));

            // ImportMinutiae returns an object array with one template per finger view.
            byte[] back = (byte[])((object[])imported).Single();
            AssertSameMinutiae(template, back, 0, 2);
            Assert.Equal(1, new MKAcquisition().Authentify(Prints.Minutiae(back), Prints.Minutiae(template)));
            Marshal.Release(ckf[0]);
        }

        [Fact]
        public void Formats_and_finger_positions_may_come_as_ints_shorts_or_numeric_strings()
        {
            byte[] template = Prints.Template(1);
            MKTemplateConvertor convertor = new MKTemplateConvertor();
            object exported, converted, imported, fingerPos, extended = null;
            IntPtr[] ckf = { Marshal.GetIUnknownForObject(template) };

            // The format may be the int 3 on export and the string "3" on import, and the last
            // argument a short or an int; converting to ANSI must give the same bytes as
            // exporting.
            Assert.Equal(Success, convertor.ExportMinutiae(ckf, new byte[] { 7 }, (int)AnsiFormat, out exported, ref extended));
            Assert.Equal(Success, convertor.ImportMinutiae(exported, (short)((byte[])exported).Length, "3", out imported, out fingerPos, ref extended));
            Assert.Equal(Success, convertor.ConvertMinutiae(template, IsoFmr, AnsiFormat, out converted, (short)7, ref extended));
            Assert.Equal(exported, converted);
            Assert.Equal(Success, convertor.ConvertMinutiae(template, IsoFmr, AnsiFormat, out converted, 7, ref extended));
            Assert.Equal(exported, converted);
            Marshal.Release(ckf[0]);
        }

        [Fact]
        public void ImportMinutiae_gives_one_template_a_finger_view()
        {
            MKTemplateConvertor convertor = new MKTemplateConvertor();
            object exported, imported, fingerPos, extended = null;
            convertor.ConvertMinutiae(Prints.Template(1), IsoFmr, AnsiFormat, out exported, (byte)1, ref extended);
            byte[] oneView = (byte[])exported, view = oneView.Skip(26).ToArray();
            // Two finger views: the record length and the count of views change, the view repeats.
            byte[] twoViews = oneView.Concat(view).ToArray();
            // The record length goes big-endian into bytes 8 and 9, the view count into byte 24,
            // and the copied view's finger position becomes 6, so a one-view record of N bytes
            // grows to 2N - 26.
            twoViews[8] = (byte)(twoViews.Length >> 8);
            twoViews[9] = (byte)twoViews.Length;
            twoViews[24] = 2;
            twoViews[26 + view.Length] = 6;

            Assert.Equal(Success, convertor.ImportMinutiae(twoViews, (short)twoViews.Length, AnsiFormat, out imported, out fingerPos, ref extended));

            object[] templates = (object[])imported;
            Assert.Equal(2, templates.Length);
            // Each imported template carries its own view's finger position at byte 24.
            Assert.Equal(new byte[] { 1, 6 }, templates.Select(t => ((byte[])t)[24]).ToArray());
        }

        [Fact]
        public void A_failed_import_or_export_reports_the_failure()
        {
            MKTemplateConvertor convertor = new MKTemplateConvertor();
            object exported, imported, fingerPos, extended = null;
            IntPtr[] ckf = { Marshal.GetIUnknownForObject(new byte[] { 1, 2, 3 }) };

            // Three bytes cannot form a record, so import, export and conversion each return
            // BadParameter, and import and export leave null output.
            Assert.Equal(BadParameter, convertor.ImportMinutiae(new byte[] { 1, 2, 3 }, 3, "ISO_FMR", out imported, out fingerPos, ref extended));
            Assert.Null(imported);
            Assert.Equal(BadParameter, convertor.ExportMinutiae(ckf, new byte[] { 1 }, "ISO_FMR", out exported, ref extended));
            Assert.Null(exported);
            Assert.Equal(BadParameter, convertor.ConvertMinutiae(new byte[] { 1, 2, 3 }, IsoFmr, AnsiFormat, out exported, (byte)1, ref extended));
            Marshal.Release(ckf[0]);
        }
    }
}
