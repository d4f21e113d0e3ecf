/*
 * Exercises MKAcquisition's matching, quality rating and capture calls on prints made by Prints.
 * The sensor is imitated by an image file whose path sits in the environment variable that
 * AcquisitionComponent.SensorImageVariable names. xUnit builds and disposes this class once per
 * test, so each test saves its own capture of finger 1 as a BMP, puts it on the sensor through
 * PutOnSensor when it needs a finger, and has it taken off and deleted by Dispose. Run and
 * RunNoMatch report through acquisition.status: 0 on success, 2 for a finger that does not match
 * the reference, 3 for a blank image and 4 for an empty sensor.
 */
using System;
using System.IO;
using Sagem.MorphoKit;
using Sagem.MorphoKit.AcquisitionComponent;
using Xunit;

namespace ActiveMKit_Enroll.Tests
{
    /// <summary>The finger on the sensor stand-in is the image file that MK_SENSOR_IMAGE names.</summary>
    public class AcquisitionTests : IDisposable
    {
        /// <summary>
        /// Runs once per test instance, so every test writes a fresh file, even a test that never
        /// puts it on the sensor.
        /// </summary>
        private readonly string _sensorImage = Prints.SaveBmp(Prints.Capture(1, -10, 6, 8));

        private void PutOnSensor(string path)
        {
            // The variable is process-wide: every capture in the process sees this path until it
            // is changed, and a null path removes the variable.
            Environment.SetEnvironmentVariable(AcquisitionComponent.SensorImageVariable, path);
        }

        public void Dispose()
        {
            // Takes the finger off before the file goes, so a later test that never calls
            // PutOnSensor finds no path left from this one.
            PutOnSensor(null);
            File.Delete(_sensorImage);
        }

        [Fact]
        public void Authentify_matches_two_captures_of_one_finger_and_not_two_fingers()
        {
            MKAcquisition acquisition = new MKAcquisition();
            MKMinutiae enrolled = Prints.Minutiae(Prints.Template(1));

            // A match returns 1 and leaves its score in matchingScore, which must reach
            // matchingThreshold.
            Assert.Equal(1, acquisition.Authentify(Prints.Minutiae(Prints.Template(1, 12, -8, 10)), enrolled));
            Assert.True(acquisition.matchingScore >= acquisition.matchingThreshold);

            // A different finger must not only fail but score under half the threshold, so two
            // fingers have to come out well apart and not just below the line.
            Assert.Equal(0, acquisition.Authentify(Prints.Minutiae(Prints.Template(2)), enrolled));
            Assert.True(acquisition.matchingScore < acquisition.matchingThreshold / 2);
        }

        [Fact]
        public void Authentify_does_not_match_an_empty_template()
        {
            // An MKMinutiae that was never filled holds no template, and a comparison with it must
            // give 0 rather than fail.
            Assert.Equal(0, new MKAcquisition().Authentify(new MKMinutiae(), Prints.Minutiae(Prints.Template(1))));
        }

        [Fact]
        public void FingerQuality_rates_a_template_and_refuses_what_is_not_one()
        {
            MKAcquisition acquisition = new MKAcquisition();

            // The score is checked only to lie in 1 to 100; the three number arguments stay the
            // same in both calls, so only the template changes.
            Assert.InRange(acquisition.FingerQuality(Prints.Template(1), 2, 80, 5000), 1, 100);
            // ThrowsAny takes any exception type, so this checks only that a string that is not a
            // template is refused by a throw.
            Assert.ThrowsAny<Exception>(() => acquisition.FingerQuality("no template", 2, 80, 5000));
        }

        [Fact]
        public void Run_verifies_the_finger_on_the_sensor_against_the_reference()
        {
            PutOnSensor(_sensorImage);
            MKAcquisition acquisition = new MKAcquisition();
            MKImage image = new MKImage();
            MKMinutiae pks = new MKMinutiae();

            // The third argument is the reference; a match gives status 0, a one-byte-a-pixel raw
            // image of the capture's size, and 512 bytes of template, the same size as
            // FingerTemplate.NormalSize.
            acquisition.Run(image, pks, Prints.Minutiae(Prints.Template(1)));
            Assert.Equal(0, acquisition.status);
            Assert.True(acquisition.matchingScore >= acquisition.matchingThreshold);
            Assert.Equal(Prints.Width * Prints.Height, ((byte[])image.get_raw_image()).Length);
            Assert.Equal(512, pks.size);

            // The same image and template objects are reused; against finger 2 the capture of
            // finger 1 must give status 2.
            acquisition.Run(image, pks, Prints.Minutiae(Prints.Template(2)));
            Assert.Equal(2, acquisition.status);
        }

        [Fact]
        public void RunNoMatch_enrols_the_finger_on_the_sensor()
        {
            PutOnSensor(_sensorImage);
            MKAcquisition acquisition = new MKAcquisition();
            MKImage image = new MKImage();
            MKMinutiae pks = new MKMinutiae();

            acquisition.RunNoMatch(image, pks);

            Assert.Equal(0, acquisition.status);
            Assert.Equal(Prints.Width, image.sizeX);
            Assert.Equal(512, pks.size);
            // The quality must reach the component's own threshold, since RunNoMatch counts the
            // capture as enrolled.
            Assert.InRange(acquisition.qualityScore, acquisition.qualityThreshold, 100);
            // Closes the loop: the template just enrolled must match a template of finger 1 built
            // apart from the capture.
            Assert.Equal(1, acquisition.Authentify(pks, Prints.Minutiae(Prints.Template(1))));
        }

        [Fact]
        public void Run_reports_an_empty_sensor_as_4_and_a_blank_image_as_3_leaving_the_results_alone()
        {
            MKAcquisition acquisition = new MKAcquisition();
            MKImage image = new MKImage();
            // Filled with finger 2's template beforehand, so that the failed runs can be seen to
            // leave it unchanged.
            MKMinutiae pks = Prints.Minutiae(Prints.Template(2));

            // A path to a file that does not exist stands for an empty sensor; no reference is
            // needed as the run fails before matching.
            PutOnSensor(_sensorImage + ".missing");
            acquisition.Run(image, pks, null);
            Assert.Equal(4, acquisition.status);

            // Every pixel is 200, a flat grey with no ridges, which must give status 3.
            byte[] blank = new byte[Prints.Width * Prints.Height];
            for (int i = 0; i < blank.Length; i++)
                blank[i] = 200;
            string blankImage = Prints.SaveBmp(blank);
            PutOnSensor(blankImage);
            acquisition.Run(image, pks, null);
            // Deleted before the asserts, so a failing assert does not leave the file behind.
            File.Delete(blankImage);

            Assert.Equal(3, acquisition.status);
            // The image was new and both runs failed, so a null raw image shows that neither run
            // wrote into it.
            Assert.Null(image.get_raw_image());
            Assert.Equal(Prints.Template(2), (byte[])pks.rawDataAsVariant);
        }

        [Fact]
        public void Run_hands_its_settings_to_the_component()
        {
            PutOnSensor(_sensorImage);
            MKAcquisition acquisition = new MKAcquisition();
            // Each setting is odd enough to be told apart from a default once it reaches the
            // component.
            acquisition.qualityThreshold = 20;
            acquisition.CoderType = 10;
            acquisition.TimeoutAcquisition = 7;
            acquisition.Language = 12;
            acquisition.LiveImage = false;
            acquisition.ImagePath_NO_FINGER = "no_finger.png";
            acquisition.ImagePath_FINGER_OK = "finger_ok.png";

            // RunNoMatch is used because no reference is needed to see the settings handed over.
            acquisition.RunNoMatch(new MKImage(), new MKMinutiae());

            // LastCapture is static, shared by every acquisition in the process, and holds the
            // component of the latest capture.
            AcquisitionComponent component = AcquisitionComponent.LastCapture;
            Assert.Equal(20, component.QualityThreshold);
            // CoderType 10 must arrive as the accurate coder and Language 12 as the culture "fr";
            // the test fixes these two mappings.
            Assert.Equal(CoderAlgorithm.MORPHO_ACCURATE_COMPACT_COMP_CODE, component.CoderAlgorithm);
            Assert.Equal(7, component.TimeOut);
            Assert.Equal("fr", component.Culture);
            Assert.False(component.LiveImage);
            Assert.Equal("no_finger.png", component.ImagePath_NO_FINGER);
            Assert.Equal("finger_ok.png", component.ImagePath_FINGER_OK);
        }
    }
}
