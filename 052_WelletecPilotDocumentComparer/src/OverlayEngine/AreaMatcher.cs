/*
 * Locates a template image inside a larger image by normalized cross-correlation, working from
 * coarse to fine. Find builds matching halved copies of the template and the search image. It
 * scores every offset at the coarsest level, keeps a few well-separated peaks, and carries each
 * one back up the levels with Refine in a small window. The best refined peak and the best
 * separated runner-up score form the result. FindNear crops a window around an expected point,
 * runs Find on it, maps the offset back to image coordinates and adds a sub-pixel estimate from
 * SubPixel and Vertex. Correlator builds integral images of one search image, so each offset's
 * window sums cost four lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.DocumentComparer.OverlayEngine
{
    /// <summary>
    /// Поиск эталона в изображении со сдвигом по нормированной кросс-корреляции.
    ///
    /// - эталон и изображение делятся пополам на всё более грубые версии, пока сторона
    ///   эталона больше COARSE_TEMPLATE_SIDE и половина меньшей стороны не меньше
    ///   MIN_TEMPLATE_SIDE;
    /// - в самой грубой версии отбирается не более CANDIDATES неперекрывающихся кандидатов,
    ///   каждый уточняется на следующих версиях (сдвиг умножается на 2) в пределах
    ///   REFINE_RADIUS;
    /// - слишком однородный эталон (стандартное отклонение меньше MIN_TEMPLATE_DEVIATION)
    ///   не ищется.
    /// </summary>
    public static class AreaMatcher
    {
        private const int COARSE_TEMPLATE_SIDE = 64;
        private const int MIN_TEMPLATE_SIDE = 8;
        private const int CANDIDATES = 5;
        private const int REFINE_RADIUS = 2;
        private const double MIN_TEMPLATE_DEVIATION = 2.0;
        public const double MIN_SCORE = 0.35;
        public const double MIN_MARGIN = 0.15;
        /// <summary>
        /// Used by FindNear together with IsReliable: a reliable match scoring below this is still
        /// rejected.
        /// </summary>
        public const double MAGNET_MIN_SCORE = 0.5;

        public static AreaMatch? Find(InkImage template, InkImage search)
        {
            // A template larger than the search image in either dimension has no valid offset, so
            // there is no match.
            if (template.Width > search.Width || template.Height > search.Height)
                return null;
            // Checked once, on the full-resolution template, before any pyramid level is built.
            if (StandardDeviation(template) < MIN_TEMPLATE_DEVIATION)
                return null;
            var templates = new List<InkImage> { template };
            var searches = new List<InkImage> { search };
            // Template and search are halved in step, so index i of both lists is the same level.
            // Example, with each Half halving the sides: a 200x100 template gives 100x50, then
            // 50x25, where the longer side no longer exceeds 64 and the loop stops.
            while (Math.Max(templates.Last().Width, templates.Last().Height) > COARSE_TEMPLATE_SIDE
                   && Math.Min(templates.Last().Width, templates.Last().Height) / 2 >= MIN_TEMPLATE_SIDE)
            {
                templates.Add(templates.Last().Half());
                searches.Add(searches.Last().Half());
            }
            // Coarsest level; level 0 is the original resolution.
            var level = templates.Count - 1;
            var coarse = FindCandidates(templates[level], searches[level]);
            var refined = new List<AreaMatch>();
            foreach (var c in coarse)
            {
                var m = c;
                // Each step doubles the offset into the next finer level's coordinates and
                // re-searches ±REFINE_RADIUS around it, recovering the precision lost by halving.
                for (int lvl = level - 1; lvl >= 0; lvl--)
                    m = Refine(templates[lvl], searches[lvl], m.X * 2, m.Y * 2);
                refined.Add(m);
            }
            if (refined.Count == 0)
                return null;
            // Separation follows FindCandidates' rule but on the full-size template, so runnerUp
            // is the best refined peak outside the best one's neighbourhood in at least one axis,
            // or 0 when every candidate converged onto it.
            var best = refined.OrderByDescending(m => m.Score).First();
            var separation = Math.Max(1, Math.Min(template.Width, template.Height) / 4);
            var runnerUp = refined.Where(m => Math.Abs(m.X - best.X) > separation || Math.Abs(m.Y - best.Y) > separation)
                                  .Select(m => m.Score).DefaultIfEmpty(0).Max();
            // Math.Max keeps a negative correlation from being reported as the runner-up score.
            return new AreaMatch(best.X, best.Y, best.Score, Math.Max(0, runnerUp), null, null);
        }

        /// <summary>
        /// Поиск эталона в окрестности заданной точки: найденное смещение принимается только
        /// в пределах радиуса, при надёжном совпадении и оценке не ниже MAGNET_MIN_SCORE,
        /// и дополняется субпиксельным уточнением.
        /// </summary>
        public static AreaMatch? FindNear(InkImage template, InkImage image, int x, int y, int radius)
        {
            if (template == null || image == null)
                return null;
            // The crop starts 2*radius before the expected point (clamped at the image edge) and
            // spans the template plus 4*radius+1, so offsets up to 2*radius either side fit; only
            // those within radius are accepted later.
            var px = Math.Max(0, x - 2 * radius);
            var py = Math.Max(0, y - 2 * radius);
            var crop = image.Crop(px, py, template.Width + 4 * radius + 1, template.Height + 4 * radius + 1);
            if (crop == null)
                return null;
            // Find's coordinates are relative to the crop.
            var match = Find(template, crop);
            if (match == null || !match.Value.IsReliable || match.Value.Score < MAGNET_MIN_SCORE)
                return null;
            var fx = px + match.Value.X;
            var fy = py + match.Value.Y;
            // A peak outside the radius can win inside the wider crop; such a result is rejected,
            // not replaced by a weaker peak nearer the point.
            if (Math.Abs(fx - x) > radius || Math.Abs(fy - y) > radius)
                return null;
            // SubPixel works in crop coordinates; only its fractional offsets are added to the
            // absolute position.
            var (dx, dy) = SubPixel(template, crop, match.Value.X, match.Value.Y);
            return new AreaMatch(fx, fy, match.Value.Score, match.Value.RunnerUpScore, fx + dx, fy + dy);
        }

        /// <summary>
        /// Параболическая интерполяция экстремума корреляции по осям X и Y вокруг целого
        /// совпадения.
        /// </summary>
        private static (double dx, double dy) SubPixel(InkImage template, InkImage search, int x, int y)
        {
            var correlator = new Correlator(template, search);
            // Offsets where the template would leave the search image yield NaN, which Vertex
            // turns into no correction on that axis.
            double Score(int px, int py) =>
                px < 0 || py < 0 || px > search.Width - template.Width || py > search.Height - template.Height
                    ? double.NaN
                    : correlator.Score(px, py);
            var center = Score(x, y);
            return (Vertex(Score(x - 1, y), center, Score(x + 1, y)), Vertex(Score(x, y - 1), center, Score(x, y + 1)));
        }

        /// <summary>Смещение вершины параболы по трём равноудалённым значениям; 0,5 —
        /// внешняя граница допустимого сдвига.</summary>
        private static double Vertex(double before, double center, double after)
        {
            if (double.IsNaN(before) || double.IsNaN(after))
                return 0;
            // Second difference of the three samples; it must be negative (a peak) for the
            // parabola to have a maximum. Example: 0.6, 0.9, 0.8 give curvature -0.4 and offset
            // (0.6-0.8)/(2*-0.4) = 0.25, toward the higher neighbour.
            var curvature = before - 2 * center + after;
            if (curvature >= -1e-9)
                return 0;
            // The clamp keeps the estimate within half a pixel of the integer match.
            return Math.Max(-0.5, Math.Min(0.5, (before - after) / (2 * curvature)));
        }

        /// <summary>Искать N лучших ареалов, контролируя, чтобы они не перекрывались.</summary>
        private static List<AreaMatch> FindCandidates(InkImage template, InkImage search)
        {
            var correlator = new Correlator(template, search);
            var all = new List<AreaMatch>();
            // Every valid offset is scored; this runs only at the coarsest level, where the images
            // are smallest.
            for (int y = 0; y <= search.Height - template.Height; y++)
                for (int x = 0; x <= search.Width - template.Width; x++)
                    all.Add(new AreaMatch(x, y, correlator.Score(x, y), 0, null, null));
            // Greedy suppression: a peak within separation of an already kept one in both axes is
            // skipped. Example: a 16x12 template gives separation 3, so after (10,10) is kept,
            // (12,13) is skipped but (14,10) may be kept.
            int separation = Math.Max(1, Math.Min(template.Width, template.Height) / 4);
            var result = new List<AreaMatch>();
            foreach (var m in all.OrderByDescending(m => m.Score))
            {
                if (result.Any(c => Math.Abs(c.X - m.X) <= separation && Math.Abs(c.Y - m.Y) <= separation))
                    continue;
                result.Add(m);
                if (result.Count == CANDIDATES)
                    break;
            }
            return result;
        }

        /// <summary>Сравнить эталон с изображением в окрестности ареала, найденного в
        /// грубой версии: уточнение ограничено радиусом REFINE_RADIUS.</summary>
        private static AreaMatch Refine(InkImage template, InkImage search, int x0, int y0)
        {
            var correlator = new Correlator(template, search);
            // double.MinValue marks that no offset inside the window was valid.
            var best = new AreaMatch(x0, y0, double.MinValue, 0, null, null);
            for (int y = y0 - REFINE_RADIUS; y <= y0 + REFINE_RADIUS; y++)
            {
                if (y < 0 || y > search.Height - template.Height)
                    continue;
                for (int x = x0 - REFINE_RADIUS; x <= x0 + REFINE_RADIUS; x++)
                {
                    if (x < 0 || x > search.Width - template.Width)
                        continue;
                    var score = correlator.Score(x, y);
                    if (score > best.Score)
                        best = new AreaMatch(x, y, score, 0, null, null);
                }
            }
            // If the whole window fell outside the valid range, the doubled offset is clamped into
            // range and given score 0.
            return best.Score != double.MinValue
                ? best
                : new AreaMatch(Math.Max(0, Math.Min(x0, search.Width - template.Width)),
                                Math.Max(0, Math.Min(y0, search.Height - template.Height)), 0, 0, null, null);
        }

        /// <summary>
        /// Population standard deviation of the Ink values; Math.Max absorbs a slightly negative
        /// variance from rounding.
        /// </summary>
        internal static double StandardDeviation(InkImage image)
        {
            double sum = 0, sumSq = 0;
            foreach (var p in image.Ink)
            {
                sum += p;
                sumSq += (double)p * p;
            }
            var n = image.Ink.Length;
            var variance = sumSq / n - (sum / n) * (sum / n);
            return Math.Sqrt(Math.Max(0, variance));
        }

        /// <summary>
        /// Нормированная кросс-корреляция (как cvMatchTemplate с CV_TM_CCOEFF_NORMED): для
        /// каждого сдвига считается нормированное скалярное произведение эталона и
        /// изображения в ареале; суммы по ареалу берутся из интегральных изображений.
        /// </summary>
        private sealed class Correlator
        {
            private readonly InkImage _template;
            private readonly InkImage _search;
            private readonly double _templateSum;
            private readonly double _templateDeviation;
            private readonly long[] _integral;
            private readonly long[] _integralSquares;
            private readonly int _stride;

            public Correlator(InkImage template, InkImage search)
            {
                _template = template;
                _search = search;
                double sum = 0, sumSq = 0;
                foreach (var p in template.Ink)
                {
                    sum += p;
                    sumSq += (double)p * p;
                }
                var n = template.Ink.Length;
                _templateSum = sum;
                // This is the square root of the sum of squared deviations, not divided by n;
                // Score builds the window's deviation the same way, so their ratio is the Pearson
                // correlation in [-1, 1].
                _templateDeviation = Math.Sqrt(Math.Max(0, sumSq - sum * sum / n));
                // The integral images carry an extra zero row and column, so entry (x+1, y+1)
                // holds the sum over columns 0..x of rows 0..y and AreaSum needs no edge checks.
                _stride = search.Width + 1;
                _integral = new long[_stride * (search.Height + 1)];
                _integralSquares = new long[_stride * (search.Height + 1)];
                for (int y = 0; y < search.Height; y++)
                {
                    long rowSum = 0, rowSq = 0;
                    for (int x = 0; x < search.Width; x++)
                    {
                        var p = search[x, y];
                        rowSum += p;
                        rowSq += (long)p * p;
                        // The row's running sum plus the entry directly above gives the sum of the
                        // whole rectangle up to this pixel.
                        _integral[(y + 1) * _stride + x + 1] = _integral[y * _stride + x + 1] + rowSum;
                        _integralSquares[(y + 1) * _stride + x + 1] = _integralSquares[y * _stride + x + 1] + rowSq;
                    }
                }
            }

            public double Score(int x, int y)
            {
                var w = _template.Width;
                var h = _template.Height;
                var n = (double)w * h;
                var searchSum = AreaSum(_integral, x, y, w, h);
                var searchSq = AreaSum(_integralSquares, x, y, w, h);
                var searchDeviation = Math.Sqrt(Math.Max(0, searchSq - searchSum * searchSum / n));
                // A flat window or flat template has no defined correlation, so 0 is returned
                // instead of dividing by zero.
                if (searchDeviation < 1e-6 || _templateDeviation < 1e-6)
                    return 0;
                // Only the cross product needs a full pass over the window; Ink is read row-major
                // with Width values per row.
                long cross = 0;
                var ti = _template.Ink;
                var si = _search.Ink;
                for (int py = 0; py < h; py++)
                {
                    var t = py * w;
                    var s = (y + py) * _search.Width + x;
                    for (int px = 0; px < w; px++)
                        cross += (long)ti[t + px] * si[s + px];
                }
                // cross minus sumT*sumS/n is the covariance numerator; dividing by both deviations
                // normalizes it.
                return (cross - _templateSum * searchSum / n) / (_templateDeviation * searchDeviation);
            }

            /// <summary>
            /// Inclusion-exclusion of four corners gives the sum over the w by h window whose
            /// top-left corner is (x, y).
            /// </summary>
            private long AreaSum(long[] integral, int x, int y, int w, int h) =>
                integral[(y + h) * _stride + x + w] - integral[y * _stride + x + w] - integral[(y + h) * _stride + x] + integral[y * _stride + x];
        }
    }
}
