/*
 * Checks how MKCoder turns a grey capture of Prints.Width by Prints.Height bytes into a minutiae
 * template and a quality. It covers a good print, sizes it must reject, and a print with no
 * ridges, and each failure shown leaves a null template.
 */
using Xunit;

namespace ActiveMKit_Enroll.Tests
{
    public class CoderTests
    {
        /// <summary>
        /// 0x1001 is 4097 and 0x3001 is 12289, the decimal values other test classes use.
        /// </summary>
        private const short Success = 0x1001, BadParameter = 0x3001, NoMinutiae = 0x4004;

        [Fact]
        public void Coding_a_print_gives_its_quality_and_a_512_byte_template()
        {
            MKCoder coder = new MKCoder();
            object minutiae, boxedMinutiae, boxedQuality;
            short quality;

            Assert.Equal(Success, coder.Coding(Prints.Capture(1), Prints.Width, Prints.Height, out minutiae, out quality));
            Assert.InRange(quality, 1, 100);
            Assert.Equal(512, ((byte[])minutiae).Length);

            // Coding_vbs takes the sizes as shorts and boxes each result as object, yet it must
            // give the same quality and template as Coding.
            object status = coder.Coding_vbs(Prints.Capture(1), (short)Prints.Width, (short)Prints.Height, out boxedMinutiae, out boxedQuality);
            Assert.Equal(Success, (short)status);
            Assert.Equal(quality, (short)boxedQuality);
            Assert.Equal((byte[])minutiae, (byte[])boxedMinutiae);
        }

        [Fact]
        public void Coding_rejects_a_size_outside_1_to_2048_and_an_image_of_another_size()
        {
            MKCoder coder = new MKCoder();
            object minutiae;
            short quality;

            // 2049 is past the 2048 limit even though the buffer is big enough; the next call has
            // valid sizes but only 10 bytes instead of 320 * 360.
            Assert.Equal(BadParameter, coder.Coding(new byte[2049], 2049, 1, out minutiae, out quality));
            Assert.Null(minutiae);
            Assert.Equal(BadParameter, coder.Coding(new byte[10], Prints.Width, Prints.Height, out minutiae, out quality));
            Assert.Null(minutiae);
        }

        [Fact]
        public void Coding_a_blank_image_finds_no_minutiae()
        {
            // A uniform image at 200 has no ridges, so coding finds nothing and leaves quality at
            // 0.
            byte[] blank = new byte[Prints.Width * Prints.Height];
            for (int i = 0; i < blank.Length; i++)
                blank[i] = 200;
            object minutiae;
            short quality;

            Assert.Equal(NoMinutiae, new MKCoder().Coding(blank, Prints.Width, Prints.Height, out minutiae, out quality));
            Assert.Null(minutiae);
            Assert.Equal(0, quality);
        }
    }
}
