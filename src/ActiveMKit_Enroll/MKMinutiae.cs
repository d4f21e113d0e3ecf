/*
 * Holds one minutiae template of at most 512 bytes, plus an image size and classification and
 * directional-matrix blobs that are only stored and returned. SetRawData and Load fill the
 * template, and Save writes it out. CompressEx first runs Uncompress on any template shorter than
 * 512 bytes. Uncompress treats data of at most 256 bytes as compressed and replaces it with an ISO
 * FMR export. Compression then happens only when the template is exactly 512 bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using Sagem.MorphoKit;

namespace ActiveMKit_Enroll
{
	// MKMinutiae class
	[ Guid("C68F6123-51E6-4AC3-937D-3A2D22E11B2C")]
	[ComVisible(true)]
	public class MKMinutiae : IMKMinutiae
	{
        private byte[] _value;

        private short _sizeX;
        private short _sizeY;

        private byte[] _classification;

        private byte[] _directionalMatrix;

        #region IMKMinutiae Members

		/// <summary>
		/// Returns 0 when no template is held.
		/// </summary>
		public short size
		{
			get
            {
                if (_value != null)
                    return (short)_value.Length;
                else
                    return 0;
            }
        }
		public object rawDataAsVariant
		{
			get
            {
                return _value;
            }
        }

		/// <summary>
		/// An empty template writes no file. Any exception while opening or writing becomes the COM
		/// error shown below.
		/// </summary>
		public void Save([In] string filename)
		{
            try
            {
                if (_value != null)
                {
                    using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(_value, 0, _value.Length);
                        fs.Close();
                    }
                }
            }
            catch
            {
                Marshal.ThrowExceptionForHR(-2147467259); // E_FAIL
            }
        }

        /// <summary>
        /// Only types 0 and 1 are accepted. Any other type, non-byte[] data or a buffer over 512
        /// bytes leaves the current template unchanged. The given array is kept as is.
        /// </summary>
        public void SetRawData([In] int type,  [In] ref object data)
        {
            if (type == 0 || type == 1)
            {
                byte[] buffer = data as byte[];

                if (buffer != null && buffer.Length <= 512)
                    _value = buffer;
            }
        }

		public int buffer
		{
            get { return 0; }
        }

		public void Compress()
		{
            CompressEx(170);
        }

		/// <summary>
		/// Only templates of 256 bytes or less are decompressed. Longer ones are left as they are.
		/// </summary>
		public void Uncompress()
		{
            // Uncompress template...
            if (_value != null && _value.Length <= 256)
            {
                using (TemplateCompressor ckf = new TemplateCompressor())
                {
                    byte[] buffer = ckf.Decompress(_value);

                    using (Converter conv = new Converter())
                    {
                        _value = null;
                        _value = conv.Export(buffer, (byte)MinDESet.BOTH_EYES_OR_UNKNOWN, TemplateFormat.MK_ISO_FMR);
                    }
                }
            }
        }

		public void Clear()
		{
            _value = null;
            _sizeX = 0;
            _sizeY = 0;
            _classification = null;
            _directionalMatrix = null;
        }

		public int SizeImageX
		{
            get { return _sizeX; }
        }
		public int SizeImageY
		{
            get { return _sizeY; }
        }

		public object DirectionalMatrix
		{
			get
            {
                return _directionalMatrix;
            }
			set
            {
                _directionalMatrix = value as byte[];
            }
        }

		public object ClassificationStruct
		{
			get
            {
                return _classification;
            }
			set
            {
                _classification = value as byte[];
            }
        }

		public void SetImageSize([In] short sizeX, [In] short sizeY)
		{
            _sizeX = sizeX;
            _sizeY = sizeY;
        }
        #endregion

		#region IMKMinutiae_NET_20 Members

		/// <summary>
		/// A file that is empty or longer than 512 bytes leaves the current template unchanged
		/// without raising an error.
		/// </summary>
		public void Load([In] string filename)
		{
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    // Test selected size limits
                    if (fs.Length > 0 && fs.Length <= 512)
                    {
                        _value = new byte[fs.Length];
                        fs.Read(_value, 0, (int)fs.Length);
                    }

                    fs.Close();
                }
            }
            catch
            {
                Marshal.ThrowExceptionForHR(-2147467259); // E_FAIL
            }
        }

		/// <summary>
		/// Example: a 170-byte compressed template is expanded by Uncompress. If the export is
		/// exactly 512 bytes and requestedSize is in 135..256, it is imported from ISO FMR and
		/// recompressed to requestedSize. Any other length or size keeps the result of Uncompress.
		/// </summary>
		public void CompressEx([In] short requestedSize)
		{
            if (_value != null && _value.Length < 512)
                Uncompress();

            // Test compression
            if (_value != null && _value.Length == 512 && (requestedSize >= 135 && requestedSize <= 256))
            {
                using (Converter conv = new Converter())
                {
                    byte[] buffer = conv.Import(_value, TemplateFormat.MK_ISO_FMR, (byte)MinutiaeListType.MERTEMPLATE_CONVENTION);

                    using (TemplateCompressor ckf = new TemplateCompressor())
                    {
                        _value = null;
                        _value = ckf.Compress(buffer, requestedSize);
                    }
                }
            }
        }
        #endregion
    }
}
