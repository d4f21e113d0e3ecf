using System;
using System.Runtime.InteropServices;

namespace ActiveMKit_Enroll
{
    [Guid("E84F4BDF-1160-4A83-8E50-78369B4AB212")]
    [ComVisible(true)]
    public class MKMinex : IMKMinex
    {
        #region IMKMinex Members

        public short CodeToMinexFormat([In] object i_varImage, [In] short i_sImageHeight, [In] short i_sImageWidth, [In] short i_sFingerPos, [In] short i_sImpressionType, out object o_varMinexTemplate)
        {
            o_varMinexTemplate = null;

            // Always throws E_NOTIMPL (0x80004001); the return statement is never reached.
            Marshal.ThrowExceptionForHR(-2147467263);
            return (short)-1;
        }

        #endregion

    }
}
