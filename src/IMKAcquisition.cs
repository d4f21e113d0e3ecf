/*
 * Declares the dispatch interface of a fingerprint acquisition object for COM clients. Run
 * acquires into an IMKImage and fills or compares IMKMinutiae objects, RunNoMatch does the same
 * without a reference, and Authentify compares two minutiae sets and returns a short. The
 * remaining members are settings read or written before a run, and results read after it. Each
 * DispId is the dispatch identifier that clients invoke, so the numbers must stay unique and must
 * not change.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(true)]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[Guid("625506C6-0E49-4BDA-902A-5A2D57E65D22")]
public interface IMKAcquisition
{

    /// <summary>
    /// The image and the two minutiae sets are marshalled as COM interface pointers, so the caller
    /// passes existing objects for the run to fill or read.
    /// </summary>
    [DispId(1)]
    void Run([In, MarshalAs(UnmanagedType.Interface)] IMKImage image, [In, MarshalAs(UnmanagedType.Interface)] IMKMinutiae pks, [In, MarshalAs(UnmanagedType.Interface)] IMKMinutiae refpks);

    [DispId(2)]
    string IPAddress { get; set; }

    [DispId(3)]
    short qualityThreshold { get; set; }

    [DispId(4)]
    short matchingThreshold { get; set; }

    /// <summary>
    /// Read-only results; the setters for the matching thresholds sit beside them.
    /// </summary>
    [DispId(5)]
    short qualityScore { get; }
    [DispId(6)]
    short matchingScore { get; }

    /// <summary>
    /// Read-only; callers read it after a run to learn the outcome.
    /// </summary>
    [DispId(7)]
    short status { get; }
    [DispId(8)]
    short imageSource { get; set; }
    [DispId(9)]
    float anamorphismX { get; set; }
    [DispId(10)]
    float anamorphismY { get; set; }

    [DispId(11)]
    short channel { get; set; }
    [DispId(12)]
    short standard { get; set; }

    [DispId(13)]
    short offsetX { get; set; }

    [DispId(14)]
    short offsetY { get; set; }

    [DispId(15)]
    short contrast { get; set; }

    [DispId(16)]
    short brightness { get; set; }

    [DispId(17)]
    short invertVideo { get; set; }

    [DispId(18)]
    short differenceImage { get; set; }

    [DispId(19)]
    int selectDriver { get; set; }

    [DispId(20)]
    short halfSize { get; set; }

    [DispId(21)]
    short fingerDetection { get; set; }

    [DispId(22)]
    string FingerCaption { get; set; }

    [DispId(23)]
    short OnlyOneMatching { get; set; }

    [DispId(24)]
    short UseConsolidation { get; set; }

    [DispId(25)]
    short MaxQualityInProgressControl { get; set; }

    [DispId(26)]
    short NbGoodQualityToAcceptFinger { get; set; }

    [DispId(27)]
    short ShowQualityBar { get; set; }

    /// <summary>
    /// Takes the same pair of minutiae objects as Run, but returns a short result instead of
    /// acquiring.
    /// </summary>
    [DispId(28)]
    short Authentify([In, MarshalAs(UnmanagedType.Interface)] IMKMinutiae pks, [In, MarshalAs(UnmanagedType.Interface)] IMKMinutiae refpks);

    [DispId(29)]
    short ShowSlider { get; set; }

    [DispId(30)]
    short ClassificationType { get; set; }

    /// <summary>
    /// Write-only; the interface cannot read the caption back.
    /// </summary>
    [DispId(31)]
    string WindowCaption { set; }

    [DispId(32)]
    short DetectionMode { get; set; }

    [DispId(33)]
    short DisplayError { get; set; }

    [DispId(34)]
    short Language { get; set; }


    /// <summary>
    /// Takes a single minutiae object and no reference set, so no comparison is requested.
    /// </summary>
    [DispId(35)]
    void RunNoMatch([In, MarshalAs(UnmanagedType.Interface)] IMKImage image, [In, MarshalAs(UnmanagedType.Interface)] IMKMinutiae pks);

    [DispId(36)]
    int TimeoutAcquisition { set; get; }

    [DispId(37)]
    short UseJuvenileCoder { set; get; }

    /// <summary>
    /// Minutiae are passed here as a plain object rather than an IMKMinutiae interface, with the
    /// finger id, image quality and matching score beside them.
    /// </summary>
    [DispId(38)]
    short FingerQuality(
    [In] object i__minutiae,
    [In] short i__fingerId,
    [In] short i__imageQuality,
    [In] short i__matchingScore);

    [DispId(39)]
    short CoderType { set; get; }

    [DispId(40)]
    short DisplayMatchingMessage { set; get; }

    [DispId(41)]
    short DisplayQualityMessageBox { set; get; }

    [DispId(42)]
    bool LiveImage { set; get; }

    /// <summary>
    /// Settable file path strings, one for each finger-placement state named in the property.
    /// </summary>
    [DispId(43)]
    string ImagePath_NO_FINGER { get; set; }

    [DispId(44)]
    string ImagePath_MOVE_FINGER_UP{ get; set; }

    [DispId(45)]
    string ImagePath_MOVE_FINGER_DOWN{ get; set; }

    [DispId(46)]
    string ImagePath_MOVE_FINGER_LEFT{ get; set; }

    [DispId(47)]
    string ImagePath_MOVE_FINGER_RIGHT{ get; set; }

    [DispId(48)]
    string ImagePath_PRESS_FINGER_HARDER{ get; set; }

    [DispId(49)]
    string ImagePath_LATENT{ get; set; }

    [DispId(50)]
    string ImagePath_REMOVE_FINGER{ get; set; }

    [DispId(51)]
    string ImagePath_FINGER_OK { get; set; }
}
