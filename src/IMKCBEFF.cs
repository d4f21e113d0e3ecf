using System;
using System.Runtime.InteropServices;

/// <summary>
/// Provides methods and
/// properties for managing CBEFF structured data.
/// </summary>
[ComVisible(true)]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[Guid("3D471415-1272-4CDF-BA05-3AB2EEB05B43")]
public interface IMKCBEFF
{
    /// <summary>
    /// The CBEFF format type.
    /// </summary>
    [DispId(1)]
    object FormatType { get; set; }
    /// <summary>
    /// All header fields are variants, so scripting clients can set them without typed marshalling.
    /// </summary>
    [DispId(2)]
    object FormatOwner { get; set; }
    [DispId(3)]
    object EncryptionOptions { get; set; }
    [DispId(4)]
    object IntegrityOptions { get; set; }
    [DispId(5)]
    object BiometricType { get; set; }
    [DispId(6)]
    object ProcessedLevel { get; set; }
    [DispId(7)]
    object Purpose { get; set; }
    [DispId(8)]
    object Quality { get; set; }
    [DispId(9)]
    object BiometricDataBlock { get; set; }

    //methods
    /// <summary>
    /// Encodes the biometric data block into a CBEFF structure of the given type.
    /// </summary>
    /// <param name="i_Type">the type of CBEFF structure.</param>
    /// <param name="o_Buffer">the encoded CBEFF structure.</param>
    [DispId(10)]
    Int16 Write([In] int i_Type, out object o_Buffer);

    /// <summary>
    /// Load and LoadFromFile take the CBEFF type after the source, the reverse of Write and Save.
    /// Keep this argument order when calling.
    /// </summary>
    [DispId(11)]
    Int16 Load([In] object i_Buffer, [In] int i_Type);


    /// <summary>
    /// Clears the header fields and the data block, ready for a new Load.
    /// </summary>
    [DispId(12)]
    void Clear();

    /// <summary>
    /// Returns a status code instead of throwing, like Write.
    /// </summary>
    [DispId(13)]
    Int16 Save([In] int i_Type, [In][MarshalAs(UnmanagedType.BStr)] string filename);

    [DispId(14)]
    Int16 LoadFromFile([In][MarshalAs(UnmanagedType.BStr)] string filename, [In] int i_Type);
}
