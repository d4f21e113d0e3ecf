using System;
using System.Runtime.InteropServices;

/// <summary>
/// The ActiveM Kit Minutiae object contains methods and properties you need when 
/// working with Minutiae.
/// </summary>
[ComVisible(true)]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[Guid("71282686-6B02-4604-B796-CFA328F25BB8")]
public interface IMKMinutiae
{
    /// <summary>
    ///  Returns the minutiae size in bytes.
    /// </summary>
    [DispId(1)]
    Int16 size { get; }

    /// <summary>
    /// Returns the raw minutiae data.
    /// </summary>
    [DispId(2)]
    object rawDataAsVariant { get; }

    /// <summary>
    /// Saves the minutiae to the file specified by the filename method argument.
    /// </summary>
    [DispId(3)]
    void Save([In] [MarshalAs(UnmanagedType.BStr)] string filename);

    /// <summary>
    /// data is passed by reference and may be rewritten; type selects how the variant is
    /// interpreted.
    /// </summary>
    [DispId(4)]
    void SetRawData([In] int type, [In][Out][MarshalAs(UnmanagedType.Struct)]ref object data);

    /// <summary>
    /// Returned as an int, not as the minutiae bytes; use rawDataAsVariant to get the data.
    /// </summary>
    [DispId(5)]
    int buffer { get; }

    [DispId(6)]
    void Compress();

    [DispId(7)]
    void Uncompress();

    [DispId(8)]
    void Clear();

    /// <summary>
    /// The image dimensions the minutiae were coded from; set them with SetImageSize.
    /// </summary>
    [DispId(9)]
    int SizeImageX { get; }

    [DispId(10)]
    int SizeImageY { get; }

    [DispId(11)]
    object DirectionalMatrix{ get; set; }
    [DispId(12)]
    object ClassificationStruct { get; set; }

    [DispId(13)]
    void SetImageSize([In] Int16 sizeX, [In] Int16 sizeY);

    [DispId(14)]
    void Load([In][MarshalAs(UnmanagedType.BStr)] string filename);

    /// <summary>
    /// Compresses the minutiae toward requestedSize bytes, where Compress takes no target.
    /// </summary>
    [DispId(15)]
    void CompressEx([In] Int16 requestedSize);

}
