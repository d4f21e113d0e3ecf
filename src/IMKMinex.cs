/*
 * Dispatch interface that codes an image into a MINEX template and takes the height before the
 * width.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(true)]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[Guid("97490A75-A55F-495F-8D87-F89174E8CFC6")]
public interface IMKMinex
{
    [DispId(1)]
    Int16 CodeToMinexFormat([In, MarshalAs(UnmanagedType.Struct)]object i_varImage, [In] Int16 i_sImageHeight, [In] Int16 i_sImageWidth, [In] Int16 i_sFingerPos, [In] Int16 i_sImpressionType, out object o_varMinexTemplate);
}
