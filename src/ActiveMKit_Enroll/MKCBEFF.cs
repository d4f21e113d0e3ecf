/*
 * Wraps one MorphoKit CBEFF record for COM clients, holding header fields and a biometric data
 * block between calls. Each header property returns null while its field is unset and passes
 * values through as object, so callers must supply boxed values of the exact target type. Write
 * and Load convert between the record and a byte buffer in one of two BIR layouts. Save and
 * LoadFromFile add file input and output on top of them, and Clear resets the record.
 */
namespace ActiveMKit_Enroll
{
  using System;
  using System.IO;
  using System.Runtime.InteropServices;
  using Sagem.MorphoKit;
  
  [Guid("20890077-1432-496A-A114-804C346E5F05")]
  [ComVisible(true)]
  public class MKCBEFF : IMKCBEFF
  {
    #region IMKCBEFF private attributes

    /// <summary>
    /// All properties, Write, Load and Clear act on this one record.
    /// </summary>
    private Sagem.MorphoKit.CBEFF _cbeff = new Sagem.MorphoKit.CBEFF();
    #endregion
    #region IMKCBEFF Members

    public object FormatType
    {
      get
      {
        // The getter reports null rather than a default value when the field has not been set.
        if (_cbeff.FormatTypeIsSet)
          return _cbeff.FormatType;
        else
          return null;
      }
      set
      {
        // Unboxing to uint needs a boxed uint. A null or a different boxed type throws, and since
        // only MorphoKitException is swallowed, a rejected library value just leaves the field
        // unchanged.
        try
        {
          _cbeff.FormatType = (uint)value;
        }
        catch (MorphoKitException)
        {
        }
      }
    }

    public object FormatOwner
    {
      get
      {
        if (_cbeff.FormatOwnerIsSet)
          return _cbeff.FormatOwner;
        else
          return null;
      }
      set
      {
        try
        {
          _cbeff.FormatOwner = (uint)value;
        }
        catch (MorphoKitException)
        {
        }
      }
    }

    public object EncryptionOptions
    {
      get
      {
        if (_cbeff.EncryptionOptionIsSet)
          return _cbeff.EncryptionOption;
        else
          return null;
      }
      set
      {
        try
        {
          _cbeff.EncryptionOption = (EncryptionOption)value;
        }
        catch (MorphoKitException)
        {
        }
      }
    }

    public object IntegrityOptions
    {
      get
      {
        if (_cbeff.IntegrityOptionIsSet)
          return _cbeff.IntegrityOption;
        else
          return null;
      }
      set
      {
        try
        {
          _cbeff.IntegrityOption = (IntegrityOption)value;
        }
        catch (MorphoKitException)
        {
        }
      }
    }

    public object BiometricType
    {
      get
      {
        if (_cbeff.BiometricTypeIsSet)
          return _cbeff.BiometricType;
        else
          return null;
      }
      set
      {
        try
        {
          _cbeff.BiometricType = (Sagem.MorphoKit.BiometricType)value;
        }
        catch (MorphoKitException)
        {
        }
      }
    }

    public object ProcessedLevel
    {
      get
      {
        if (_cbeff.ProcessedLevelIsSet)
          return _cbeff.ProcessedLevel;
        else
          return null;
      }
      set
      {
        try
        {
          _cbeff.ProcessedLevel = (Sagem.MorphoKit.ProcessedLevel)value;
        }
        catch (MorphoKitException)
        {
        }
      }
    }

    public object Purpose
    {
      get
      {
        if (_cbeff.PurposeIsSet)
          return _cbeff.Purpose;
        else
          return null;
      }
      set
      {
        try
        {
          _cbeff.Purpose = (Sagem.MorphoKit.Purpose)value;
        }
        catch (MorphoKitException)
        {
        }
      }
    }

    public object Quality
    {
      get
      {
        if (_cbeff.QualityIsSet)
          return _cbeff.Quality;
        else
          return null;
      }
      set
      {
        try
        {
          _cbeff.Quality = (Sagem.MorphoKit.Quality)value;
        }
        catch (MorphoKitException)
        {
        }
      }
    }

    public object BiometricDataBlock
    {
        get
        {
            byte[] bdb = _cbeff.BiometricDataBlock;
            // An empty block reads as null, the same as an unset header field.
            if (bdb.GetLength(0) > 0)
                return bdb;
            else
                return null;
        }
        set
        {
            try
            {
                // A value that is not a byte array is passed on as null.
                _cbeff.BiometricDataBlock = value as byte[];
            }
            catch (MorphoKitException)
            {
            }
        }
    }

    /// <summary>
    /// Write and Load return the 0x30 code when the type is neither BIR layout.
    /// </summary>
    private enum Errors
    {
        MKCBEFF_Error_Invalid_CBEFF_Type = 0x30,
        MKCBEFF_Error_NotImplemented = 0x63
    }

    public short Write(
            [In]
            int i_Type,
            out object o_Buffer
            )
    {
        short s;

        // o_Buffer stays null whenever the type is rejected.
        o_Buffer = null;

        ICBEFFResult res;
        if( i_Type == (int)BIR_Type.MK_BIR )
        {
            res = _cbeff.Write(BIR_Type.MK_BIR);
        }
        else if( i_Type == (int)BIR_Type.MK_STD_BIR )
        {
            res = _cbeff.Write(BIR_Type.MK_STD_BIR);
        }
        else
        {
            s = Convert.ToInt16(Errors.MKCBEFF_Error_Invalid_CBEFF_Type);
            return s;
        }

        o_Buffer = res.Buffer;
        // For an accepted type, the status is the library's own result code converted to short.
        s = Convert.ToInt16(res.Result);

        return s;
    }


    public short Load([In] object i_Buffer, [In] int i_Type)
    {
        BIR_Type birType;

        if (i_Type == (int)BIR_Type.MK_BIR)
        {
            birType = BIR_Type.MK_BIR;
        }
        else
        {
            if (i_Type == (int)BIR_Type.MK_STD_BIR)
            {
                birType = BIR_Type.MK_STD_BIR;
            }
            else
            {
                return Convert.ToInt16(Errors.MKCBEFF_Error_Invalid_CBEFF_Type);
            }
        }

        // A buffer that is not a byte array reaches the library as null, and the library's result
        // code is returned.
        int res = _cbeff.Load(i_Buffer as byte[], birType);
        return Convert.ToInt16(res);
    }

    public void Clear()
    {
        // Clearing resets the shared record that later property reads and writes see.
        _cbeff.Clear();
    }

    /// <summary>
    /// Writes what Write makes to the file, and returns Write's status.
    /// </summary>
    public short Save([In] int i_Type,
                      [In] string filename)
    {
      object buffer;
      short s = Write(i_Type, out buffer);
      // On a nonzero status no file is written.
      if (s == 0)
        File.WriteAllBytes(filename, (byte[])buffer);
      return s;
    }

    public short LoadFromFile([In] string filename, [In] int i_Type)
    {
      // File read errors surface as exceptions, not as a status code.
      return Load(File.ReadAllBytes(filename), i_Type);
    }
    #endregion
  }
}
