/*
 * Wraps a WSQ codec class from the MorphoKit library as a COM object and turns its exceptions into
 * short status codes that callers can read. Compress and Decompress each create a WSQ instance for
 * one call and dispose it when the call ends, so no codec state is kept between calls. Library
 * error codes 2 and 3 are mapped to the codes in Errors. Any other library code is passed through
 * unchanged. Decompress_vbs forwards to Decompress and boxes the results as objects for script
 * callers.
 */
namespace ActiveMKit_Enroll
{

    using System;
    using Sagem.MorphoKit;
    using System.Runtime.InteropServices;


    [ComVisible(true)]
    [Guid("EBB63CCC-CF3C-460E-9135-079E12E1656C")]
    public class MKWsq : IMKWsq
    {
        /// <summary>
        /// Library error codes that are translated into the Errors values returned to COM callers;
        /// all other library codes are returned as they are.
        /// </summary>
        private const int MorphoKitLicenceError = 2;
        private const int MorphoKitBadParameter = 3;
        /// <summary>
        /// Fixed compression rate passed to the codec on every Compress call, since callers have no
        /// way to set it.
        /// </summary>
        private const int CompressionRate = 12;

        /// <summary>
        /// Status values returned through the COM interface; MK_SUCCESS marks a call that
        /// completed.
        /// </summary>
        private enum Errors
        {
            MK_OK = 0,
            MK_SUCCESS = 4097,
            MK_LICENCE_ERROR = 9045,
            MK_BAD_PARAMETER = 12289
        }

        public short Compress([In] object rawImage
                              , [In] short sizeX
                              , [In] short sizeY
                              , out object wsqImage)
        {
            // Starts as MK_BAD_PARAMETER, so an exception that is not a MorphoKitException returns
            // this code.
            short status = (short)Errors.MK_BAD_PARAMETER;

            using (WSQ wsq = new WSQ())
            {
                try
                {
                    // If rawImage is not a byte array, the as cast yields null. Negative sizes
                    // wrap when cast to uint: a sizeX of -1 reaches the codec as 4294967295.
                    wsqImage = wsq.Compress(rawImage as byte[], (uint)sizeX, (uint)sizeY, CompressionRate);

                    status = (short)Errors.MK_SUCCESS;
                }
                catch (MorphoKitException exception)
                {
                    // A library code of 2 becomes 9045 and a code of 3 becomes 12289. Any other
                    // code, for example 5, is returned as 5.
                    switch (exception.ErrorCode)
                    {
                        case MorphoKitLicenceError:
                            status = (short)Errors.MK_LICENCE_ERROR;
                            break;
                        case MorphoKitBadParameter:
                            status = (short)Errors.MK_BAD_PARAMETER;
                            break;
                        default:
                            status = (short)exception.ErrorCode;
                            break;
                    }

                    // C# requires every out parameter to be assigned before the method returns, so
                    // each failure path sets it to null.
                    wsqImage = null;
                }
                catch
                {
                    wsqImage = null;
                }
            }


            return status;
        }

        public short Decompress([In] object wsqImage
                              , out object rawImage
                              , out short sizeX
                              , out short sizeY)
        {
            short status = (short)Errors.MK_BAD_PARAMETER;

            using (WSQ wsq = new WSQ())
            {
                try
                {
                    IDecompressedImage wsqImageRaw = wsq.Decompress(wsqImage as byte[]);

                    // Width and height come back as shorts, so they are cast down from the decoded
                    // image's properties.
                    sizeX = (short)wsqImageRaw.Width;
                    sizeY = (short)wsqImageRaw.Height;
                    rawImage = wsqImageRaw.ImageBuffer;

                    status = (short)Errors.MK_SUCCESS;
                }
                catch (MorphoKitException exception)
                {
                    // The code is cast first and then compared, which gives the same mapping as
                    // the switch in Compress.
                    status = (short)exception.ErrorCode;
                    if (status == MorphoKitLicenceError)
                    {
                        status = (short)Errors.MK_LICENCE_ERROR;
                    }
                    else if (status == MorphoKitBadParameter)
                    {
                        status = (short)Errors.MK_BAD_PARAMETER;
                    }

                    // Resets all three outputs so that a failed call returns null and zero sizes
                    // rather than partial results.
                    rawImage = null;
                    sizeX = 0;
                    sizeY = 0;
                }
                catch
                {
                    rawImage = null;
                    sizeX = 0;
                    sizeY = 0;
                }
            }
            return status;
        }

        /// <summary>
        /// Late-bound script callers handle out parameters as variants, so the short sizes and the
        /// status are returned boxed as objects.
        /// </summary>
        public object Decompress_vbs([In] object wsqImage, out object rawImage, out object sizeX, out object sizeY)
        {
            short sizeXRaw = 0;
            short sizeYRaw = 0;

            short status = Decompress(wsqImage, out rawImage, out sizeXRaw, out sizeYRaw);

            sizeX = sizeXRaw;
            sizeY = sizeYRaw;

            return status;
        }
    }
}
