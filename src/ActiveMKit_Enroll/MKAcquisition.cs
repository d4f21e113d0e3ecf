/*
 * Exposes a COM-visible fingerprint acquisition object that scripts configure through properties
 * and then drive with Run, RunNoMatch, Authentify or FingerQuality. Property setters only store
 * values in private fields. Run copies those values onto a new AcquisitionComponent on every call.
 * It captures in verify mode when a readable reference template is given, and in identify mode
 * otherwise. Run leaves its outcome in instance fields that the status, matchingScore and
 * qualityScore getters report, and Authentify also overwrites the matching score, so results
 * should be read after a call returns and before the next call.
 */
namespace ActiveMKit_Enroll
{
  using System;
  using Sagem.MorphoKit;

  using System.Runtime.InteropServices;
  using Sagem.MorphoKit.AcquisitionComponent;

  [Guid("0F7BFDF5-2495-11D6-9FE1-00C04F1F9CD5")]
  [ComVisible(true)]
  public class MKAcquisition : IMKAcquisition
  {
    #region IMKAcquisition private attributes

    /// <summary>
    /// When this is false, Run passes false and the nine image paths to the component. When it is
    /// true, Run sets neither of them.
    /// </summary>
    private bool _LiveImage = true;

    private bool _showQualityBar = true;
    private bool _showThresholdQualityBar = true;
    private string _windowCaption = String.Empty;
    private string _caption = string.Empty;
    /// <summary>
    /// Run maps this code to a culture name, and the default 9 selects "en".
    /// </summary>
    private short _language = 9; // LCID_ENGLISH

    /// <summary>
    /// This is passed to the component as QualityThreshold on each Run. The short setter ignores
    /// values of zero or less.
    /// </summary>
    private int _qualityThreshold = 50;

    /// <summary>
    /// This is the minimum score for a match in both Run's verify mode and Authentify, and a score
    /// equal to it counts as a match.
    /// </summary>
    private int _matchingThreshold = 3500;
    /// <summary>
    /// This is passed to the component as RetryAcquisition and is set through
    /// DisplayQualityMessageBox.
    /// </summary>
    private bool _DisplayRetryMessageBox = true;

    //Setter no effect
    private string _IPAddress = string.Empty;
    // Setter no effect
    private float _anamorphismX = 1.0f;
    // Setter no effect
    private float _anamorphismY = 1.0f;
    #endregion

    #region MKACQUISITION PUBLIC METHODS

    /// <summary>
    /// Fills image and pks from one capture and sets status, matchingScore and qualityScore. image
    /// and pks are required, while refpks is optional and selects the mode.
    /// </summary>
    public void Run([In,MarshalAs(UnmanagedType.Interface)] IMKImage image,
      [In, MarshalAs(UnmanagedType.Interface)]IMKMinutiae pks,
      [In, MarshalAs(UnmanagedType.Interface)]IMKMinutiae refpks)
    {
        if (image == null || pks == null)
        {
            Marshal.ThrowExceptionForHR(-2147467259); // E_FAIL
        }

        // A failure status and zero scores are preset before any capture, so a call that throws
        // part way leaves status 3 and no score from an earlier call.
        _status = 3;
        _matchingScore = 0;
        _qualityScore = 0;

        //Refpks determine the mode
        object imgBuf = null;
        byte[] refpksBuffer = null;
        int width = 0;
        int height = 0;
        bool refpksOk = false;

        byte[] template = null;
        byte quality = 0;

        // Verify mode needs a refpks whose raw data unboxes as a byte array. Any exception from
        // that read or cast is swallowed and the call falls back to identify mode.
        if (refpks != null)
        {
            try
            {
                refpksBuffer = (byte[])refpks.rawDataAsVariant;
                refpksOk = true;
            }
            catch { }
        }

        // A new component is made on each call, so every setting below is reapplied from the
        // fields each time.
        AcquisitionComponent component = new AcquisitionComponent();

        /* Quality Bar */
        component.ShowQualityBar = _showQualityBar;
        /* Quality Threshold */
        component.ShowQualityThreshold = _showThresholdQualityBar;

        /* Juvenile Coder */
        component.Juvenile = this._useJuvenileCoder; 


        // Consolidation
        component.Consolidation = _useConsolidation;

        //coder algorithm
        component.CoderAlgorithm = _coderAlgo;
        //      Timeout
        component.TimeOut = _timeout;
        component.QualityThreshold = _qualityThreshold;

        // An empty caption leaves the component's Title untouched.
        if (this._windowCaption.Length > 0)
        {
          component.Title = _windowCaption;
        }

        // Codes 1, 9, 10, 12, 13, 16 and 22 select a culture. Any other code, including 11, 14 and
        // 15, leaves the culture unset.
        switch (_language)
        {
          case 1:
            component.SetCulture("ar");
            break;

          case 9:
            component.SetCulture("en");
            break;

          case 10:
            component.SetCulture("es");
            break;

          case 12:
            component.SetCulture("fr");
            break;

          case 13:
            component.SetCulture("he");
            break;

          case 16:
            component.SetCulture("it");
            break;

          case 22:
            component.SetCulture("pt");
            break;

          case 11:
          case 14:
          case 15:
            break;
          default:
            break;
        }

        // The component's LiveImage flag and per-state image paths are only assigned when live
        // image is switched off.
        if (!LiveImage)
        {
          //Live Image
          component.LiveImage = this.LiveImage;
          component.ImagePath_NO_FINGER = this.ImagePath_NO_FINGER;
          component.ImagePath_MOVE_FINGER_UP = this.ImagePath_MOVE_FINGER_UP;
          component.ImagePath_MOVE_FINGER_DOWN = this.ImagePath_MOVE_FINGER_DOWN;
          component.ImagePath_MOVE_FINGER_LEFT = this.ImagePath_MOVE_FINGER_LEFT;
          component.ImagePath_MOVE_FINGER_RIGHT = this.ImagePath_MOVE_FINGER_RIGHT;
          component.ImagePath_PRESS_FINGER_HARDER = this.ImagePath_PRESS_FINGER_HARDER;
          component.ImagePath_LATENT = this.ImagePath_LATENT;
          component.ImagePath_REMOVE_FINGER = this.ImagePath_REMOVE_FINGER;
          component.ImagePath_FINGER_OK = this.ImagePath_FINGER_OK;
        }

        // Templates are requested as MORPHO_PK_NORMAL in both modes.
        component.TemplateFormat = TemplateFormat.MORPHO_PK_NORMAL;
        component.RetryAcquisition = this._DisplayRetryMessageBox;
        
        if (refpksOk)
        {
          // Verification compares the capture against the reference bytes and returns the
          // authentication score along with the capture result.
          component.AcquisitionMode = AcquisitionMode.VERIFY;

          VerifyResult verifyResult = component.VerifyAcquisition(refpksBuffer);

          _status = verifyResult.AcquisitionResult.Status;
          imgBuf = verifyResult.AcquisitionResult.ImageBuffer;
          width = verifyResult.AcquisitionResult.Width;
          height = verifyResult.AcquisitionResult.Height;
          template = verifyResult.AcquisitionResult.Template;
          quality = verifyResult.AcquisitionResult.Quality;
          _matchingScore = verifyResult.AuthenticateScore;
          // A capture that succeeded counts as a failed verification (2) when the score is below
          // matchingThreshold. A failed capture keeps its own status, mapped below.
          if (_status == 0 && _matchingScore < _matchingThreshold)
          {
            _status = 2;
          }
        }
        else
        {
          component.AcquisitionMode = AcquisitionMode.IDENTIFY;

          // Without a reference, the component's own MatchingScore and Status are stored as they
          // are, and no threshold test is applied.
          AcquisitionComponentResult result = component.RunAcquisition();

          _matchingScore = result.MatchingScore;
          _status = result.Status;
          imgBuf = result.ImageBuffer;
          width = result.Width;
          height = result.Height;
          template = result.Template;
          quality = result.Quality;
        }

        // Only a successful capture writes to image and pks and sets the quality score. On failure
        // both interfaces are left unchanged and qualityScore stays 0.
        if (_status == 0)
        {
          image.SetImage(0, width, height, 1, imgBuf);
          // SetRawData takes a ref object, so the template is copied into a new array held in an
          // object variable.
          byte[] outBuffer = new byte[template.Length];
          object outBufferObject = outBuffer;

          template.CopyTo(outBuffer, 0);
          pks.SetRawData(0, ref outBufferObject);
          _qualityScore = quality;
        }
        else
        {
          // Failure codes are folded into the public set: -19 becomes 4, -26 becomes 1, 2 is kept,
          // and any other code becomes 3. After Run, status is therefore one of 0 to 4.
          if (_status == -19)
          {
            _status = 4;
          }
          else
          {
            if (_status == -26)
            {
              _status = 1;
            }
            else
            {
              if (_status != 2)
              {
                _status = 3;
              }
            }
          }
        }
    }


    #endregion

    #region IMKACQUISITION PUBLIC PROPERTIES

    public string IPAddress
    {
      set
      {
        this._IPAddress = value;
      }
      get
      {
        return this._IPAddress;
      }
    }

    /// <summary>
    /// Values of zero or less are ignored, so setting 0 keeps the previous threshold (50 by
    /// default). Only this setter and the default write the field, so the cast back to short keeps
    /// the value.
    /// </summary>
    public short qualityThreshold
    {
      set
      {
        if (value > 0)
        {
          this._qualityThreshold = value;
        }
      }
      get
      {
        return (short)this._qualityThreshold;
      }
    }

    /// <summary>
    /// Values of zero or less are ignored, so the default of 3500 stays until a positive value is
    /// set.
    /// </summary>
    public short matchingThreshold
    {
      set
      {
        if (value > 0)
        {
          this._matchingThreshold = value;
        }
      }
      get
      {
        return (short)this._matchingThreshold;
      }
    }

    /// <summary>
    /// This is the quality from the last successful Run, and it reads 0 after a failed Run.
    /// </summary>
    public short qualityScore
    {
      get
      {
        return this._qualityScore;
      }
    }

    /// <summary>
    /// This is the score from the last Run, or from the last Authentify call that reached matching,
    /// whichever came later.
    /// </summary>
    public short matchingScore
    {
      get
      {
        return (short)this._matchingScore;
      }
    }

    /// <summary>
    /// This is the result of the last Run, one of 0 to 4 as mapped at its end. It reads 0 before
    /// any Run because the field keeps the int default.
    /// </summary>
    public short status
    {
      get
      {
        return (short)this._status;
      }
    }

    public short imageSource
    {
      set
      {
      }
      get
      {
        return 0;
      }
    }

    public float anamorphismX
    {
      set
      {
        this._anamorphismX = value;
      }
      get
      {
        return this._anamorphismX;
      }
    }

    public float anamorphismY
    {
      set
      {
        this._anamorphismY = value;
      }
      get
      {
        return this._anamorphismY;
      }
    }

    public short channel
    {
      set
      {
      }
      get
      {
        return 0;
      }
    }

    public short standard
    {
      set
      {
      }
      get
      {
        return 0;
      }
    }

    public short offsetX
    {
      set
      {
      }
      get
      {
        return 0;
      }
    }

    public short offsetY
    {
      set
      {
      }
      get
      {
        return 0;
      }
    }

    public short contrast
    {
      set
      {
      }
      get
      {
        return 0;
      }
    }

    public short brightness
    {
      set
      {
      }
      get
      {
        return 0;
      }
    }

    public short invertVideo
    {
      set
      {
      }
      get
      {
        return 0;
      }
    }

    public short differenceImage
    {
      set
      {
      }
      get
      {
        return 0;
      }
    }

    public int selectDriver
    {
      set
      {
      }
      get
      {
        return 0;
      }
    }

    public short halfSize
    {
      set
      {
      }
      get
      {
        return 0;
      }
    }

    public short fingerDetection
    {
      set
      {
      }
      get
      {
        return 0;
      }
    }


    public string FingerCaption
    {
      set
      {
        this._caption = value;
      }
      get
      {
        return this._caption;
      }
    }


    public short OnlyOneMatching
    {
      set
      {
      }
      get
      {
        return 0;
      }
    }

    /// <summary>
    /// Any nonzero value turns consolidation on. The getter normalises the value, so setting 5
    /// reads back as 1.
    /// </summary>
    public short UseConsolidation
    {
      set
      {
        this._useConsolidation = (value == 0 ? false : true);
      }
      get
      {
        return (short)(this._useConsolidation ? 1 : 0);
      }
    }

    public short MaxQualityInProgressControl
    {
      set
      {
      }
      get
      {
        return 0;
      }
    }

    public short NbGoodQualityToAcceptFinger
    {
      set
      {
      }
      get
      {
        return 0;
      }
    }
    /// <summary>
    /// A nonzero value shows the quality bar during the next Run.
    /// </summary>
    public short ShowQualityBar
    {
      set
      {
        this._showQualityBar = (value == 0 ? false : true);
      }
      get
      {
        return (short)(this._showQualityBar ? 1 : 0);
      }
    }

    /// <summary>
    /// Compares two stored templates without a capture and returns 1 on a match, otherwise 0.
    /// </summary>
    public short Authentify([In, MarshalAs(UnmanagedType.Interface)]IMKMinutiae pks,
      [In, MarshalAs(UnmanagedType.Interface)]IMKMinutiae refpks)
    {
      if (pks == null || refpks == null)
      {
        Marshal.ThrowExceptionForHR(-2147467259); // E_FAIL
      }
      // A size of 512 marks a template as MORPHO_PK_NORMAL, and any other positive size is
      // imported as MORPHO_PK_COMP.
      short minutiaeSize = pks.size;
      short refMinutiaeSize = refpks.size;
      short userVer = 0;

      // If either size is zero or negative, the result is 0 and matchingScore keeps its earlier
      // value.
      if ((refMinutiaeSize > 0) && (minutiaeSize > 0))
      {
        using (Sagem.MorphoKit.Converter converter = new Sagem.MorphoKit.Converter())
        {
          byte[] template = null;
          byte[] refTemplate = null;
          template = converter.Import(pks.rawDataAsVariant as byte[], (minutiaeSize == 512 ? TemplateFormat.MORPHO_PK_NORMAL : TemplateFormat.MORPHO_PK_COMP), 0x2 /*fingerId*/);
          refTemplate = converter.Import(refpks.rawDataAsVariant as byte[], (refMinutiaeSize == 512 ? TemplateFormat.MORPHO_PK_NORMAL : TemplateFormat.MORPHO_PK_COMP), 0x2 /*fingerId*/);

          using (Sagem.MorphoKit.Authenticator auth = new Sagem.MorphoKit.Authenticator())
          {
            // The reference template goes first. With the default threshold of 3500, a score of
            // 3500 returns 1 and a score of 3499 returns 0.
            _matchingScore = auth.Authenticate(refTemplate, template);
            //MatchingThreshold
            if (_matchingScore >= this._matchingThreshold)
            {
              userVer = 1;
            }
          }
        }
      }
      return userVer;
    }

    /// <summary>
    /// This controls the threshold marker on the quality bar and is passed as ShowQualityThreshold
    /// in Run.
    /// </summary>
    public short ShowSlider
    {
      set
      {
        this._showThresholdQualityBar = (value == 0 ? false : true);
      }
      get
      {
        return (short)(this._showThresholdQualityBar ? 1 : 0);
      }
    }

    public short ClassificationType
    {
      set
      {
      }
      get
      {
        return 0;
      }
    }
    /// <summary>
    /// This property is write-only, and Run applies it as the window title only when it is
    /// non-empty.
    /// </summary>
    public string WindowCaption
    {
      set
      {
        this._windowCaption = value;
      }
    }

    private short _DetectionMode;
    /// <summary>
    /// Values outside 0 to 2 are ignored and the previous mode is kept.
    /// </summary>
    public short DetectionMode
    {
      set
      {
        if (value >= 0 && value <= 2)
        {
          _DetectionMode = value;
        }
      }
      get
      {
        return _DetectionMode;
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

    /// <summary>
    /// Any code is stored here, and Run decides which codes map to a culture.
    /// </summary>
    public short Language
    {
      set
      {
        _language = value;
      }
      get
      {
        return _language;
      }
    }

    /* hack for script testing */
    public void RunNoMatch([In, MarshalAs(UnmanagedType.Interface)] IMKImage image,
      [In, MarshalAs(UnmanagedType.Interface)]IMKMinutiae pks)
    {
      // Passing a null refpks forces identify mode.
      this.Run(image, pks, null);
    }

    /// <summary>
    /// This is passed unchanged to the component's TimeOut on each Run, and the field starts at 0.
    /// </summary>
    public int TimeoutAcquisition
    {
      get
      {
        return this._timeout;
      }
      set
      {
        this._timeout = value;
      }
    }

    private int _timeout;

    #endregion

    /// <summary>
    /// A nonzero value enables the juvenile coder for the next Run.
    /// </summary>
    public short UseJuvenileCoder
    {
      set
      {
        this._useJuvenileCoder = (value == 0 ? false : true);
      }
      get
      {
        return (short)(this._useJuvenileCoder ? 1 : 0);
      }
    }

    /// <summary>
    /// Scores a template's quality without a capture. The raw bytes are imported as
    /// MORPHO_PK_NORMAL for the given finger, then the coder computes a composite quality from them
    /// and the matching score.
    /// </summary>
    public short FingerQuality([In]object i__minutiae, [In] short i__fingerId, [In] short i__imageQuality, [In] short i__matchingScore)
    {
      if (i__minutiae == null)
      {
        Marshal.ThrowExceptionForHR(-2147467259); // E_FAIL
      }

      // A non-null value that is not a byte array is rejected with the same failure HRESULT.
      byte[] template = i__minutiae as byte[];

      if (template == null)
      {
        Marshal.ThrowExceptionForHR(-2147467259); // E_FAIL
      }

      using (Sagem.MorphoKit.Converter converter = new Sagem.MorphoKit.Converter())
      {
        // Convert.ToByte throws OverflowException when i__fingerId is outside 0 to 255.
        byte[] pkn = converter.Import(template, TemplateFormat.MORPHO_PK_NORMAL, Convert.ToByte(i__fingerId));

        using (Sagem.MorphoKit.Coder pkCoder = new Sagem.MorphoKit.Coder())
        {
          byte result = pkCoder.GetCompositeTemplateQuality( pkn, Convert.ToByte(i__fingerId), Convert.ToInt32(i__matchingScore));
          // A byte always fits in a short, so this conversion cannot overflow.
          return Convert.ToInt16(result);
        }
      }
    }

    /// <summary>
    /// The algorithm is exposed as the same numbers 1, 2 and 10 that the setter accepts.
    /// </summary>
    public short CoderType
    {
      get
      {
        short coderAlgorithm = 0;


        // Any algorithm other than the three listed reads back as 0.
        switch (_coderAlgo)
        {
          case CoderAlgorithm.MORPHO_FAST_COMPACT_COMP_CODE:
            coderAlgorithm = 2;
            break;
          case CoderAlgorithm.MORPHO_NORMAL_COMPACT_COMP_CODE:
            coderAlgorithm = 1;
            break;
          case CoderAlgorithm.MORPHO_ACCURATE_COMPACT_COMP_CODE:
            coderAlgorithm = 10;
            break;
        }

        return coderAlgorithm;
      }
      set
      {
        // The value is cut to its low byte and then to its low 7 bits. For example, 266 becomes 10
        // (accurate) and 129 becomes 1 (normal). Any other result leaves the algorithm unchanged.
        switch ((byte)value & 0x7F)
        {
          case 1:
            _coderAlgo = CoderAlgorithm.MORPHO_NORMAL_COMPACT_COMP_CODE;
            break;
          case 2:
            _coderAlgo = CoderAlgorithm.MORPHO_FAST_COMPACT_COMP_CODE;
            break;
          case 10:
            _coderAlgo = CoderAlgorithm.MORPHO_ACCURATE_COMPACT_COMP_CODE;
            break;
        }
      }
    }

    public short DisplayMatchingMessage
    {
      set
      {
      }
      get
      {
        return 0;
      }
    }

    /// <summary>
    /// This maps to RetryAcquisition in Run, and a nonzero value enables it.
    /// </summary>
    public short DisplayQualityMessageBox
    {
      set
      {
        this._DisplayRetryMessageBox = (value == 0 ? false : true);
      }
      get
      {
        return (short)(this._DisplayRetryMessageBox ? 1 : 0);
      }
    }

    public bool LiveImage
    {
        set
        {
            this._LiveImage = value;
        }
        get
        {
            return this._LiveImage;
        }

    }


    public string ImagePath_NO_FINGER
    {
        set
        {
            this._ImagePath_NO_FINGER = value;
        }
        get
        {
            return this._ImagePath_NO_FINGER;
        }
    }

    public string ImagePath_MOVE_FINGER_UP
    {
        set
        {
            this._ImagePath_MOVE_FINGER_UP = value;
        }
        get
        {
            return this._ImagePath_MOVE_FINGER_UP;
        }
    }

    public string ImagePath_MOVE_FINGER_DOWN
    {
        set
        {
            this._ImagePath_MOVE_FINGER_DOWN = value;
        }
        get
        {
            return this._ImagePath_MOVE_FINGER_DOWN;
        }
    }

    public string ImagePath_MOVE_FINGER_LEFT
    {
        set
        {
            this._ImagePath_MOVE_FINGER_LEFT = value;
        }
        get
        {
            return this._ImagePath_MOVE_FINGER_LEFT;
        }
    }

    public string ImagePath_MOVE_FINGER_RIGHT
    {
        set
        {
            this._ImagePath_MOVE_FINGER_RIGHT = value;
        }
        get
        {
            return this._ImagePath_MOVE_FINGER_RIGHT;
        }
    }

    public string ImagePath_PRESS_FINGER_HARDER
    {
        set
        {
            this._ImagePath_PRESS_FINGER_HARDER = value;
        }
        get
        {
            return this._ImagePath_PRESS_FINGER_HARDER;
        }
    }

    public string ImagePath_LATENT
    {
        set
        {
            this._ImagePath_LATENT = value;
        }
        get
        {
            return this._ImagePath_LATENT;
        }
    }

    public string ImagePath_REMOVE_FINGER
    {
        set
        {
            this._ImagePath_REMOVE_FINGER = value;
        }
        get
        {
            return this._ImagePath_REMOVE_FINGER;
        }
    }

    public string ImagePath_FINGER_OK
    {
        set
        {
            this._ImagePath_FINGER_OK = value;
        }
        get
        {
            return this._ImagePath_FINGER_OK;
        }
    }



    /// <summary>
    /// The paths are null until set, and they reach the component only when LiveImage is false.
    /// </summary>
    private string _ImagePath_NO_FINGER;
    private string _ImagePath_MOVE_FINGER_UP;
    private string _ImagePath_MOVE_FINGER_DOWN;
    private string _ImagePath_MOVE_FINGER_LEFT;
    private string _ImagePath_MOVE_FINGER_RIGHT;
    private string _ImagePath_PRESS_FINGER_HARDER;
    private string _ImagePath_LATENT;
    private string _ImagePath_REMOVE_FINGER;
    private string _ImagePath_FINGER_OK;



    private bool _useConsolidation;
    private int _status;
    private CoderAlgorithm _coderAlgo;
    //juvenilecoder
    private bool _useJuvenileCoder;
    /// <summary>
    /// Run and Authentify both write this score, and each one overwrites the other's value.
    /// </summary>
    private int _matchingScore;
    private short _qualityScore;
  }
}
