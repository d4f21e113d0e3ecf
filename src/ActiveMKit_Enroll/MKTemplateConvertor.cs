/*
 * Exposes template import, export and conversion to COM as short status codes from the Errors
 * enum. A MorphoKitException is mapped to internal error or bad parameter; any other error code
 * becomes internal error. Format arguments are resolved by GetTemplateFormat, by name or by
 * number. ExportMinutiae uses only the first template and finger position. ImportMinutiae splits a
 * multi-template buffer and imports each piece, and ConvertMinutiae converts in one call.
 */
using System;
using System.Runtime.InteropServices;
using Sagem.MorphoKit;

namespace ActiveMKit_Enroll
{
    [Guid("7E13413B-F868-4D16-8359-A7662D0CD51B")]
    [ComVisible(true)]
    public class MKTemplateConvertor : IMKTemplateConvertor
    {
	    #region OLD MKTemplateConvertor interface
        /// <summary>
        /// Status values returned to COM callers. MKErrors codes from caught exceptions are
        /// translated into these.
        /// </summary>
        private enum Errors
        {
            MK_SUCCESS = 4097,
            MK_INTERNAL_ERROR = 4099,
            MK_BAD_PARAMETER = 12289
        }

        #region IMKTemplateConvertor Members

        public short ExportMinutiae([In] object i_PkCF, [In] object i_FingerPos, [In] object i_ExportedFormat, out object o_ExportedBuffer,
	        [In, Out] ref object io_ExtendedParam)
        {
	        Errors error = Errors.MK_BAD_PARAMETER; // default error code

            using (Converter conv = new Converter())
            {
                // testing test coorectness
                IntPtr[] ckf = i_PkCF as IntPtr[];
                byte[] fp = i_FingerPos as byte[];
                TemplateFormat format = GetTemplateFormat(i_ExportedFormat);

                // A non-IntPtr[] or non-byte[] argument makes ckf or fp null, and the count 0: the
                // result is then MK_BAD_PARAMETER.
                int count = (ckf != null && fp != null) ? ckf.GetLength(0) : 0;

                // count is the smaller of the two array lengths; for example, three pointers and
                // one finger position give 1. Only element 0 of each array is exported.
                if (count > 0 && fp.GetLength(0) < count)
                    count = fp.GetLength(0);

                if (count > 0)
                {
                    try
                    {
                        // ckf[0] is a COM IUnknown pointer. If the object behind it is not a
                        // byte[], null is passed to Export.
                        o_ExportedBuffer = conv.Export(Marshal.GetObjectForIUnknown(ckf[0]) as byte[], fp[0], format);
                        error = Errors.MK_SUCCESS;
                    }
                    catch (MorphoKitException myEx)
                    {
                        switch (myEx.ErrorCode)
                        {
                            case (int)MKErrors.MK_INTERNAL_ERROR:
                                error = Errors.MK_INTERNAL_ERROR;
                                break;
                            case (int)MKErrors.MK_BAD_PARAMETER:
                                error = Errors.MK_BAD_PARAMETER;
                                break;
                            default:
                                error = Errors.MK_INTERNAL_ERROR;
                                break;
                        }

                        o_ExportedBuffer = null;
                    }
                }
                else
                    o_ExportedBuffer = null;
            }

            return (short)error;
	    }

        /// <summary>
        /// i_Size and the incoming io_ExtendedParam are not read. fingerPos stays zero-filled, so
        /// every piece is imported with position 0. On success o_PkCF holds one imported template
        /// per piece, and on an exception it is null. o_FingerPos and io_ExtendedParam are always
        /// set to null.
        /// </summary>
        public short ImportMinutiae([In] object i_Template, [In] short i_Size, [In] object i_ImportedFormat, out object o_PkCF, out object o_FingerPos,
	        [In, Out] ref object io_ExtendedParam)
        {
	        Errors error = Errors.MK_BAD_PARAMETER; // default error code

            using (Converter conv = new Converter())
            {
                TemplateFormat format = GetTemplateFormat(i_ImportedFormat);

                // Split buffer into an array (one CKF per elt)

                byte[][] array = conv.Split(i_Template as byte[], format);

                // An empty split gives count 0, empty output arrays and MK_SUCCESS.
                int count = array.GetLength(0);
                object[] arrayCkf = new object[count];

                byte[] fingerPos = new byte[count];

                try
                {
                    for (int i = 0; i < count; ++i)
                    {
                        // Import
                        arrayCkf[i] = conv.Import(array[i], format, fingerPos[i]);
                    }
                    error = Errors.MK_SUCCESS;
                }
                catch (MorphoKitException myEx)
                {
                    switch (myEx.ErrorCode)
                    {
                        case (int)MKErrors.MK_INTERNAL_ERROR:
                            error = Errors.MK_INTERNAL_ERROR;
                            break;
                        case (int)MKErrors.MK_BAD_PARAMETER:
                            error = Errors.MK_BAD_PARAMETER;
                            break;
                        default:
                            error = Errors.MK_INTERNAL_ERROR;
                            break;
                    }

                    arrayCkf = null;
                }

                o_PkCF = arrayCkf;
                o_FingerPos = null;
                io_ExtendedParam = null;
            }
            return (short)error;
		}

        public short ConvertMinutiae([In] object i_Template, [In] short i_ImportedFormat, [In] short i_ExportedFormat, 
		out object o_ExportedBuffer, [In] object i_FingerPos, [In, Out] ref object io_ExtendedParam)
        {
	        // Status starts as success; only a MorphoKitException changes it.
	        Errors error = Errors.MK_SUCCESS;

            io_ExtendedParam = null;

            using (Converter conv = new Converter())
            {
                try
                {
                    // The finger position may come as any whole number: byte, short or int.
                    byte fg = Convert.ToByte(i_FingerPos);

                    o_ExportedBuffer = conv.Convert(i_Template as byte[],
                                                 GetTemplateFormat(i_ImportedFormat),
                                                 fg,
                                                 GetTemplateFormat(i_ExportedFormat));
                }
                catch (MorphoKitException myEx)
                {
                    switch (myEx.ErrorCode)
                    {
                        case (int)MKErrors.MK_INTERNAL_ERROR:
                            error = Errors.MK_INTERNAL_ERROR;
                            break;
                        case (int)MKErrors.MK_BAD_PARAMETER:
                            error = Errors.MK_BAD_PARAMETER;
                            break;
                        default:
                            error = Errors.MK_INTERNAL_ERROR;
                            break;
                    }
                    o_ExportedBuffer = null;
                }
            }
            return (short)error;
		}

        // Converts the value of a EnrollTemplateFormat value to Sagem.MorphoKit.TemplateFormat.
        private TemplateFormat GetTemplateFormat(object i_Format)
        {
            // Names are matched on ToString, so a string and an enum member printing as ANSI_378
            // both match. -2 marks an unknown name and -3 a MarshalDirectiveException.
            short format = -1;

            try
            {
                switch (i_Format.ToString())
                {
                    case "ANSI_378":
                        format = (short)TemplateFormat.MK_ANSI_378;
                        break;
                    case "ISO_FMR":
                        format = (short)TemplateFormat.MK_ISO_FMR;
                        break;
                    case "ISO_FMC_NS":
                        format = (short)TemplateFormat.MK_ISO_FMC_NS;
                        break;
                    case "ISO_FMC_CS":
                        format = (short)TemplateFormat.MK_ISO_FMC_CS;
                        break;
                    default:
                        format = -2;

                        break;
                }
            }
            catch (MarshalDirectiveException)
            {
                format = -3;
            }

            // Unrecognised names fall back to reading the argument as a numeric format: a short, an
            // int or a numeric string.
            if ( format < 0 )
            {
                // For example, "ISO_FMR" maps by name, while 2 or "2" is converted and cast to
                // TemplateFormat directly. An unknown non-numeric name makes Convert.ToInt16
                // throw.
                format = Convert.ToInt16(i_Format);
            }

            return (TemplateFormat) format;
        }
 
        #endregion

   	    #endregion  
    }
}
