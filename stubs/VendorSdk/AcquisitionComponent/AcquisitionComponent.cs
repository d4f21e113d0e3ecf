// Stand-in for the vendor's acquisition component, a fingerprint sensor and its capture window (not
// the vendor's code, and no sensor): the finger on the sensor is the image file that the environment
// variable MK_SENSOR_IMAGE names, coded by the stand-in Coder and matched by the stand-in Authenticator.
using System;
using System.Drawing;
using System.IO;
using ImageConverter = Sagem.MorphoKit.ImageLibrary.ImageConverter;

namespace Sagem.MorphoKit.AcquisitionComponent
{
    public enum AcquisitionMode
    {
        VERIFY,
        IDENTIFY
    }

    public class AcquisitionComponentResult
    {
        public int Status { get; set; }
        public int MatchingScore { get; set; }
        public byte[] ImageBuffer { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public byte[] Template { get; set; }
        public byte Quality { get; set; }
    }

    public class VerifyResult
    {
        public AcquisitionComponentResult AcquisitionResult { get; set; }
        public int AuthenticateScore { get; set; }
    }

    public class AcquisitionComponent
    {
        public const string SensorImageVariable = "MK_SENSOR_IMAGE";
        private const int TimedOut = -19;
        private const int QualityTooLow = -1;

        /// <summary>The component of the latest capture, as its window would show it.</summary>
        public static AcquisitionComponent LastCapture { get; private set; }

        public bool ShowQualityBar { get; set; }
        public bool ShowQualityThreshold { get; set; }
        public bool Juvenile { get; set; }
        public bool Consolidation { get; set; }
        public CoderAlgorithm CoderAlgorithm { get; set; }
        public int TimeOut { get; set; }
        public int QualityThreshold { get; set; }
        public string Title { get; set; }
        public string Culture { get; private set; }
        public bool LiveImage { get; set; } = true;
        public string ImagePath_NO_FINGER { get; set; }
        public string ImagePath_MOVE_FINGER_UP { get; set; }
        public string ImagePath_MOVE_FINGER_DOWN { get; set; }
        public string ImagePath_MOVE_FINGER_LEFT { get; set; }
        public string ImagePath_MOVE_FINGER_RIGHT { get; set; }
        public string ImagePath_PRESS_FINGER_HARDER { get; set; }
        public string ImagePath_LATENT { get; set; }
        public string ImagePath_REMOVE_FINGER { get; set; }
        public string ImagePath_FINGER_OK { get; set; }
        public TemplateFormat TemplateFormat { get; set; }
        public bool RetryAcquisition { get; set; }
        public AcquisitionMode AcquisitionMode { get; set; }

        public void SetCulture(string culture)
        {
            Culture = culture;
        }

        /// <summary>Captures the finger as an 8-bit grey image and codes it.</summary>
        public AcquisitionComponentResult RunAcquisition()
        {
            LastCapture = this;
            string path = Environment.GetEnvironmentVariable(SensorImageVariable);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return new AcquisitionComponentResult { Status = TimedOut };
            Bitmap bmp;
            ImageConverter.ConvertImageToBmp(File.ReadAllBytes(path), out bmp);
            int width = bmp.Width, height = bmp.Height;
            byte[] raw = new byte[width * height];
            using (bmp)
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        Color c = bmp.GetPixel(x, y);
                        raw[y * width + x] = (byte)(c.R * 0.299f + c.G * 0.587f + c.B * 0.114f);
                    }
            using (Coder coder = new Coder { CoderAlgorithm = CoderAlgorithm, TemplateFormat = TemplateFormat })
            {
                ICoderResult coded = coder.Enroll(raw, width, height, 0);
                return new AcquisitionComponentResult
                {
                    Status = coded.Quality < QualityThreshold || coded.Quality == 0 ? QualityTooLow : 0,
                    ImageBuffer = raw,
                    Width = width,
                    Height = height,
                    Template = coded.Template,
                    Quality = coded.Quality
                };
            }
        }

        /// <summary>The same capture, matched against a reference of 512 bytes (normal) or compact.</summary>
        public VerifyResult VerifyAcquisition(byte[] reference)
        {
            AcquisitionComponentResult capture = RunAcquisition();
            int score = 0;
            if (capture.Status == 0)
                using (Converter converter = new Converter())
                using (Authenticator authenticator = new Authenticator())
                {
                    byte[] refCkf = converter.Import(reference, reference.Length == FingerTemplate.NormalSize ? TemplateFormat.MORPHO_PK_NORMAL : TemplateFormat.MORPHO_PK_COMP, 0);
                    score = authenticator.Authenticate(converter.Import(capture.Template, TemplateFormat, 0), refCkf);
                }
            return new VerifyResult { AcquisitionResult = capture, AuthenticateScore = score };
        }
    }
}
