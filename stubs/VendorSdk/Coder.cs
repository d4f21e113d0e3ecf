// Stand-in for the vendor fingerprint SDK (not the vendor's code): the coder that finds the minutiae
// of an 8-bit grey image (binarise, thin, crossing number) and rates the image.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sagem.MorphoKit
{
    public interface ICoderResult
    {
        byte Quality { get; }
        byte[] Template { get; }
    }

    public class Coder : IDisposable
    {
        private const int Block = 16;
        private const int Trace = 10;
        private const int MinSpacing = 6;

        private class Result : ICoderResult
        {
            public byte Quality { get; set; }
            public byte[] Template { get; set; }
        }

        public CoderAlgorithm CoderAlgorithm { get; set; }

        public TemplateFormat TemplateFormat { get; set; } = TemplateFormat.MORPHO_PK_NORMAL;

        /// <summary>Codes an 8-bit grey image, row by row, dark ridges on a light ground.</summary>
        public ICoderResult Enroll(byte[] image, int sizeX, int sizeY, int fingerPos)
        {
            if (image == null || sizeX <= 0 || sizeY <= 0 || image.Length != sizeX * sizeY)
                throw FingerTemplate.BadParameter();
            int w = sizeX, h = sizeY, bw = (w + Block - 1) / Block, bh = (h + Block - 1) / Block;

            // Segmentation: a block is part of the print where its grey levels vary enough.
            double[] deviation = new double[bw * bh];
            for (int by = 0; by < bh; by++)
                for (int bx = 0; bx < bw; bx++)
                {
                    double sum = 0, sq = 0;
                    int n = 0;
                    for (int y = by * Block; y < Math.Min(h, by * Block + Block); y++)
                        for (int x = bx * Block; x < Math.Min(w, bx * Block + Block); x++, n++)
                        {
                            sum += image[y * w + x];
                            sq += image[y * w + x] * image[y * w + x];
                        }
                    deviation[by * bw + bx] = Math.Sqrt(Math.Max(0, sq / n - sum * sum / n / n));
                }
            double maxDeviation = deviation.Max();
            bool[] foreground = deviation.Select(d => d >= 10 && d >= 0.35 * maxDeviation).ToArray();
            Func<int, int, bool> inside = (x, y) =>
            {
                // Far from the edge of the print: the block and its neighbours are all foreground.
                int bx = x / Block, by = y / Block;
                for (int j = by - 1; j <= by + 1; j++)
                    for (int i = bx - 1; i <= bx + 1; i++)
                        if (i < 0 || j < 0 || i >= bw || j >= bh || !foreground[j * bw + i])
                            return false;
                return true;
            };

            // Binarisation: a ridge pixel is darker than the mean of its neighbourhood.
            long[] integral = new long[(w + 1) * (h + 1)];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    integral[(y + 1) * (w + 1) + x + 1] = image[y * w + x] + integral[y * (w + 1) + x + 1]
                        + integral[(y + 1) * (w + 1) + x] - integral[y * (w + 1) + x];
            Func<int, int, int, double> mean = (x, y, r) =>
            {
                int x0 = Math.Max(0, x - r), y0 = Math.Max(0, y - r), x1 = Math.Min(w, x + r + 1), y1 = Math.Min(h, y + r + 1);
                long s = integral[y1 * (w + 1) + x1] - integral[y0 * (w + 1) + x1] - integral[y1 * (w + 1) + x0] + integral[y0 * (w + 1) + x0];
                return (double)s / ((x1 - x0) * (y1 - y0));
            };
            bool[] ridge = new bool[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    ridge[y * w + x] = foreground[y / Block * bw + x / Block] && mean(x, y, 1) < mean(x, y, 7);

            Thin(ridge, w, h);

            // Crossing number: 1 for a ridge ending, 3 for a bifurcation.
            List<Minutia> found = new List<Minutia>();
            for (int y = 1; y < h - 1; y++)
                for (int x = 1; x < w - 1; x++)
                {
                    if (!ridge[y * w + x] || !inside(x, y))
                        continue;
                    bool[] ring = Ring(ridge, w, x, y);
                    int crossings = 0;
                    for (int k = 0; k < 8; k++)
                        if (ring[k] != ring[(k + 1) % 8])
                            crossings++;
                    crossings /= 2;
                    if (crossings != 1 && crossings != 3)
                        continue;
                    double? angle = Direction(ridge, w, h, x, y, ring);
                    if (angle == null)
                        continue;
                    int bx = x / Block, by = y / Block;
                    found.Add(new Minutia
                    {
                        X = x,
                        Y = y,
                        Type = crossings == 1 ? 1 : 2,
                        Angle = angle.Value,
                        Quality = (int)Math.Max(1, Math.Min(100, Math.Round(100 * deviation[by * bw + bx] / maxDeviation)))
                    });
                }

            // Minutiae closer than MinSpacing are breaks, spurs and bridges of the skeleton: drop both.
            bool[] spurious = new bool[found.Count];
            for (int i = 0; i < found.Count; i++)
                for (int j = i + 1; j < found.Count; j++)
                    if (Math.Abs(found[i].X - found[j].X) <= MinSpacing && Math.Abs(found[i].Y - found[j].Y) <= MinSpacing)
                        spurious[i] = spurious[j] = true;
            FingerTemplate t = new FingerTemplate { Width = w, Height = h, FingerPosition = (byte)fingerPos };
            t.Minutiae = found.Where((m, i) => !spurious[i]).OrderByDescending(m => m.Quality).ToList();

            byte quality = 0;
            if (t.Minutiae.Count > 0)
            {
                int blocks = foreground.Count(f => f);
                double area = blocks / (double)foreground.Length;
                double contrast = foreground.Select((f, i) => f ? deviation[i] : 0).Sum() / blocks / 60;
                double count = t.Minutiae.Count / 30.0;
                quality = (byte)Math.Max(1, Math.Round(100 * (0.4 * Math.Min(1, contrast) + 0.3 * Math.Min(1, 2 * area) + 0.3 * Math.Min(1, count))));
            }
            t.Quality = quality;
            return new Result { Quality = quality, Template = t.Write(TemplateFormat) };
        }

        /// <summary>0 to 100: the template's own quality, its minutiae and the matching score.</summary>
        public byte GetCompositeTemplateQuality(byte[] ckf, byte fingerId, int matchingScore)
        {
            FingerTemplate t = FingerTemplate.Read(ckf, TemplateFormat.MORPHO_PK_NORMAL, fingerId);
            double minutiae = Math.Min(1, t.Minutiae.Count / 30.0);
            double score = Math.Max(0, Math.Min(1, matchingScore / 10000.0));
            return (byte)Math.Round(0.5 * Math.Min(t.Quality, (byte)100) + 25 * minutiae + 25 * score);
        }

        private static readonly int[] RingX = { 0, 1, 1, 1, 0, -1, -1, -1 };
        private static readonly int[] RingY = { -1, -1, 0, 1, 1, 1, 0, -1 };

        private static bool[] Ring(bool[] ridge, int w, int x, int y)
        {
            bool[] ring = new bool[8];
            for (int k = 0; k < 8; k++)
                ring[k] = ridge[(y + RingY[k]) * w + x + RingX[k]];
            return ring;
        }

        /// <summary>Zhang-Suen thinning down to a one-pixel skeleton.</summary>
        private static void Thin(bool[] ridge, int w, int h)
        {
            List<int> remove = new List<int>();
            bool changed = true;
            while (changed)
            {
                changed = false;
                for (int pass = 0; pass < 2; pass++)
                {
                    remove.Clear();
                    for (int y = 1; y < h - 1; y++)
                        for (int x = 1; x < w - 1; x++)
                        {
                            if (!ridge[y * w + x])
                                continue;
                            bool[] p = Ring(ridge, w, x, y);
                            int neighbours = p.Count(b => b), transitions = 0;
                            for (int k = 0; k < 8; k++)
                                if (!p[k] && p[(k + 1) % 8])
                                    transitions++;
                            bool keep = pass == 0 ? (p[0] && p[2] && p[4]) || (p[2] && p[4] && p[6])
                                                  : (p[0] && p[2] && p[6]) || (p[0] && p[4] && p[6]);
                            if (neighbours >= 2 && neighbours <= 6 && transitions == 1 && !keep)
                                remove.Add(y * w + x);
                        }
                    foreach (int i in remove)
                        ridge[i] = false;
                    changed |= remove.Count > 0;
                }
            }
        }

        /// <summary>
        /// Follows each branch of the skeleton for Trace pixels. An ending points away from its
        /// ridge; a bifurcation away from its stem, the branch that leaves opposite the other two.
        /// Null where a branch is cut short, as a spur or an island is.
        /// </summary>
        private static double? Direction(bool[] ridge, int w, int h, int x, int y, bool[] ring)
        {
            List<double> branches = new List<double>();
            for (int k = 0; k < 8; k++)
            {
                if (!ring[k] || ring[(k + 7) % 8])
                    continue;
                // Each pixel of this run of neighbours may lead on: keep the longest trace.
                int steps = 0, endX = x, endY = y;
                for (int r = k; ring[r % 8] && r < k + 8; r++)
                {
                    HashSet<int> seen = new HashSet<int> { y * w + x };
                    for (int j = 0; j < 8; j++)
                        if (ring[j])
                            seen.Add((y + RingY[j]) * w + x + RingX[j]);
                    int px = x, py = y, cx = x + RingX[r % 8], cy = y + RingY[r % 8], n = 1;
                    for (; n < Trace; n++)
                    {
                        int next = -1, far = -1;
                        for (int j = 0; j < 8; j++)
                        {
                            int nx = cx + RingX[j], ny = cy + RingY[j];
                            int d = (nx - px) * (nx - px) + (ny - py) * (ny - py);
                            if (nx >= 0 && ny >= 0 && nx < w && ny < h && ridge[ny * w + nx] && !seen.Contains(ny * w + nx) && d > far)
                            {
                                next = ny * w + nx;
                                far = d;
                            }
                        }
                        if (next < 0)
                            break;
                        seen.Add(next);
                        px = cx;
                        py = cy;
                        cx = next % w;
                        cy = next / w;
                    }
                    if (n > steps)
                    {
                        steps = n;
                        endX = cx;
                        endY = cy;
                    }
                }
                if (steps < Trace)
                    return null;
                branches.Add(Math.Atan2(y - endY, endX - x) * 180 / Math.PI);
            }
            double stem;
            if (branches.Count == 1)
                stem = branches[0];
            else if (branches.Count == 3)
            {
                // The stem is the branch farthest from its nearest sibling.
                int best = 0;
                double widest = -1;
                for (int i = 0; i < 3; i++)
                {
                    double nearest = Math.Min(Difference(branches[i], branches[(i + 1) % 3]), Difference(branches[i], branches[(i + 2) % 3]));
                    if (nearest > widest)
                    {
                        widest = nearest;
                        best = i;
                    }
                }
                stem = branches[best];
            }
            else
                return null;
            return (stem + 540) % 360;
        }

        internal static double Difference(double a, double b)
        {
            double d = Math.Abs(a - b) % 360;
            return d > 180 ? 360 - d : d;
        }

        public void Dispose()
        {
        }
    }
}
