/*
 * Finds the point a cursor should snap to on a page's vector geometry. The candidates are segment
 * ends, the given centers, crossings, the perpendicular foot from a previous point, a midpoint, or
 * the nearest point on a line. The constructor sorts every segment into a uniform grid. Each Snap
 * call collects the segments from the cells near the cursor, keeps those whose edge lies within
 * the radius, and passes every candidate point to one Candidate, which keeps the best one. Snap
 * calls share the _seen array and the _stamp counter, so they must not run concurrently on one
 * instance.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.XpsRender.TileRender
{
    // Что нашла привязка к геометрии страницы.
    public enum SnapKind
    {
        /// <summary>
        /// With None, the out coordinates returned by Snap are the cursor's own coordinates.
        /// </summary>
        None,
        Endpoint,
        Center,
        Intersection,
        Perpendicular,
        Midpoint,
        OnLine
    }

    // Геометрия страницы: отрезки, их концы, полуширины и центры – массивами плоских чисел,
    // без отдельного объекта на каждый. Отрезки разложены по сетке клеток, чтобы быстро
    // находить ближайшие к курсору.
    //
    // Расстояние до толстой линии отсчитывается от её края – чем линия толще, тем дальше
    // от её оси срабатывает привязка.
    public sealed class PageGeometry
    {
        /// <summary>
        /// Bit flags in _vertices mark which ends of a segment are real vertices. Only segments
        /// with both bits set count as straight for midpoints and perpendiculars.
        /// </summary>
        private const int VERTEX_START = 1;
        private const int VERTEX_END = 2;
        /// <summary>
        /// The longer side of the bounding box is split into 256 cells, but a cell is never smaller
        /// than MIN_CELL.
        /// </summary>
        private const int GRID_CELLS = 256;
        private const float MIN_CELL = 1f;

        // Сколько ближайших отрезков участвует в поиске пересечений – их перебор идёт попарно.
        private const int MAX_CROSSING_CANDIDATES = 48;

        /// <summary>
        /// SAME is the tolerance for coordinates, segment parameters and widths; EPS only guards
        /// against a zero denominator in CrossAxis.
        /// </summary>
        private const float SAME = 0.001f;
        private const float EPS = 1e-9f;
        /// <summary>
        /// PARALLEL_SIN decides when a segment lies along a thicker line; the smaller CROSSING_SIN
        /// rejects near-parallel pairs in Intersect.
        /// </summary>
        private const float PARALLEL_SIN = 0.05f;
        private const float CROSSING_SIN = 0.01f;

        private readonly float[] _segments;     // x1, y1, x2, y2 для каждого отрезка
        private readonly byte[] _vertices;      // VERTEX_START | VERTEX_END – где его концы
        private readonly float[] _halfWidths;   // половина ширины каждого отрезка, 0 – тонкий
        /// <summary>
        /// The widest half-width enlarges the grid search, so a thick line whose axis lies outside
        /// the radius can still be found.
        /// </summary>
        private readonly float _maxHalfWidth;
        private readonly float[] _centers;   // x, y каждого центра

        // Сетка клеток, накрывающая все отрезки страницы.
        private readonly float _x0;
        private readonly float _y0;
        private readonly float _cell;
        private readonly int _columns;
        private readonly int _rows;
        private readonly int[] _cellStart;     // с какой позиции в _cellSegments начинается клетка
        private readonly int[] _cellSegments;  // какие отрезки внутри каждой

        // Какие отрезки уже попались в этот запрос – один отрезок лежит в нескольких клетках, и без
        // этого он попадает в кандидаты несколько раз. Вместо очистки массива на каждый запрос
        // растёт счётчик запроса.
        private readonly int[] _seen;
        private int _stamp;

        /// <summary>
        /// The arrays are stored by reference. The segment count is vertices.Length; segments needs
        /// four floats per segment and widths one. A negative width gives a half-width of 0.
        /// </summary>
        public PageGeometry(float[] segments, byte[] vertices, float[] widths, float[] centers)
        {
            _segments = segments;
            _vertices = vertices;
            _centers = centers;
            _seen = new int[vertices.Length];

            _halfWidths = new float[vertices.Length];
            for (var i = 0; i < vertices.Length; i++)
            {
                _halfWidths[i] = Math.Max(0, widths[i] / 2);
                _maxHalfWidth = Math.Max(_maxHalfWidth, _halfWidths[i]);
            }

            var s = vertices.Length;
            // With no segments, _cellStart holds a single zero so the offsets stay well formed,
            // and NearSegments returns before it reads the grid.
            if (s == 0)
            {
                _cellStart = new[] { 0 };
                _cellSegments = Array.Empty<int>();
                _cell = 1;
                return;
            }

            // Границы и размер клетки – так, чтобы сетка накрывала все отрезки
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            // Visits every endpoint: index i is an x and i + 1 its y, for both ends of each
            // segment.
            for (var i = 0; i < s * 4; i += 2)
            {
                minX = Math.Min(minX, segments[i]);
                maxX = Math.Max(maxX, segments[i]);
                minY = Math.Min(minY, segments[i + 1]);
                maxY = Math.Max(maxY, segments[i + 1]);
            }
            _x0 = minX; _y0 = minY;
            // Example: geometry spanning 600 by 800 gives a cell of 800 / 256 = 3.125, with 600 /
            // 3.125 + 1 = 193 columns and 800 / 3.125 + 1 = 257 rows. The +1 keeps the maximum
            // coordinate inside the grid.
            _cell = Math.Max(MIN_CELL, Math.Max(maxX - minX, maxY - minY) / GRID_CELLS);
            _columns = (int)((maxX - minX) / _cell) + 1;
            _rows = (int)((maxY - minY) / _cell) + 1;

            // Отрезок попадает в клетки, через которые проходит, – по точкам вдоль него с шагом
            // в полклетки; пары «клетка – отрезок» упакованы в long
            var raw = new List<long>(s * 2);
            for (var i = 0; i < s; i++)
            {
                var x1 = segments[i * 4]; var y1 = segments[i * 4 + 1];
                var x2 = segments[i * 4 + 2]; var y2 = segments[i * 4 + 3];
                // Samples are spaced at most half a cell apart. Example: a segment 10 units long
                // with 3.125-unit cells gives ceil(10 / 1.5625) + 1 = 8, so 9 points are sampled.
                // A zero-length segment gives count 1 and a single cell entry.
                var count = (int)Math.Ceiling(Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1)) / (_cell / 2)) + 1;
                var last = -1;
                for (var p = 0; p <= count; p++)
                {
                    var t = (float)p / count;
                    var cellIndex = CellOf(x1 + (x2 - x1) * t, y1 + (y2 - y1) * t);
                    // Consecutive samples in the same cell are merged, so one cell is not recorded
                    // twice in a row for the same segment.
                    if (cellIndex != last)
                    {
                        // The cell index goes in the high 32 bits and the segment index in the low
                        // 32, so one long holds the pair.
                        raw.Add(((long)cellIndex << 32) | (uint)i);
                        last = cellIndex;
                    }
                }
            }

            // Counting sort: each pair adds one at position cell + 1, then prefix sums turn the
            // counts into start offsets. Cell c then owns the entries from _cellStart[c] up to,
            // but not including, _cellStart[c + 1].
            _cellStart = new int[_columns * _rows + 1];
            foreach (var r in raw)
                _cellStart[(int)(r >> 32) + 1]++;
            for (var i = 0; i < _columns * _rows; i++)
                _cellStart[i + 1] += _cellStart[i];

            _cellSegments = new int[raw.Count];
            var fill = new int[_columns * _rows];
            foreach (var r in raw)
            {
                var cellIndex = (int)(r >> 32);
                // fill counts the entries each cell has received so far, which places every
                // segment in the next free slot of its cell's range.
                _cellSegments[_cellStart[cellIndex] + fill[cellIndex]++] = (int)(r & 0xFFFFFFFF);
            }
        }

        public int SegmentCount => _vertices.Length;

        /// <summary>
        /// Clamps to the grid, so a point outside the bounding box falls into the nearest border
        /// cell.
        /// </summary>
        private int CellOf(float x, float y)
        {
            var column = Math.Min(_columns - 1, Math.Max(0, (int)((x - _x0) / _cell)));
            var row = Math.Min(_rows - 1, Math.Max(0, (int)((y - _y0) / _cell)));
            return row * _columns + column;
        }

        // Без предыдущей точки перпендикуляр не ищется.
        public SnapKind Snap(float x, float y, float radius, out float snapX, out float snapY)
        {
            return Snap(x, y, radius, float.NaN, float.NaN, out snapX, out snapY);
        }

        /// <summary>
        /// The radius is measured from the cursor to the edge of a line, not to its axis. Midpoint
        /// and OnLine are tried only if no earlier kind was accepted. If nothing is found, the
        /// result is None and the out values are the cursor itself.
        /// </summary>
        public SnapKind Snap(float x, float y, float radius, float fromX, float fromY, out float snapX, out float snapY)
        {
            var best = new Candidate(x, y, radius);

            // Centers are checked from the whole list, not through the grid, and with a half-width
            // of zero.
            for (var i = 0; i < _centers.Length; i += 2)
                best.Consider(_centers[i], _centers[i + 1], 0, SnapKind.Center);

            var near = NearSegments(x, y, radius);

            var candidates = new List<KeyValuePair<float, int>>();
            foreach (var index in near)
            {
                // DistanceToSegment returns a squared distance, hence the square root. Subtracting
                // the half-width measures to the line's edge, and the result goes negative inside
                // a thick line.
                float dist = (float)Math.Sqrt(DistanceToSegment(index, x, y, out _, out _)) - _halfWidths[index];
                if (dist <= radius)
                {
                    candidates.Add(new KeyValuePair<float, int>(dist, index));
                }
            }

            // Only the 48 nearest segments are kept for the pairwise loops below; a shorter list
            // keeps its grid order.
            if (candidates.Count > MAX_CROSSING_CANDIDATES)
            {
                candidates.Sort((a, b) => a.Key.CompareTo(b.Key));
                candidates.RemoveRange(MAX_CROSSING_CANDIDATES, candidates.Count - MAX_CROSSING_CANDIDATES);
            }

            var crossingCandidates = new List<int>(candidates.Count);
            foreach (var keyValuePair in candidates)
                crossingCandidates.Add(keyValuePair.Value);

            // Ends are taken from all nearby segments, not only those within the radius;
            // Candidate.Consider still rejects any point beyond the radius.
            foreach (var s in near)
            {
                // Концы отрезков – или их пересечение с более толстой линией, на которой они лежат
                if ((_vertices[s] & VERTEX_START) != 0)
                    ConsiderEnd(s, _segments[s * 4], _segments[s * 4 + 1], crossingCandidates, ref best);
                if ((_vertices[s] & VERTEX_END) != 0)
                    ConsiderEnd(s, _segments[s * 4 + 2], _segments[s * 4 + 3], crossingCandidates, ref best);
            }

            // Пересечения – перебором пар среди ближайших кандидатов
            for (var i = 0; i < crossingCandidates.Count; i++)
            {
                for (var j = i + 1; j < crossingCandidates.Count; j++)
                {
                    var s = crossingCandidates[i];
                    var q = crossingCandidates[j];
                    // A crossing that lies inside a parallel thicker line of either segment is
                    // skipped. The crossing is scored with the larger of the two half-widths.
                    if (Intersect(s, q, out var ix, out var iy) &&
                        !IsInsideThickerLine(s, ix, iy, crossingCandidates) &&
                        !IsInsideThickerLine(q, ix, iy, crossingCandidates))
                        best.Consider(ix, iy, Math.Max(_halfWidths[s], _halfWidths[q]), SnapKind.Intersection);
                }
            }

            // Основание перпендикуляра, только если курсор едет из известной точки
            if (!float.IsNaN(fromX) && !float.IsNaN(fromY))
            {
                foreach (var s in crossingCandidates)
                {
                    // Only straight segments qualify, and PerpendicularFoot rejects a foot that
                    // falls on the starting point itself.
                    if (IsStraight(s) && PerpendicularFoot(s, fromX, fromY, out var px, out var py) &&
                        !IsInsideThickerLine(s, px, py, crossingCandidates))
                        best.Consider(px, py, _halfWidths[s], SnapKind.Perpendicular);
                }
            }

            // Если ничего не нашлось – середина прямого отрезка, а если нет и её – ближайшая точка линии.
            if (best.Kind == SnapKind.None)
            {
                foreach (var s in crossingCandidates)
                {
                    if (!IsStraight(s))
                        continue;
                    var mx = (_segments[s * 4] + _segments[s * 4 + 2]) / 2;
                    var my = (_segments[s * 4 + 1] + _segments[s * 4 + 3]) / 2;
                    if (!IsInsideThickerLine(s, mx, my, crossingCandidates))
                        best.Consider(mx, my, _halfWidths[s], SnapKind.Midpoint);
                }
            }

            if (best.Kind == SnapKind.None)
            {
                foreach (var s in crossingCandidates)
                {
                    // Only the clamped nearest point is needed here; the returned squared distance
                    // is ignored.
                    DistanceToSegment(s, x, y, out var px, out var py);
                    if (!IsInsideThickerLine(s, px, py, crossingCandidates))
                        best.Consider(px, py, _halfWidths[s], SnapKind.OnLine);
                }
            }

            snapX = best.Kind != SnapKind.None ? best.X : x;
            snapY = best.Kind != SnapKind.None ? best.Y : y;
            return best.Kind;
        }

        // Конец отрезка, если он не лежит на более толстой линии; иначе – пересечение его прямой
        // с этой линией, если они не параллельны.
        private void ConsiderEnd(int s, float px, float py, List<int> lines, ref Candidate best)
        {
            // Here any thicker line near the end counts, parallel or not. Example: the end of a
            // thin line that stops inside a wide wall moves to where the thin line's axis crosses
            // the wall's segment, scored with the wall's half-width.
            int onThicker = ThickerLineAt(s, px, py, lines, false);
            if (onThicker < 0)
            {
                best.Consider(px, py, _halfWidths[s], SnapKind.Endpoint);
                return;
            }
            if (AreParallel(s, onThicker))
                return;
            if (!CrossAxis(s, onThicker, out var ix, out var iy))
                return;
            best.Consider(ix, iy, _halfWidths[onThicker], SnapKind.Intersection);
        }

        // Лежит ли точка на более толстой линии, параллельной отрезку s.
        private bool IsInsideThickerLine(int s, float px, float py, List<int> lines)
        {
            return ThickerLineAt(s, px, py, lines, true) >= 0;
        }

        private int ThickerLineAt(int s, float px, float py, List<int> lines, bool parallelOnly)
        {
            var best = -1;
            foreach (var t in lines)
            {
                // Only lines thicker by more than SAME count, and a line no thicker than the best
                // one found so far is skipped. So the thickest line that contains the point wins.
                if (_halfWidths[t] <= _halfWidths[s] + SAME)
                    continue;
                if (best >= 0 && _halfWidths[t] <= _halfWidths[best])
                    continue;        
                if (parallelOnly && !AreParallel(s, t))
                    continue;
                // The point counts as on t when its distance to t's axis is within the sum of both
                // half-widths, so a thin line touching the wall's edge also counts.
                if (Math.Sqrt(DistanceToSegment(t, px, py, out _, out _)) <= _halfWidths[t] + _halfWidths[s])
                    best = t;
            }
            return best;
        }
        // Пересечение прямой отрезка s с отрезком t – остаётся, только если оно лежит в пределах отрезка t
        private bool CrossAxis(int s, int t, out float ix, out float iy)
        {
            ix = iy = 0;
            float ax = _segments[s * 4];     
            float ay = _segments[s * 4 + 1]; 
            float abX = _segments[s * 4 + 2] - ax; 
            float abY = _segments[s * 4 + 3] - ay; 
            float cx = _segments[t * 4];     
            float cy = _segments[t * 4 + 1]; 
            float cdX = _segments[t * 4 + 2] - cx; 
            float cdY = _segments[t * 4 + 3] - cy; 
            // Example: s from (0,0) to (1,0) and t from (2,-1) to (2,1) give a denominator of 2
            // and a parameter along t of 0.5, so the crossing is (2,0). That point lies beyond the
            // end of s, because only t's extent is checked.
            float denominator = abX * cdY - abY * cdX;
            if (Math.Abs(denominator) < EPS)
                return false;
            var anotherSparameter = ((cx - ax) * abY - (cy - ay) * abX) / denominator;
            if (anotherSparameter < -SAME || anotherSparameter > 1 + SAME)
                return false;
            ix = cx + anotherSparameter * cdX;
            iy = cy + anotherSparameter * cdY;
            return true;
        }

        // Почти параллельные: синус угла между отрезками не больше PARALLEL_SIN
        private bool AreParallel(int s, int t)
        {
            var sX = _segments[s * 4 + 2] - _segments[s * 4];
            var sY = _segments[s * 4 + 3] - _segments[s * 4 + 1];
            var tX = _segments[t * 4 + 2] - _segments[t * 4];
            var tY = _segments[t * 4 + 3] - _segments[t * 4 + 1];
            // The absolute cross product is compared with PARALLEL_SIN times the product of the
            // lengths, so nothing is divided. A zero-length segment counts as parallel to
            // anything.
            return Math.Abs(sX * tY - sY * tX) <= PARALLEL_SIN * Math.Sqrt((sX * sX + sY * sY) * (tX * tX + tY * tY));
        }

        /// <summary>
        /// Returns each segment listed in a cell that touches a square around the cursor, once per
        /// call. The square's half-size adds the widest half-width and one cell to the radius, so
        /// it collects more segments than needed, and callers filter them by real distance.
        /// </summary>
        private List<int> NearSegments(float x, float y, float radius)
        {
            var found = new List<int>();
            if (_vertices.Length == 0)
                return found;

            // Raising the stamp invalidates all marks from earlier calls. When it reaches
            // int.MaxValue the array is cleared and counting starts again at 1, because 0 is the
            // cleared value.
            _stamp++;
            if (_stamp == int.MaxValue)
            {
                Array.Clear(_seen, 0, _seen.Length);
                _stamp = 1;
            }

            var range = radius + _maxHalfWidth + _cell;
            var column0 = Math.Max(0, (int)((x - range - _x0) / _cell));
            var column1 = Math.Min(_columns - 1, (int)((x + range - _x0) / _cell));
            var row0 = Math.Max(0, (int)((y - range - _y0) / _cell));
            var row1 = Math.Min(_rows - 1, (int)((y + range - _y0) / _cell));

            for (var row = row0; row <= row1; row++)
            {
                for (var column = column0; column <= column1; column++)
                {
                    var cellIndex = row * _columns + column;
                    for (var i = _cellStart[cellIndex]; i < _cellStart[cellIndex + 1]; i++)
                    {
                        var segmentIndex = _cellSegments[i];
                        if (_seen[segmentIndex] == _stamp)
                            continue;

                        _seen[segmentIndex] = _stamp;
                        found.Add(segmentIndex);
                    }
                }
            }

            return found;
        }

        private bool IsStraight(int s)
        {
            return (_vertices[s] & (VERTEX_START | VERTEX_END)) == (VERTEX_START | VERTEX_END);
        }

        /// <summary>
        /// Projects the previous point onto the segment's line. It fails for a zero-length segment,
        /// for a foot more than SAME beyond either end in parameter, and when the foot is the
        /// previous point itself. Example: from (5,3) onto (0,0)-(10,0) the parameter is 50 / 100 =
        /// 0.5 and the foot is (5,0).
        /// </summary>
        private bool PerpendicularFoot(int s, float fromX, float fromY, out float px, out float py)
        {
            var sx = _segments[s * 4];
            var sy = _segments[s * 4+ 1];
            var vx = _segments[s * 4+ 2] - sx;
            var vy = _segments[s * 4+ 3] - sy;
            var lengthSquared = vx * vx + vy * vy;

            px = py = 0;
            if (lengthSquared <= 0)
                return false;

            var t = ((fromX - sx) * vx + (fromY - sy) * vy) / lengthSquared;
            if (t < -SAME || t > 1 + SAME)
                return false;
            
            px = sx + t * vx;
            py = sy + t * vy;

            return (px - fromX) * (px - fromX) + (py - fromY) * (py - fromY) > SAME * SAME;
        }

        /// <summary>
        /// Returns the squared distance to the nearest point of the segment, with the parameter
        /// clamped to 0..1; a zero-length segment reduces to its start point.
        /// </summary>
        private float DistanceToSegment(int s, float x, float y, out float px, out float py)
        {
            var sx = _segments[s * 4];
            var sy = _segments[s * 4 + 1];
            var ex = _segments[s * 4 + 2];
            var ey = _segments[s * 4 + 3];
            var vx = ex - sx;
            var vy = ey - sy;
            var lengthSquared = vx * vx + vy * vy;
            var t = lengthSquared > 0 ? ((x - sx) * vx + (y - sy) * vy) / lengthSquared : 0;
            t = Math.Max(0, Math.Min(1, t));
            px = sx + t * vx;
            py = sy + t * vy;
            return (px - x) * (px - x) + (py - y) * (py - y);
        }

        // Пересечением считается только то, что лежит внутри обоих отрезков. Почти параллельные
        // отрезки (синус угла не больше CROSSING_SIN) не пересекаются – так не делим на ноль.
        // Встреча двух концов – угол, он уже учтён среди концов отрезков.
        private bool Intersect(int s, int q, out float ix, out float iy)
        {
            ix = iy = 0;
            float ax = _segments[s * 4];          
            float ay = _segments[s * 4 + 1];      
            float abX = _segments[s * 4 + 2] - ax; 
            float abY = _segments[s * 4 + 3] - ay; 
            float cx = _segments[q * 4];          
            float cy = _segments[q * 4 + 1];      
            float cdX = _segments[q * 4 + 2] - cx; 
            float cdY = _segments[q * 4 + 3] - cy;
            float denominator = abX * cdY - abY * cdX;
            // The denominator equals the product of the lengths times the sine of the angle, so
            // this tests the angle without dividing.
            if (Math.Abs(denominator) <= CROSSING_SIN * Math.Sqrt((abX * abX + abY * abY) * (cdX * cdX + cdY * cdY)))
                return false;
            
            // slowKrv is the parameter along s and quickKrv the parameter along q; each must lie
            // within 0..1, allowing SAME.
            var slowKrv = ((cx - ax) * cdY - (cy - ay) * cdX) / denominator;
            var quickKrv = ((cx - ax) * abY - (cy - ay) * abX) / denominator;
            if (slowKrv < -SAME || slowKrv > 1 + SAME || quickKrv < -SAME || quickKrv > 1 + SAME)
                return false;
            // A crossing is dropped only when it sits at an end of both segments, so a T-junction,
            // where one segment ends in the middle of the other, is still reported.
            var onBothBorders = slowKrv < SAME || slowKrv > 1 - SAME;
            var onMyBorders = quickKrv < SAME || quickKrv > 1 - SAME;
            if (onBothBorders && onMyBorders)
                return false;
            ix = ax + slowKrv * abX;
            iy = ay + slowKrv * abY;
            return true;
        }

        /// <summary>
        /// A shared instance with no segments or centers. Snap on it returns None, and NearSegments
        /// returns before touching the stamp.
        /// </summary>
        public static readonly PageGeometry Empty = new PageGeometry(Array.Empty<float>(), Array.Empty<byte>(),
            Array.Empty<float>(), Array.Empty<float>());

        /// <summary>
        /// A mutable struct that Snap passes by ref, so each Consider call updates the caller's
        /// copy.
        /// </summary>
        private struct Candidate
        {
            private readonly float _x;
            private readonly float _y;
            private readonly float _radius;
            private float _edge;
            private float _halfWidth;
            private float _distance;

            public Candidate(float x, float y, float radius)
            {
                // The whole struct is assigned first, so every field is set before the constructor
                // body fills in the real values.
                this = default(Candidate);
                _x = x;
                _y = y;
                _radius = radius;
                Kind = SnapKind.None;
                _edge = _halfWidth = _distance = 0;
            }

            public SnapKind Kind { get; private set; }
            public float X { get; private set; }
            public float Y { get; private set; }

            public void Consider(float px, float py, float halfWidth, SnapKind kind)
            {
                var center = (float)Math.Sqrt((px - _x) * (px - _x) + (py - _y) * (py - _y));
                // The distance is measured to the line's edge and floored at zero, so any point
                // inside a thick line scores 0.
                var edge = Math.Max(0, center - halfWidth);
                if (edge > _radius)
                    return;

                // A new point replaces the held one when its edge distance is smaller by more than
                // SAME. On a tie, the wider half-width wins, then the smaller distance to the
                // centre. Kind plays no part, so on a full tie the earlier point stays. Example:
                // an endpoint at distance 2 with width 0 loses to a crossing at distance 3 with
                // half-width 1, because both edges are 2 and the crossing is wider.
                if (Kind != SnapKind.None)
                {
                    if (edge > _edge + SAME)
                        return;
                    if (edge >= _edge - SAME)
                    {
                        if (halfWidth < _halfWidth - SAME)
                            return;
                        if (halfWidth <= _halfWidth + SAME && center >= _distance)
                            return;
                    }
                }

                Kind = kind;
                X = px;
                Y = py;
                _edge = edge;
                _halfWidth = halfWidth;
                _distance = center;
            }
        }
    }
}
