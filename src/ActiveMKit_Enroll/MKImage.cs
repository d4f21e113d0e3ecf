/*
 * Holds one image as a byte buffer tagged with a format code: 0 raw, 1 BMP, 2 JPEG, 3 WSQ, 4
 * JPEG2000, and 255 before anything is stored. It also keeps the width, height and band count.
 * SetImage stores bytes and reads the size fields by decoding them; code -1 picks the format from
 * the leading bytes. GetImage returns the stored bytes when the requested code matches. Otherwise
 * it decodes them to a Bitmap and re-encodes that Bitmap in the requested format. Grayscale,
 * Rotate90 and Flip get BMP bytes through GetImage(1) and SetImage(-1), transform a Bitmap, and
 * store the result back as BMP. CompressionFactor tunes the encoders used by GetImage.
 */
using System;
using System.Runtime.InteropServices;
using ImageConverter = Sagem.MorphoKit.ImageLibrary.ImageConverter;

using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Sagem.MorphoKit.ImageLibrary;
using Sagem.MorphoKit;


namespace ActiveMKit_Enroll
{

    // MKImage class
	[ Guid("847AD7D2-2472-11D6-9FE1-00C04F1F9CD5")]
	[ComVisible(true)]
	public class MKImage: IMKImage 
	{
		/// <summary>
		/// Format code of _value. At 255 the decode stage of GetImage builds no Bitmap, so every
		/// conversion returns null until SetImage or Create stores data.
		/// </summary>
		private byte _imageFormat = 255;
        /// <summary>
        /// -1 selects each encoder's default: JPEG quality 80 and WSQ bitrate 12. Through the
        /// property only -1 or 1..10000 can be stored.
        /// </summary>
        private int _CompressionFactor = -1;

        #region IMKImage_NET_10 Members

        /// <summary>
        /// Pixel dimensions and bytes per pixel. For raw data, _value holds exactly
        /// sizeX*sizeY*numberOfBands bytes with no row padding. After decoding an encoded image,
        /// the band count is whatever GetNbBytePerPixels returned, which may be -1.
        /// </summary>
        short _sizeX, _sizeY, _numberOfBands;
        /// <summary>
        /// Raw data is stored row by row, with R,G,B byte order when there are three bands.
        /// GetImage and CreateRGBBitmap swap to and from the B,G,R order of 24-bit GDI+ bitmaps.
        /// </summary>
        byte[] _value;

        
        /// <summary>
        /// Allocates a zero-filled raw buffer. For example, 400×500 with 1 band gives 200000 bytes.
        /// A band count above 4 leaves the object unchanged. GetImage can only decode raw data with
        /// 1 or 3 bands.
        /// </summary>
        public void Create([In] short sizeX, [In] short sizeY, [In] short numberOfBands)
        {
            if (numberOfBands <= 4)
            {
                _sizeX = sizeX;
                _sizeY = sizeY;
                _numberOfBands = numberOfBands;

                _imageFormat = 0; // RAW
                _value = new byte[sizeX * sizeY * numberOfBands];
            }
        }
        
        /// <summary>
        /// The BMP bytes come from GetImage(1), so a stored image in another format is converted
        /// first. When that conversion yields null, no file is written.
        /// </summary>
        public void SaveBmp([In] string filename)
        {
            this.SaveFile(filename, 1);
        }

		#region IMKImage Members

		public short sizeX
		{
			get { return _sizeX; }
		}

        public short sizeY
		{
			get { return _sizeY; }
		}

		public short numberOfBands
		{
			get { return _numberOfBands; }
		}

		/// <summary>
		/// Both shorts are promoted to int before multiplying, so the product cannot wrap at 32767.
		/// </summary>
		public int pixels
		{
			get { return _sizeX * _sizeY; }
		}

		#endregion

        #endregion

        #region IMKImage Members

        /// <summary>
        /// Returns the stored bytes themselves when the image is already WSQ; otherwise returns a
        /// fresh WSQ encoding, or null.
        /// </summary>
        public object get_wsq_image()
		{
            return this.GetImage(3);
		}

        public object get_raw_image()
		{
            return this.GetImage(0);
		}

		/// <summary>
		/// Round-trips through BMP. GetImage(1) gives BMP bytes, and SetImage(-1) recognises them
		/// and stores them with format code 1. Those bytes are then decoded into ImgSrc. If no BMP
		/// can be produced, the image stays unchanged.
		/// </summary>
		public void Grayscale()
		{
            object img = this.GetImage(1);
            if (img != null)
            {
                Bitmap ImgSrc = null;

                // Convert buffer to image
                this.SetImage(-1, 0, 0, 0, img);

                // Convert byte arrays into an image
                ImageConverter.ConvertImageToBmp(_value, out ImgSrc);

                // Per-pixel luminance into an 8-bit indexed bitmap. Width and height do not
                // change, so only the buffer, the format code and the band count (now 1) are
                // updated.
                Bitmap gS = ConvertToGrayscale(ImgSrc);

                // The capacity is only the initial allocation; the stream grows if the encoded BMP
                // is larger.
                using (MemoryStream ms = new MemoryStream(26214400))
                {
                    gS.Save(ms, ImageFormat.Bmp);
                    ms.Position = 0;

                    // The buffer is sized to the exact stream length, and the whole in-memory
                    // stream is read in one call.
                    _value = new Byte[ms.Length];
                    _imageFormat = 1;
                    _numberOfBands = 1;

                    ms.Read(_value, 0, (int)ms.Length);
                }
                ImgSrc.Dispose();
                gS.Dispose();
                return;
            }
        }

		/// <summary>
		/// A zero clockWise rotates counterclockwise (Rotate270 is 270° clockwise); any other value
		/// rotates 90° clockwise. The result is stored as BMP bytes.
		/// </summary>
		public void Rotate90([In] short clockWise)
		{
            object img = this.GetImage(1);
            if (img != null)
            {
                Bitmap ImgSrc = null;

                // Convert buffer to image
                this.SetImage(-1, 0, 0, 0, img);

                // Convert byte arrays into an image
                ImageConverter.ConvertImageToBmp(_value, out ImgSrc);

                if (clockWise == 0)
                    ImgSrc.RotateFlip(RotateFlipType.Rotate270FlipNone);
                else
                    ImgSrc.RotateFlip(RotateFlipType.Rotate90FlipNone);

                using (MemoryStream ms = new MemoryStream(26214400))
                {
                    ImgSrc.Save(ms, ImageFormat.Bmp);
                    ms.Position = 0;

                    _value = new Byte[ms.Length];
                    _imageFormat = 1;
                    // A quarter turn swaps width and height. For example, a 400×500 image becomes
                    // 500×400, so the size fields are taken from the rotated bitmap.
                    _sizeX = (short)ImgSrc.Width;
                    _sizeY = (short)ImgSrc.Height;

                    ms.Read(_value, 0, (int)ms.Length);
                }
                ImgSrc.Dispose();
                return;
            }
		}

		/// <summary>
		/// Reverses the row order top to bottom and keeps the column order, because a 180° rotation
		/// followed by a horizontal mirror equals a vertical flip. Dimensions are kept.
		/// _imageFormat is already 1 from the SetImage(-1) call on BMP bytes, so only _value is
		/// replaced.
		/// </summary>
		public void Flip()
		{
            object img = this.GetImage(1);
            if (img != null)
            {
                Bitmap ImgSrc = null;

                // Convert buffer to image
                this.SetImage(-1, 0, 0, 0, img);

                // Convert byte arrays into an image
                ImageConverter.ConvertImageToBmp(_value, out ImgSrc);

                ImgSrc.RotateFlip(RotateFlipType.Rotate180FlipX);

                using (MemoryStream ms = new MemoryStream(26214400))
                {
                    ImgSrc.Save(ms, ImageFormat.Bmp);
                    ms.Position = 0;

                    _value = new Byte[ms.Length];
                    ms.Read(_value, 0, (int)ms.Length);
                }
                ImgSrc.Dispose();
                return;
            }
		}

		/// <summary>
		/// Writes whatever GetImage returns for imageFormat. A null result means no image, a failed
		/// conversion or an unknown code. In that case no file is opened, so an existing file at
		/// filePath is not truncated.
		/// </summary>
		public void SaveFile([In] string filePath, [In] int imageFormat)
		{
			object image = GetImage(imageFormat);
            byte[] arBuffer = image as byte[];
			if (arBuffer != null)
			{
				using ( FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
				{
					fs.Write(arBuffer, 0, arBuffer.Length);
					fs.Close();
				}		
			}
		}

		/// <summary>
		/// The whole file goes to SetImage(-1), which recognises BMP, JPEG, WSQ and JPEG2000
		/// headers. Only for other content are the size arguments used as raw dimensions.
		/// sizeX*sizeY*nbBytePerPixel must then equal the file length, with 1..3 bytes per pixel,
		/// or _value is cleared.
		/// </summary>
		public void ReadFile([In] string filePath, [In] int sizeX, [In] int sizeY,  [In] int nbBytePerPixel)
		{
			using( FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				byte[] buffer = new byte[fs.Length];
			
				fs.Read(buffer, 0, buffer.Length);
				fs.Close();

				SetImage(-1, sizeX, sizeY, nbBytePerPixel, buffer);
			}
		}

        public int CompressionFactor
        {
            get
            {
                return _CompressionFactor;
            }
            set
            {
                // A value outside 1..10000 that is not -1 is ignored, and the previous factor is
                // kept.
                if ( ( value >= 1 && value <= 10000) || value == -1)
                    _CompressionFactor = value;
            }
        }

		/// <summary>
		/// Linear search over the installed GDI+ encoders by exact MIME type. Returns null when
		/// none matches.
		/// </summary>
		private static ImageCodecInfo GetEncoderInfo( string mimeType )
		{
			ImageCodecInfo[] Encoders = ImageCodecInfo.GetImageEncoders();
			
			int j;

			for (j = 0; j < Encoders.Length; ++j)
			{
				if (Encoders[j].MimeType == mimeType)
					return Encoders[j];
			}
    
			return null;
		}

        /// <summary>
        /// Works in two stages. First the stored bytes are decoded into a Bitmap according to
        /// _imageFormat. Then that Bitmap is encoded into the requested format and disposed. When
        /// the codes match, the stored array itself is returned, so changing it changes this image.
        /// An unknown code at either stage gives null.
        /// </summary>
        public object GetImage([In] int imageFormat)
        {
            object image = null;
            if (_imageFormat == imageFormat)
                image = _value;
            else
            {
                Bitmap img = null;

                // Convert to Bitmap
                switch (_imageFormat)
                {
                    // Raw data is rebuilt only with 1 band (8-bit indexed greyscale) or 3 bands
                    // (24-bit RGB). Any other band count leaves img null.
                    case 0: // RAW

                        if (_value != null)
                        {
                            if (_numberOfBands == 1)
                                img = CreateGreyscaleBitmap(_value, _sizeX, _sizeY);
                            else if (_numberOfBands == 3)
                                img = CreateRGBBitmap(_value, _sizeX, _sizeY);
                        }

                        break;

                    case 1: // BITMAP

                        if (_value != null)
                            ImageConverter.ConvertImageToBmp(_value, out img);

                        break;

                    // JPEG bytes are decoded by the same ConvertImageToBmp call used for BMP and
                    // JPEG2000.
                    case 2: // JPEG

                        if (_value != null)
                            ImageConverter.ConvertImageToBmp(_value, out img);

                        break;

                    case 3: // WSQ

                        if (_value != null)
                        {
                            using (WSQ wsq = new WSQ())
                            {
                                img = wsq.DecompressBitmap(_value);
                            }
                        }
                        break;

                    case 4: // JPEG2000

                        if (_value != null)
                        {
                            ImageConverter.ConvertImageToBmp(_value, out img);
                        }
                        break;

                    // No Bitmap is produced, so every target format below yields null.
                    case 255: // OTHER
                        break;
                }

                // Convert to specific format
                switch (imageFormat)
                {
                    case 0: // RAW

                        if (img != null)
                        {
                            // Locking in the bitmap's own pixel format gives the bytes as stored.
                            // Each locked row is Stride bytes long, which may include padding
                            // after the pixels.
                            BitmapData converted = img.LockBits(
                                new Rectangle(0, 0, img.Width, img.Height),
                                ImageLockMode.ReadWrite,
                                img.PixelFormat);

                            // Pixel formats that GetNbBytePerPixels does not list give -1. image
                            // then stays null, but the bits are still unlocked below.
                            int nbBPP = GetNbBytePerPixels(img);
                            if (nbBPP > 0)
                            {
                                int width = img.Width;
                                int height = img.Height;

                                byte[] buffer = new byte[width * height * nbBPP];
                                image = buffer;

                                byte[] paddedRows = new byte[converted.Stride * height];
                                System.Runtime.InteropServices.Marshal.Copy(converted.Scan0, paddedRows, 0, converted.Stride * height);

                                // Strips the row padding. For example, a 501-pixel-wide 24-bit row
                                // has 1503 pixel bytes in a 1504-byte stride, and only the 1503
                                // bytes are copied to offset i*1503.
                                for (int i = 0; i < height; ++i)
                                {
                                    Array.Copy(paddedRows, i * converted.Stride, buffer, i * width * nbBPP, width * nbBPP);

                                    // Only 3-byte pixels are reordered, from B,G,R to R,G,B.
                                    // Pixels of 1, 2 or 4 bytes are copied as they lie in memory.
                                    if (nbBPP == 3)
                                    {
                                        // Perform RGB/BGR Swap
                                        byte rgb = 0;
                                        int index = 0;
                                        for (int j = 0; j < width; ++j)
                                        {
                                            // The index is into the unpadded output, so it uses
                                            // width*3 rather than Stride.
                                            index = i * width * 3 + j * 3;

                                            rgb = buffer[index];
                                            buffer[index] = buffer[index + 2];
                                            buffer[index + 2] = rgb;
                                        }
                                    }
                                }
                            }
                            
                            img.UnlockBits(converted);
                        }
                        break;

                    case 1: // BITMAP

                        if (img != null)
                        {
                            using (MemoryStream ms = new MemoryStream(26214400))
                            {
                                // Write Bitmap to stream
                                img.Save(ms, ImageFormat.Bmp);
                                ms.Position = 0;

                                byte[] buffer = new byte[ms.Length];
                                ms.Read(buffer, 0, (int)ms.Length);
                                
                                image = buffer;
                            }
                        }
                        break;

                    case 2: // JPEG

                        if (img != null)
                        {
                            // Quality defaults to 80. Only a factor of 1..100 replaces it;
                            // accepted factors of 101..10000 are ignored for JPEG.
                            long quality = 80;
                            if (_CompressionFactor != -1 && _CompressionFactor >= 1 && _CompressionFactor <= 100)
                                quality = _CompressionFactor;

                            // The capacity is an initial allocation only; larger JPEG output still
                            // fits.
                            using (MemoryStream ms = new MemoryStream(5242880))
                            {
                                ImageCodecInfo myImageCodecInfo;

                                // Get an ImageCodecInfo object that represents the JPEG codec.
                                myImageCodecInfo = GetEncoderInfo("image/jpeg");
                                
                                // Create an EncoderParameters object.
                                // An EncoderParameters object has an array of EncoderParameter objects.
                                // In this case, there is only one EncoderParameter object in the array.

                                using (EncoderParameters myEncoderParameters = new EncoderParameters(1))
                                {
                                    // Save the bitmap as a JPEG file with quality level passed through Method
                                    myEncoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);

                                    img.Save(ms, myImageCodecInfo, myEncoderParameters);

                                    ms.Position = 0;
                                    byte[] buffer = new byte[ms.Length];

                                    ms.Read(buffer, 0, (int)ms.Length);
                                    image = buffer;
                                }
                            }
                        }
                        break;

                    case 3: // WSQ

                        if (img != null)
                        {
                            // A factor of 20..1000 is divided by 10 with integer division: 75
                            // gives 7 and 1000 gives 100. Any other value keeps 12.
                            int wsqComp = 12; // bitrate
                            if (_CompressionFactor != -1 && _CompressionFactor >= 20 && _CompressionFactor <= 1000)
                                wsqComp = _CompressionFactor / 10;
                                
                            using (WSQ wsq = new WSQ())
                            {
                                // Only 8-bit indexed bitmaps are compressed as they are. Other
                                // formats are first converted to an 8-bit greyscale copy, which is
                                // disposed after compression.
                                if (img.PixelFormat == PixelFormat.Format8bppIndexed)
                                {
                                    image = wsq.CompressBitmap(img, wsqComp);
                                }
                                else
                                {
                                    using (Bitmap gs = ConvertToGrayscale(img))
                                        image = wsq.CompressBitmap(gs, wsqComp);
                                }
                            }
                        }
                        break;

                    case 4: // JPEG2000

                        if (img != null)
                        {
                            byte[] jp2k;
                            // The factor is passed unchanged, including -1 and values above 100.
                            ImageConverter.ConvertBmpToJpeg2000(img, _CompressionFactor, out jp2k);
                            image = jp2k;
                        }
                        break;

                    case -1: // OTHER
                        break;
                }

                // The decoded Bitmap is disposed only after the encode stage has used it.
                if (img != null)
                    img.Dispose();
            }
            return image;
        }

        /// <summary>
        /// Returns bytes per pixel: 2 for the 16-bit formats, 3 for 24-bit RGB, 4 for the 32-bit
        /// formats and 1 for 8-bit indexed. Null or any other format, such as 1- or 4-bit indexed
        /// or 48-bit, gives -1. SetImage stores this result as the band count.
        /// </summary>
        private static int GetNbBytePerPixels(Bitmap bmp)
        {
            int nb = -1;

            if (bmp != null)
            {
                switch (bmp.PixelFormat)
                {
                    case PixelFormat.Format16bppArgb1555:
                    case PixelFormat.Format16bppRgb555:
                    case PixelFormat.Format16bppRgb565:
                    case PixelFormat.Format16bppGrayScale:
                        nb = 2;
                        break;

                    case PixelFormat.Format24bppRgb:
                        nb = 3;
                        break;

                    case PixelFormat.Format32bppArgb:
                    case PixelFormat.Format32bppPArgb:
                    case PixelFormat.Format32bppRgb:
                        nb = 4;
                        break;

                    case PixelFormat.Format8bppIndexed:
                        nb = 1;
                        break;

                    default:
                        nb = -1;
                        break;
                }
            }
            
            return nb;
        }

        /// <summary>
        /// Replaces the stored image. Codes 1..4 take the bytes as that format and fill the size
        /// fields by decoding them. Code 0 stores raw bytes of an exact size, and -1 detects the
        /// format. For codes 1..4, a non-byte[] argument sets _value to null but keeps the other
        /// fields, including _imageFormat.
        /// </summary>
        public void SetImage([In] int imageFormat, [In] int sizeX, [In] int sizeY,  [In] int nbBytePerPixel, [In] object newImage)
        {
            switch (imageFormat)
            {
                case 0: // RAW
                    {
                        // If the size checks fail, nothing changes. For example, 400×500 at 1 byte
                        // per pixel requires exactly 200000 bytes. A length mismatch nulls _value
                        // but keeps the old size fields and format code.
                        if (sizeX > 0 && sizeY > 0 && nbBytePerPixel > 0 && nbBytePerPixel <= 3)
                        {
                            _value = newImage as byte[];

                            if (_value != null && sizeX * sizeY * nbBytePerPixel == _value.Length)
                            {
                                _sizeX = (short)sizeX;
                                _sizeY = (short)sizeY;
                                _numberOfBands = (short)nbBytePerPixel;
                            }
                            else
                                _value = null;

                            if (_value != null)
                                _imageFormat = 0;
                        }
                    }
                    break;
                // Width, height and band count come from decoding the bytes once, and the decoded
                // bitmap is disposed right away.
                case 1: // BITMAP
                    {
                        _value = newImage as byte[];

                        if (_value != null)
                        {
                            Bitmap bmp = null;

                            // Convert byte array to bitmap and extract the parameters
                            ImageConverter.ConvertImageToBmp(_value, out bmp);

                            _sizeX = (short)bmp.Width;
                            _sizeY = (short)bmp.Height;
                            _numberOfBands = (short)GetNbBytePerPixels(bmp);
                            bmp.Dispose();
                            _imageFormat = 1;
                        }
                    }
                    break;

                case 2: // JPEG
                    {
                        _value = newImage as byte[];

                        if (_value != null)
                        {
                            Bitmap bmp = null;

                            // Convert byte array to bitmap and extract the parameters
                            ImageConverter.ConvertImageToBmp(_value, out bmp);

                            _sizeX = (short)bmp.Width;
                            _sizeY = (short)bmp.Height;
                            _numberOfBands = (short)GetNbBytePerPixels(bmp);
                            bmp.Dispose();
                            _imageFormat = 2;
                        }
                    }
                    break;

                // WSQ bytes are decoded by the WSQ class rather than by ImageConverter, both here
                // and in GetImage.
                case 3: // WSQ
                    {
                        _value = newImage as byte[];

                        if (_value != null)
                        {
                            Bitmap bmp = null;

                            // Convert byte array to bitmap and extract the parameters
                            using (WSQ wsq = new WSQ())
                            {
                                bmp = wsq.DecompressBitmap(_value);

                                _sizeX = (short)bmp.Width;
                                _sizeY = (short)bmp.Height;
                                _numberOfBands = (short)GetNbBytePerPixels(bmp);
                                bmp.Dispose();

                            }

                            _imageFormat = 3;
                        }
                    }
                    break;

                case 4: // JPEG2000
                    {
                        _value = newImage as byte[];

                        if (_value != null)
                        {
                            Bitmap bmp = null;

                            // Convert byte array to bitmap and extract the parameters
                            ImageConverter.ConvertImageToBmp(_value, out bmp);

                            _sizeX = (short)bmp.Width;
                            _sizeY = (short)bmp.Height;
                            _numberOfBands = (short)GetNbBytePerPixels(bmp);
                            bmp.Dispose();
                            _imageFormat = 4;
                        }
                    }
                    break;

                // Tests BMP, JPEG, WSQ and JPEG2000 signatures in that order, then recurses with
                // the matching code and zero sizes, which those codes ignore. Four bytes are
                // indexed, so newImage must be a byte[] of at least four bytes.
                case -1: // OTHER

                    _value = newImage as byte[];

                    // BMP Format
                    if (_value[0] == 0x42 && _value[1] == 0x4D)
                    {
                        this.SetImage(1, 0, 0, 0, newImage);
                        return;
                    }

                    // JPEG Format
                    if (_value[0] == 0xff && _value[1] == 0xd8 && _value[2] == 0xff && (_value[3] & 0xf0) == 0xe0)
                    {
                        this.SetImage(2, 0, 0, 0, newImage);
                        return;
                    }

                    // WSQ Format
                    if (_value[0] == 0xff && _value[1] == 0xa0 && _value[2] == 0xff && (_value[3] & 0xf0) == 0xa0)
                    {
                        this.SetImage(3, 0, 0, 0, newImage);
                        return;
                    }

                    // JPEG2000 Format:
                    // JP2 files have the amazing bit sequence 
                    //          0000 0000 0000 0000 0000 1100   ( read as 00 00 00 0C )
                    //          0100 1010 0101 0000 0010 0000 ( 4A 50 20 )
                    //          00001101 0000101 00001010 (0D 0A 87 0A)

                    // J2K files have an FF4F FF51 in the begining, when viewed in a 24 bit format...
                    // these two hex values don't exist in normal numeric values
                    // JPEG 2000 CODESTREAM starts with a SOC marker (FF4F) separated with a segment marker 0xFF51

                    if (_value[0] == 0xff && _value[1] == 0x4f && _value[2] == 0xff && _value[3] == 0x51 ||
                        _value[0] == 0x00 && _value[1] == 0x00 && _value[2] == 0x00 && _value[3] == 0x0c)
                    {
                        this.SetImage(4, 0, 0, 0, newImage);
                        return;
                    }

                    // BUFFER: unrecognised content without a valid raw size clears _value too.
                    if (sizeX > 0 && sizeY > 0 && nbBytePerPixel > 0 && nbBytePerPixel <= 3)
                    {
                        _value = newImage as byte[];

                        // The same rule as code 0 applies: a 2×2 image at 3 bytes per pixel needs
                        // a 12-byte buffer.
                        if (_value != null && sizeX * sizeY * nbBytePerPixel == _value.Length)
                        {
                            _sizeX = (short)sizeX;
                            _sizeY = (short)sizeY;
                            _numberOfBands = (short)nbBytePerPixel;
                        }
                        else
                            _value = null;

                        if (_value != null)
                            _imageFormat = 0;
                    }
                    else
                        _value = null;

                    break;
            }
        }

        #endregion

        /// <summary>
        /// Builds an 8-bit indexed bitmap from unpadded greyscale rows. Each width-byte row is
        /// placed at the start of a Stride-sized row, and the block is copied into the locked bits.
        /// The palette then maps index k to grey (k,k,k). buffer must hold at least width*height
        /// bytes.
        /// </summary>
        private static Bitmap CreateGreyscaleBitmap(byte[] buffer, int width, int height)
		{
			Bitmap bm = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
			BitmapData converted = bm.LockBits(
				new Rectangle(0,0, width, height),
				ImageLockMode.ReadWrite,
				PixelFormat.Format8bppIndexed);

			byte[] paddedRows = new byte[converted.Stride * height];
 
            for (int i = 0; i < height; ++i)
                Array.Copy(buffer, i * width, paddedRows, i * converted.Stride, width);          

			System.Runtime.InteropServices.Marshal.Copy( paddedRows, 0, converted.Scan0, converted.Stride * height);
			bm.UnlockBits(converted);

			ColorPalette p = bm.Palette;
			for (int k = 0; k < 256; k++)
				p.Entries[k] = Color.FromArgb(k, k, k);

			bm.Palette = p;
			return bm;
		}

		/// <summary>
		/// Computes luminance per pixel through GetPixel with weights 0.299, 0.587 and 0.114,
		/// truncating to a byte; pure red (255,0,0) gives 76. The result is a new 8-bit indexed
		/// bitmap with a grey palette. The caller owns and disposes both source and result.
		/// </summary>
		private static Bitmap ConvertToGrayscale(Bitmap source)
		{
            Bitmap grayScale = new Bitmap(
                source.Width, 
                source.Height, 
                PixelFormat.Format8bppIndexed);

            byte[] buffer = new byte[source.Width * source.Height];
            byte gray = 0;

            Color c;
            ColorPalette p = grayScale.Palette;

            for (int i = 0; i < 256; i++)
                p.Entries[i] = Color.FromArgb(i, i, i);

            grayScale.Palette = p;

            for (int i = 0; i < grayScale.Height; ++i)
            {
                for (int j = 0; j < grayScale.Width; ++j)
                {
                    c = source.GetPixel(j, i);

                    gray = (byte)(c.R * 0.299f + c.G * 0.587f + c.B * 0.114f);

                    buffer[j + i * grayScale.Width] = gray;
                }
            }

            BitmapData converted = grayScale.LockBits(
                new Rectangle(0, 0, source.Width, source.Height),
                ImageLockMode.ReadWrite,
                PixelFormat.Format8bppIndexed);

            byte[] paddedRows = new byte[converted.Stride * source.Height];

            // Expands the packed greyscale rows to Stride-sized rows before the single copy into
            // the locked bits.
            for (int i = 0; i < source.Height; ++i)
                Array.Copy(buffer, i * source.Width, paddedRows, i * converted.Stride, source.Width);

            System.Runtime.InteropServices.Marshal.Copy(paddedRows, 0, converted.Scan0, converted.Stride * grayScale.Height);
            grayScale.UnlockBits(converted);

            return grayScale;
        }

		/// <summary>
		/// Takes R,G,B rows, copies each into a Stride-sized row and swaps bytes 0 and 2 of every
		/// pixel to get GDI+'s B,G,R order. It reverses what GetImage produces for 3-byte raw
		/// output.
		/// </summary>
		private static Bitmap CreateRGBBitmap(byte[] buffer, int width, int height)
		{
			Bitmap bm = new Bitmap(width, height, PixelFormat.Format24bppRgb);
			BitmapData converted = bm.LockBits(
				new Rectangle(0,0, width, height),
				ImageLockMode.ReadWrite,
				PixelFormat.Format24bppRgb);

			byte[] bgr = new byte[converted.Stride * height];
 
            for (int i = 0; i < height; ++i)
            {
                Array.Copy(buffer, i * width * 3, bgr, i * converted.Stride, width * 3);

                byte tmp = 0;
                int index = 0;

                for (int j = 0; j < width; j++)
                {
                    // The swap runs on the padded copy, so the index steps by Stride per row
                    // rather than width*3.
                    index = i * converted.Stride + j * 3;

                    tmp = bgr[index];
                    bgr[index] = bgr[index + 2];
                    bgr[index + 2] = tmp;
                }
            }

			System.Runtime.InteropServices.Marshal.Copy(bgr, 0, converted.Scan0, converted.Stride * height);
			bm.UnlockBits(converted);

			return bm;
		}
	}

}
