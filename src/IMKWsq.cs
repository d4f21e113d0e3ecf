/*
 * Dispatch interface for WSQ compression and decompression with short status codes, plus a
 * variant-only decompress for script callers.
 */
using System;
using System.Runtime.InteropServices;
[ComVisible(true)]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[Guid("807DAB0F-3373-4550-9036-694C0A49A99A")]
public interface IMKWsq
{
    [DispId(1)]
    Int16 Compress([In] object rawImage, [In] Int16 sizeX, [In] Int16 sizeY, out object wsqImage);

    [DispId(2)]
    Int16 Decompress([In] object wsqImage, out object rawImage, out Int16 sizeX, out Int16 sizeY);

    [DispId(3)]
    object Decompress_vbs([In] object wsqImage, out object rawImage, out object sizeX, out object sizeY);
}
