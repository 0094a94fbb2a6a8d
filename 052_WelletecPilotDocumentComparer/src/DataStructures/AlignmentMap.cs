using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DocumentComparer.DataStructures
{
    /// <summary>
    /// One point of correspondence between the two documents: a place that is the same place in
    /// both, with where it sits on its own page.
    /// </summary>
    public sealed class AlignmentAnchor
    {
        public AlignmentAnchor(int page1, double y1, int page2, double y2, int runId)
        {
            Page1 = page1;
            Y1 = y1;
            Page2 = page2;
            Y2 = y2;
            RunId = runId;
        }

        /// <summary>Page in the first document, and the distance into it to this anchor.</summary>
        public int Page1 { get; }
        public double Y1 { get; }

        /// <summary>Page in the second document, and the distance into it to this anchor.</summary>
        public int Page2 { get; }
        public double Y2 { get; }

        /// <summary>
        /// Which compare run this anchor stands for.
        /// </summary>
        public int RunId { get; }
    }

    /// <summary>
    /// A correspondence between positions in two documents, given as an ordered list of
    /// <see cref="AlignmentAnchor"/>s.
    /// </summary>
    public sealed class AlignmentMap
    {
        private static readonly AlignmentAnchor[] NoAnchors = new AlignmentAnchor[0];

        public static readonly AlignmentMap Empty = new AlignmentMap(NoAnchors);

        public AlignmentMap(IReadOnlyList<AlignmentAnchor> anchors)
        {
            // A null list is taken as no anchors, so Anchors is never null.
            Anchors = anchors ?? NoAnchors;
        }

        public IReadOnlyList<AlignmentAnchor> Anchors { get; }
        public bool IsEmpty => Anchors.Count == 0;

        /// <summary>
        /// Projects the anchors into absolute offsets: an anchor's own Y on its page, added to
        /// where that page begins.
        /// </summary>
        /// <remarks>
        /// An anchor is dropped if either of its pages does not exist in the given page tops.
        /// </remarks>
        public AlignmentProjection Project(IReadOnlyList<double> pageTops1, IReadOnlyList<double> pageTops2)
        {
            // Without page tops no anchor can be placed, so the result maps every offset to
            // itself.
            if (pageTops1 == null || pageTops2 == null) return AlignmentProjection.Empty;

            var from = new List<double>(Anchors.Count);
            var to = new List<double>(Anchors.Count);
            var runs = new List<int>(Anchors.Count);
            foreach (var anchor in Anchors)
            {
                // Anchors whose page is out of range in either document are skipped; the three
                // lists stay parallel because all three are added together.
                if (anchor.Page1 < 0 || anchor.Page1 >= pageTops1.Count) continue;
                if (anchor.Page2 < 0 || anchor.Page2 >= pageTops2.Count) continue;

                // Example: page top 1000 plus Y1 of 40 gives the absolute offset 1040.
                from.Add(pageTops1[anchor.Page1] + anchor.Y1);
                to.Add(pageTops2[anchor.Page2] + anchor.Y2);
                runs.Add(anchor.RunId);
            }
            return new AlignmentProjection(from.ToArray(), to.ToArray(), runs.ToArray());
        }
    }

    /// <summary>
    /// The offset correspondence between two documents, built from the absolute offsets of the
    /// matching anchors in each.
    /// </summary>
    public sealed class AlignmentProjection
    {
        // Parallel lists of anchor offsets: _from[i] in the first document corresponds to _to[i]
        // in the second, and _runs[i] is the run that anchor belongs to.
        private static readonly double[] NoValues = new double[0];
        private static readonly int[] NoRuns = new int[0];

        public static readonly AlignmentProjection Empty = new AlignmentProjection(NoValues, NoValues);

        private readonly double[] _from;
        private readonly double[] _to;
        private readonly int[] _runs;

        public AlignmentProjection(double[] from, double[] to) : this(from, to, null)
        {
        }

        public AlignmentProjection(double[] from, double[] to, int[] runs)
        {
            // Mismatched or missing offset arrays fall back to an empty projection rather than a
            // partial one.
            if (from == null || to == null || from.Length != to.Length)
            {
                _from = NoValues;
                _to = NoValues;
                _runs = NoRuns;
                return;
            }

            _from = from;
            _to = to;
            // Runs are kept only when there is one per anchor; otherwise IsWithinMatch always
            // answers false.
            _runs = runs != null && runs.Length == from.Length ? runs : NoRuns;
        }

        public bool IsEmpty => _from.Length == 0;

        /// <summary>Maps an offset in the <i>first</i> document to the second.</summary>
        public double Forward(double value) => Map(_from, _to, value);

        /// <summary>Maps an offset in the <i>second</i> document to the first.</summary>
        public double Backward(double value) => Map(_to, _from, value);

        /// <summary>
        /// Whether <paramref name="value"/> — an offset into the first document when
        /// <paramref name="valueInFirst"/> is set, otherwise into the second — lies between two
        /// <i>consecutive</i> anchors of the same run.
        /// </summary>
        public bool IsWithinMatch(double value, bool valueInFirst)
        {
            // Fewer than two anchors leave no stretch to be within.
            if (_runs.Length < 2) return false;

            var line = valueInFirst ? _from : _to;
            // Offsets outside the first and last anchor lie in no stretch between anchors.
            if (value < line[0] || value > line[line.Length - 1]) return false;

            // Which stretch it is in, by the same rule Map uses: from an anchor to the next, inclusive
            // of the one to its left.
            var anchor = Array.BinarySearch(line, value);
            // The complement of a miss gives the insertion point; one less is the anchor to the
            // left. An exact hit on the last anchor is moved back so it belongs to the final
            // stretch.
            if (anchor < 0) anchor = ~anchor - 1;
            else if (anchor == line.Length - 1) anchor--;
            if (anchor < 0 || anchor >= line.Length - 1) return false;

            // The stretch counts as matched only when both its end anchors carry the same run.
            return _runs[anchor] == _runs[anchor + 1];
        }

        /// <summary>
        /// A piecewise-linear map through the given anchors. Outside the first and last anchor the
        /// value is shifted by that anchor's offset; an anchor maps exactly to its counterpart.
        /// </summary>
        private static double Map(double[] from, double[] to, double value)
        {
            // With no anchors the map is the identity.
            if (from.Length == 0) return value;

            // Before the first anchor and after the last one the value keeps that anchor's shift;
            // what sits between two anchors is interpolated.
            if (value <= from[0] || value >= from[from.Length - 1])
            {
                var index = value <= from[0] ? 0 : from.Length - 1;
                // Example: first anchor at 100 mapping to 130, value 50 gives 80.
                return value + (to[index] - from[index]);
            }

            var keyIndex = Array.BinarySearch(from, value);
            // An exact anchor maps straight to its counterpart.
            if (keyIndex >= 0) return to[keyIndex];

            // Not found → -insertion - 1.
            var i = ~keyIndex - 1;
            var span = from[i + 1] - from[i];
            // Two anchors at the same offset would divide by zero, so the left counterpart is
            // used.
            if (span <= 0d) return to[i];

            // Example: anchors 100→200 and 200→400, value 150 gives 200 + 0.5 × 200 = 300.
            return to[i] + ((value - from[i]) / span) * (to[i + 1] - to[i]);
        }
    }
}
