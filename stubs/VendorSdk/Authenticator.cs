// Stand-in for the vendor fingerprint SDK (not the vendor's code): the matcher, which pairs the
// minutiae of two templates under the best rotation and shift.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sagem.MorphoKit
{
    public class Authenticator : IDisposable
    {
        private const double Distance = 10;
        private const double Turn = 20;
        private const int Candidates = 40;

        /// <summary>
        /// Tries each pair of minutiae as the anchor of an alignment and counts the minutiae that
        /// then fall together in place and direction. The score grows with the square of the
        /// paired share of both templates.
        /// </summary>
        public int Authenticate(byte[] ckf, byte[] refCkf)
        {
            List<Minutia> a = FingerTemplate.Read(ckf, TemplateFormat.MORPHO_PK_NORMAL, 0).Minutiae;
            List<Minutia> b = FingerTemplate.Read(refCkf, TemplateFormat.MORPHO_PK_NORMAL, 0).Minutiae;
            if (a.Count == 0 || b.Count == 0)
                return 0;
            int best = 0;
            List<Minutia> anchorsB = b.OrderByDescending(m => m.Quality).Take(Candidates).ToList();
            foreach (Minutia anchorA in a.OrderByDescending(m => m.Quality).Take(Candidates))
                foreach (Minutia anchorB in anchorsB)
                {
                    // Turn a by the anchors' angle difference about anchorA, then shift it onto anchorB,
                    // in coordinates whose y grows upwards, as the angles do.
                    double turn = anchorB.Angle - anchorA.Angle, rad = turn * Math.PI / 180;
                    double cos = Math.Cos(rad), sin = Math.Sin(rad);
                    bool[] used = new bool[b.Count];
                    int paired = 0;
                    foreach (Minutia m in a)
                    {
                        double dx = m.X - anchorA.X, dy = anchorA.Y - m.Y;
                        double x = anchorB.X + dx * cos - dy * sin, y = anchorB.Y - (dx * sin + dy * cos);
                        for (int j = 0; j < b.Count; j++)
                        {
                            if (used[j] || Math.Abs(b[j].X - x) > Distance || Math.Abs(b[j].Y - y) > Distance
                                || Coder.Difference(m.Angle + turn, b[j].Angle) > Turn)
                                continue;
                            used[j] = true;
                            paired++;
                            break;
                        }
                    }
                    best = Math.Max(best, paired);
                }
            return (int)(10000.0 * best * best / (Math.Min(a.Count, b.Count) * Math.Max(12, Math.Min(a.Count, b.Count))));
        }

        public void Dispose()
        {
        }
    }
}
