/*
 * Tests MKMinutiae, the holder of one template. It covers setting raw data, saving to and loading
 * from a file, and the two ways of compressing, with Authentify returning 1 as the sign that two
 * templates still match.
 */
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace ActiveMKit_Enroll.Tests
{
    public class MinutiaeTests
    {
        [Fact]
        public void SetRawData_keeps_a_template_of_at_most_512_bytes()
        {
            byte[] template = Prints.Template(1);
            MKMinutiae minutiae = Prints.Minutiae(template);
            object tooLong = new byte[513];

            // 513 bytes is over the 512-byte limit, so the call is ignored and the very same array
            // stays in place.
            minutiae.SetRawData(0, ref tooLong);

            Assert.Equal(512, minutiae.size);
            Assert.Same(template, minutiae.rawDataAsVariant);
        }

        [Fact]
        public void Save_then_Load_gives_the_template_back()
        {
            byte[] template = Prints.Template(1);
            string path = Path.GetTempFileName();
            Prints.Minutiae(template).Save(path);
            MKMinutiae loaded = new MKMinutiae();

            loaded.Load(path);

            Assert.Equal(template, (byte[])loaded.rawDataAsVariant);
            File.Delete(path);
        }

        [Fact]
        public void Save_and_Load_report_a_file_they_cannot_write_or_read()
        {
            MKMinutiae minutiae = Prints.Minutiae(Prints.Template(1));
            // The path lies inside a random directory that does not exist, so both the write and
            // the read fail with a COMException.
            string missing = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "template");

            Assert.Throws<COMException>(() => minutiae.Save(missing));
            Assert.Throws<COMException>(() => minutiae.Load(missing));
        }

        [Fact]
        public void Compressed_templates_fit_the_requested_size_and_still_match_once_uncompressed()
        {
            byte[] template = Prints.Template(1);
            MKMinutiae compressed = Prints.Minutiae(template), compact = Prints.Minutiae(template);
            MKAcquisition acquisition = new MKAcquisition();

            compressed.Compress();
            // Compress picks its own size, here between 100 and 170 bytes, while CompressEx(135)
            // must stay at or under 135 bytes.
            compact.CompressEx(135);
            Assert.InRange(compressed.size, 100, 170);
            Assert.InRange(compact.size, 100, 135);
            Assert.Equal(1, acquisition.Authentify(compact, Prints.Minutiae(template)));

            // Uncompress restores the full 512-byte form, which must still match the original.
            compact.Uncompress();
            Assert.Equal(512, compact.size);
            Assert.Equal(1, acquisition.Authentify(compact, Prints.Minutiae(template)));
        }

        [Fact]
        public void CompressEx_outside_135_to_256_leaves_the_template_as_it_is()
        {
            byte[] template = Prints.Template(1);
            MKMinutiae minutiae = Prints.Minutiae(template);

            // 300 is past the 256 upper bound, so the same array object stays untouched.
            minutiae.CompressEx(300);

            Assert.Same(template, minutiae.rawDataAsVariant);
        }
    }
}
