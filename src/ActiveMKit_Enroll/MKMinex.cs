using System;
using System.Runtime.InteropServices;
using Sagem.MorphoKit;

namespace ActiveMKit_Enroll
{
    [Guid("E84F4BDF-1160-4A83-8E50-78369B4AB212")]
    [ComVisible(true)]
    public class MKMinex : IMKMinex
    {
        /// <summary>
        /// View number and impression type of the first finger view, after the 26-byte ANSI 378
        /// record header and the finger position.
        /// </summary>
        private const int AnsiViewImpression = 27;

        #region IMKMinex Members

        public short CodeToMinexFormat([In] object i_varImage, [In] short i_sImageHeight, [In] short i_sImageWidth, [In] short i_sFingerPos, [In] short i_sImpressionType, out object o_varMinexTemplate)
        {
            o_varMinexTemplate = null;

            // Codes the image as an ANSI 378 template, then writes the impression type into the low
            // bits of its finger view's second byte. Any failure returns -1.
            using (Coder pkCoder = new Coder())
            {
                pkCoder.TemplateFormat = TemplateFormat.MK_ANSI_378;
                try
                {
                    ICoderResult result = pkCoder.Enroll(i_varImage as byte[], i_sImageWidth, i_sImageHeight, i_sFingerPos);
                    if (result.Quality == 0)
                        return -1;

                    byte[] template = result.Template;
                    template[AnsiViewImpression] = (byte)((template[AnsiViewImpression] & 0xF0) | (i_sImpressionType & 0x0F));
                    o_varMinexTemplate = template;
                    return 0;
                }
                catch (MorphoKitException)
                {
                    return -1;
                }
            }
        }

        #endregion

    }
}
