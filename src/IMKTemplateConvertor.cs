/*
 * Dispatch interface that moves minutiae between formats: export, import, or a direct conversion
 * between two format codes. Every method returns a short status, and each carries a VARIANT that
 * is passed by reference for extra parameters.
 */
using System;
using System.Runtime.InteropServices;

/// <py> This object converts minutiae format. </py>
[Guid("12532440-5d2a-4a47-b002-8ca4a6a7932b")]
[ComVisible(true)]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
public interface IMKTemplateConvertor
{
    /// <summary>
    /// Formats and finger position are passed as untyped objects, and the exported buffer is
    /// returned as a VARIANT.
    /// </summary>
    [DispId(1)]
    Int16 ExportMinutiae(
        [In] object i_PkCF, 
        [In] object i_FingerPos, 
        [In] object i_ExportedFormat,
        [MarshalAs(UnmanagedType.Struct)]out object o_ExportedBuffer, 
        [In][Out][MarshalAs(UnmanagedType.Struct)]ref object io_ExtendedParam);

    /// <summary>
    /// The caller gives the template's size in bytes; the finger position and the minutiae come
    /// back as VARIANT out parameters.
    /// </summary>
    [DispId(2)]
    Int16 ImportMinutiae(
                    [In] object i_Template, 
                    [In] Int16 i_Size, 
                    [In] object i_ImportedFormat,
                    [MarshalAs(UnmanagedType.Struct)]out object o_FingerPos, 
                    [MarshalAs(UnmanagedType.Struct)]out object o_PkCF, 
                    [In][Out][MarshalAs(UnmanagedType.Struct)]ref object io_ExtendedParam);

    /// <summary>
    /// Unlike the other two methods, the formats here are typed Int16 codes.
    /// </summary>
    [DispId(3)]
    Int16 ConvertMinutiae(
        [In] object i_Template, 
        [In] Int16 i_ImportedFormat, 
        [In] Int16 i_ExportedFormat,
        [MarshalAs(UnmanagedType.Struct)]out object o_ExportedBuffer, 
        [In] object i_FingerPos, 
        [In][Out][MarshalAs(UnmanagedType.Struct)]ref object io_ExtendedParam);
}
