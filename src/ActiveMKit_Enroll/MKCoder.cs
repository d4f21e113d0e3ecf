/*
 * Turns a raw fingerprint image into a MORPHO_PK_NORMAL template for COM clients, reporting the
 * outcome through the codes in Errors rather than through exceptions. CoderType picks the
 * algorithm, and Coding applies it to a new library coder on each call. Coding_vbs wraps Coding
 * for callers that pass boxed values.
 */
namespace ActiveMKit_Enroll
{
  using System;
  using Sagem.MorphoKit;

  using System.Runtime.InteropServices;

  [Guid("BB794D04-DCB2-427C-89E4-9A9CC7B7DFF3")]
  [ComVisible(true)]
  public class MKCoder : IMKCoder
  {
    #region IMKCODER private attributes

    /// <summary>
    /// The default of 2 selects the fast algorithm.
    /// </summary>
    private short _CoderAlgorithm = 2;
    #endregion

    #region MKCODER PRIVATE ENUM
    /// <summary>
    /// Coding returns these values as short, and all of them fit in 16 bits.
    /// </summary>
    private enum Errors
    {
        MK_SUCCESS = 0x1001,
        MK_INTERNAL_ERROR = 0x1003,
        MK_NO_ERROR = 0x1007,
        MK_BAD_PARAMETER = 0x3001,
        MK_NO_MINUTIAE = 0x4004,
        MK_ALLOC_ERROR = 0x4005,
        MK_LICENCE_ERROR = 0x4006
    }
    #endregion

    #region IMKCODER PUBLIC FUNCTIONS
    public short Coding([In] /* IMKImage */object rawImage,
      [In] short sizeX, [In] short sizeY,
      out /* IMKMinutiae */object minutiae,
      out short quality)
    {
        MKCoder.Errors s = Errors.MK_SUCCESS;

        using (Sagem.MorphoKit.Coder pkCoder = new Sagem.MorphoKit.Coder())
        {
            switch (_CoderAlgorithm)
            {
                case 1:
                    pkCoder.CoderAlgorithm = CoderAlgorithm.MORPHO_NORMAL_COMPACT_COMP_CODE;
                    break;
                case 2:
                    pkCoder.CoderAlgorithm = CoderAlgorithm.MORPHO_FAST_COMPACT_COMP_CODE;
                    break;
                case 10:
                    pkCoder.CoderAlgorithm = CoderAlgorithm.MORPHO_ACCURATE_COMPACT_COMP_CODE;
                    break;
                default:
                    pkCoder.CoderAlgorithm = CoderAlgorithm.MORPHO_FAST_COMPACT_COMP_CODE;
                    break;
            }
            pkCoder.TemplateFormat = TemplateFormat.MORPHO_PK_NORMAL;
            try
            {
                // Each image size must be 1 to 2048. Anything else returns MK_BAD_PARAMETER
                // without calling the library.
                if ( sizeX > 2048  || sizeX <= 0 || sizeY > 2048 || sizeY <= 0)
                {
                    minutiae = null;
                    quality = 0;
                    s = Errors.MK_BAD_PARAMETER;
                }
                else
                {
                    // A raw image that is not a byte array is passed to the library as null.
                    ICoderResult result = pkCoder.Enroll(rawImage as byte[], sizeX, sizeY, 2 /*Right Index Finger*/ );


                    // A quality of 0 is treated as no usable template, even if the library
                    // returned one.
                    if (result.Quality == 0)
                    {
                        minutiae = null;
                        quality = 0;
                        s = Errors.MK_NO_MINUTIAE;
                    }
                    else
                    {
                        minutiae = result.Template;
                        quality = result.Quality;
                        s = Errors.MK_SUCCESS;
                    }

                }
            }
            catch (MorphoKitException e)
            {
                // The out values are cleared before the error is mapped, so callers never receive
                // a partial template with a failure code.
                minutiae = null;
                quality = 0;
                // Library errors that are not listed here map to MK_INTERNAL_ERROR.
                s = Errors.MK_INTERNAL_ERROR;
                switch (e.ErrorCode)
                {
                    case 0x00000002: //MK_ERR_NO_FREE_MEMORY
                        s = Errors.MK_ALLOC_ERROR;
                        break;
                    case 0x000000006:
                        s = Errors.MK_LICENCE_ERROR;
                        break;
                    case 0x00000066: /* MK_ERR_INVALID_PARAMETER */
                        s = Errors.MK_BAD_PARAMETER;
                        break;
                    default:
                        s = Errors.MK_INTERNAL_ERROR;
                        break;
                }
            }
        }
        return (short)s;
    }
    #endregion

    #region IMKCODER PUBLIC PROPERTIES

    public short CoderType
    {
      set
      {
        // Only the low 7 bits count, so 129 stores 1. Any other result than 1, 2 or 10 is ignored.
        short coderType = (short)(value & 0x7F);

        if (coderType == 1 || coderType == 2 || coderType == 10)
        {
          this._CoderAlgorithm = coderType;
        }
      }
      get
      {
        return this._CoderAlgorithm;
      }
    }

    private short _DisplayError;
    public short DisplayError
    {
      set
      {
        _DisplayError = value;
      }
      get
      {
        return _DisplayError;
      }
    }
    #endregion



    #region MKCODER HELPER FUNCTIONS

    public object Coding_vbs([In] object rawImage, [In] object sizeX, [In] object sizeY, out object minutiae, out object quality)
    {
      object status;
      short t_quality = 0;
      // The sizes must arrive as boxed shorts, because a boxed int or any other type throws
      // InvalidCastException here.
      short t_sizeX = (short)sizeX;
      short t_sizeY = (short)sizeY;
      status = Coding(rawImage, t_sizeX, t_sizeY, out minutiae, out t_quality);
      quality = t_quality;
      // The status is returned boxed, and quality is boxed into its out parameter.
      return status;
    }
    #endregion

  }
}
