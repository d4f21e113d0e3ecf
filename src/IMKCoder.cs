using System;
using System.Runtime.InteropServices;

/// <summary>
/// <b>Description :</b> The ActiveM Kit Coder object contains methods and properties you need when 
/// working with a  biometric image coder.
/// <br><b>Keywords :</b> Coder,Biometrie,creation de gabarit,acquisition.</br>
/// </summary>
[ComVisible(true)]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[Guid("880576C2-AFAD-42B3-9E7C-6CD496AC25D0")]
public interface IMKCoder
{
    /// <summary>
    /// Returns a status code. The minutiae come back as a variant and the quality as a short.
    /// </summary>
    [DispId(1)]
    short Coding(
        [In][MarshalAs(UnmanagedType.Struct)] object rawImage,
        [In] short sizeX,
        [In] short sizeY,
        out Object minutiae,
        out Int16 quality);

    /// <summary>
    /// Selects the coding algorithm; the values are defined by the implementation.
    /// </summary>
    [DispId(2)]
    short CoderType
    {
        get;
        set;
    }

    [DispId(3)]
    short DisplayError
    {
        get;
        set;
    }

    /// <summary>
    /// Scripting variant of Coding: the sizes come in as variants and the results go out as
    /// variants.
    /// </summary>
    [DispId(4)]
    object Coding_vbs(
      [In] [MarshalAs(UnmanagedType.Struct)] object rawImage, 
      [In] object sizeX, 
      [In] object sizeY, 
      out object minutiae, 
      out object quality);
}
