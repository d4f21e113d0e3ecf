/*
 * Declares the dispatch interface of an image object that holds a buffer. Callers create or load
 * the buffer, transform it in place, and export it as raw data, WSQ data, BMP or files in a
 * numbered format. Sizes and the band count are read-only and reflect the current buffer.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(true)]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[Guid("0DE3A995-9DEE-41D3-AB0E-B4879A2DE7FD")]
public interface IMKImage
{
    [DispId(1)]
    void Create(
        [In] Int16 sizeX, 
        [In] Int16 sizeY,
        [In] Int16 numberOfBands);

    [DispId(2)]
    void SaveBmp(
        [In] [MarshalAs(UnmanagedType.BStr)]
        string filename);

    /** Returns the image's width.
    */
    [DispId(3)]
    Int16 sizeX
    {
        get;
    }

    /** Image's height
    */
    [DispId(4)]
    Int16 sizeY
    {
        get;
    }

    /** Image format (1 or 3).  */
    [DispId(5)]
    Int16 numberOfBands
    {
        get;
    }


    /** Image size in pixel */
    [DispId(6)]
    Int32 pixels
    {
        get;
    }

    /** Returns the WSQ image for the internal image buffer.
     */
    [DispId(7)]
    object get_wsq_image();

    /** Returns the raw image for the internal image buffer.
     */
    [DispId(8)]
    object get_raw_image();

    [DispId(9)]
    void Grayscale();

    [DispId(10)]
    void Rotate90(
        [In] short clockWise);

    [DispId(11)]
    void Flip();

    [DispId(12)]
    void SaveFile(
        [In][MarshalAs(UnmanagedType.BStr)] string filePath,
        [In] int imageFormat);

    /// <summary>
    /// Loads raw pixels, so the caller must give the dimensions and the bytes per pixel.
    /// </summary>
    [DispId(13)]
    void ReadFile(
        [In] [MarshalAs(UnmanagedType.BStr)] string filePath,
        [In] int sizeX,
        [In] int sizeY,
        [In] int nbBytePerPixel);

    /// <summary>
    /// imageFormat is a plain int here and in SaveFile and SetImage.
    /// </summary>
    [DispId(14)]
    object GetImage(
       [In]int imageFormat);

    /// <summary>
    /// newImage is marshalled as a VARIANT, and its layout must match the given size and bytes per
    /// pixel.
    /// </summary>
    [DispId(15)]
    void SetImage(
       [In]int imageFormat,
       [In]int sizeX,
       [In]int sizeY,
       [In]int nbBytePerPixel,
       [In][MarshalAs(UnmanagedType.Struct)]object newImage);

    [DispId(16)]
    int CompressionFactor { get; set; }

}
