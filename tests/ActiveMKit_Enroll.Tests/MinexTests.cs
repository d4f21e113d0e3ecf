/*
 * Checks that MKMinex codes a capture straight into an ANSI 378 record that carries the given
 * finger and impression, and that the record, once converted to ISO, still matches the same
 * finger's MKCoder template. It also checks that MKMinex fails without an image.
 */
using System.Linq;
using Xunit;

namespace ActiveMKit_Enroll.Tests
{
    public class MinexTests
    {
        [Fact]
        public void CodeToMinexFormat_codes_an_ANSI_378_record_with_the_finger_and_impression()
        {
            object minex, iso, extended = null;

            // Height comes before width here, unlike MKCoder.Coding, and 0 means success for this
            // class.
            short status = new MKMinex().CodeToMinexFormat(Prints.Capture(1), Prints.Height, Prints.Width, 4, 1, out minex);

            Assert.Equal(0, status);
            byte[] record = (byte[])minex;
            Assert.Equal(new byte[] { 0x46, 0x4D, 0x52, 0, 0x20, 0x32, 0x30, 0 }, record.Take(8));
            Assert.Equal(4, record[26]);
            Assert.Equal(1, record[27] & 0x0F);
            Assert.Equal(4097, new MKTemplateConvertor().ConvertMinutiae(record, 3, 2, out iso, (byte)4, ref extended));
            Assert.Equal(1, new MKAcquisition().Authentify(Prints.Minutiae((byte[])iso), Prints.Minutiae(Prints.Template(1))));
        }

        [Fact]
        public void CodeToMinexFormat_fails_without_an_image()
        {
            object minex;

            Assert.NotEqual(0, new MKMinex().CodeToMinexFormat(null, Prints.Height, Prints.Width, 4, 1, out minex));
            Assert.Null(minex);
        }
    }
}
