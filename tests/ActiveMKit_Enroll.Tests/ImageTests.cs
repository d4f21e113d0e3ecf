/*
 * Exercises MKImage and MKWsq on small synthetic pictures: creating images, reading and saving
 * raw, BMP, JPEG, WSQ and JPEG 2000, compression settings, and in-place transforms such as
 * greyscale, rotation and flipping. Most tests build the same 40 by 30 grey ramp through
 * GreyImage, then check sizes, band counts and the pixels read back through get_raw_image or
 * GetImage. The format constants are the numbers that SetImage, GetImage and SaveFile take.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

namespace ActiveMKit_Enroll.Tests
{
    public class ImageTests
    {
        private const int Raw = 0, Bmp = 1, Jpeg = 2, Wsq = 3, Jpeg2000 = 4;

        /// <summary>A smooth grey image of 40 x 30, row by row.</summary>
        private static byte[] Grey()
        {
            // Pixel (x, y) is x * 5 + y * 2, so values run from 0 at the top left to 39 * 5 + 29 *
            // 2 = 253 at the bottom right and stay within a byte.
            return Enumerable.Range(0, 40 * 30).Select(i => (byte)(i % 40 * 5 + i / 40 * 2)).ToArray();
        }

        private static MKImage GreyImage()
        {
            MKImage image = new MKImage();
            image.SetImage(Raw, 40, 30, 1, Grey());
            return image;
        }

        [Fact]
        public void Create_makes_a_black_image_of_the_given_size()
        {
            MKImage image = new MKImage();

            image.Create(4, 3, 3);

            Assert.Equal(12, image.pixels);
            Assert.Equal(new byte[36], image.get_raw_image());
        }

        [Fact]
        public void A_24_bit_BMP_read_from_a_file_gives_back_its_RGB_pixels()
        {
            string path = Path.GetTempFileName();
            using (Bitmap bmp = new Bitmap(3, 2, PixelFormat.Format24bppRgb))
            {
                bmp.SetPixel(0, 0, Color.FromArgb(255, 0, 0));
                bmp.SetPixel(2, 1, Color.FromArgb(10, 20, 30));
                bmp.Save(path, ImageFormat.Bmp);
            }
            MKImage image = new MKImage();

            // All sizes and bands are passed as zero, yet the image comes back with 3 bands and 6
            // pixels, read from the BMP file.
            image.ReadFile(path, 0, 0, 0);

            byte[] raw = (byte[])image.GetImage(Raw);
            Assert.Equal(3, image.numberOfBands);
            Assert.Equal(6, image.pixels);
            // Raw data runs top row first in R, G, B order; pixel (2, 1) is the sixth pixel, so
            // its bytes start at 5 * 3 = 15.
            Assert.Equal(new byte[] { 255, 0, 0 }, raw.Take(3));
            Assert.Equal(new byte[] { 10, 20, 30 }, raw.Skip(15));
            File.Delete(path);
        }

        [Theory]
        [InlineData(Raw, 0)]
        [InlineData(Bmp, 0)]
        [InlineData(Wsq, 0)]
        [InlineData(Jpeg, 6)]
        [InlineData(Jpeg2000, 0)]
        public void Each_format_goes_through_a_file_and_back_with_its_size_and_pixels(int format, int tolerance)
        {
            string path = Path.GetTempFileName();
            GreyImage().SaveFile(path, format);
            MKImage image = new MKImage();

            image.ReadFile(path, 40, 30, 1);

            Assert.Equal(40, image.sizeX);
            Assert.Equal(30, image.sizeY);
            // A JPEG comes back in three bands.
            byte[] raw = (byte[])image.get_raw_image();
            // Only the first band of each pixel is compared with the grey source, which lets a
            // three-band JPEG pass. JPEG may be off by up to 6 levels, while every other format
            // must come back exact.
            Assert.True(Grey().Select((a, i) => System.Math.Abs(a - raw[i * image.numberOfBands])).Max() <= tolerance);

            MKImage named = new MKImage();
            // Handing the file's bytes to SetImage with their format must decode to the same raw
            // pixels as ReadFile gave.
            named.SetImage(format, 40, 30, 1, File.ReadAllBytes(path));
            Assert.Equal(raw, named.get_raw_image());
            File.Delete(path);
        }

        [Fact]
        public void ReadFile_of_unknown_content_without_a_raw_size_keeps_no_stale_image()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 });
            MKImage image = GreyImage();

            // Ten bytes give no usable image and there is no raw size to use, so the grey image
            // loaded earlier must be dropped rather than kept.
            image.ReadFile(path, 0, 0, 0);

            Assert.Null(image.get_raw_image());
            Assert.Null(image.GetImage(Bmp));
            File.Delete(path);
        }

        [Fact]
        public void CompressionFactor_sets_the_JPEG_quality_the_WSQ_rate_and_the_JPEG_2000_ratio()
        {
            MKImage image = new MKImage();
            image.SetImage(Raw, Prints.Width, Prints.Height, 1, Prints.Capture(1));
            byte[] jpeg = (byte[])image.GetImage(Jpeg), jpeg2000 = (byte[])image.GetImage(Jpeg2000);

            // Changing the factor affects later encodes of the same image. WSQ is checked at a
            // fixed byte, and JPEG and JPEG 2000 must shrink below half their size at the default
            // setting.
            image.CompressionFactor = 150;
            Assert.Equal(15, ((byte[])image.get_wsq_image())[10]);
            image.CompressionFactor = 20;
            Assert.True(((byte[])image.GetImage(Jpeg)).Length < jpeg.Length / 2);
            Assert.True(((byte[])image.GetImage(Jpeg2000)).Length < jpeg2000.Length / 2);
        }

        [Fact]
        public void Grayscale_turns_RGB_into_one_band_of_luma()
        {
            MKImage image = new MKImage();
            image.SetImage(Raw, 2, 1, 3, new byte[] { 255, 0, 0, 0, 0, 255 });

            image.Grayscale();

            Assert.Equal(1, image.numberOfBands);
            // Luma weights red by 0.299 and blue by 0.114: 255 * 0.299 = 76.2 and 255 * 0.114 =
            // 29.07 give 76 and 29.
            Assert.Equal(new byte[] { 76, 29 }, (byte[])image.get_raw_image());
        }

        [Theory]
        [InlineData(1, 29, 0)]
        [InlineData(0, 0, 39)]
        public void Rotate90_swaps_the_sides_and_moves_each_pixel(short clockWise, int x, int y)
        {
            MKImage image = GreyImage();

            image.Rotate90(clockWise);

            Assert.Equal(30, image.sizeX);
            Assert.Equal(40, image.sizeY);
            // The top-left pixel moves to (29, 0) of the 30-wide result when turned clockwise, and
            // to (0, 39) otherwise; its index is y * 30 + x.
            Assert.Equal(Grey()[0], ((byte[])image.get_raw_image())[y * 30 + x]);
        }

        [Fact]
        public void Flip_turns_the_image_upside_down()
        {
            MKImage image = GreyImage();

            image.Flip();

            Assert.Equal(Grey().Skip(29 * 40).Take(40), ((byte[])image.get_raw_image()).Take(40));
        }

        [Fact]
        public void MKWsq_decompresses_what_it_compressed()
        {
            MKWsq wsq = new MKWsq();
            object compressed, raw, sizeX, sizeY;

            Assert.Equal(4097, wsq.Compress(Grey(), 40, 30, out compressed));
            // Byte 1 of a WSQ stream follows 0xFF in its start-of-image marker.
            Assert.Equal(0xA0, ((byte[])compressed)[1]);
            Assert.Equal((short)4097, wsq.Decompress_vbs(compressed, out raw, out sizeX, out sizeY));

            Assert.Equal(Grey(), (byte[])raw);
            Assert.Equal((short)40, sizeX);
            Assert.Equal((short)30, sizeY);
        }

        [Fact]
        public void MKWsq_refuses_bad_input()
        {
            MKWsq wsq = new MKWsq();
            object compressed, raw;
            short sizeX, sizeY;

            // Five bytes cannot hold a 40 by 30 image, and the stream below has the WSQ marker
            // with nothing usable after it.
            Assert.Equal(12289, wsq.Compress(new byte[5], 40, 30, out compressed));
            Assert.Null(compressed);
            Assert.Equal(12289, wsq.Decompress(new byte[] { 0xFF, 0xA0, 1, 2 }, out raw, out sizeX, out sizeY));
            Assert.Null(raw);
        }
    }
}
