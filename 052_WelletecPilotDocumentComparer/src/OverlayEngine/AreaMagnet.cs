using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.DocumentComparer.OverlayEngine
{
    /// <summary>
    /// Следит за положением слоя области, пока его везут,
    /// и липнет к месту, где та же область стоит на другой странице.
    /// </summary>
    public sealed class AreaMagnet : IDisposable
    {
        /// <summary>
        /// Длинная сторона картинки области.
        /// </summary>
        private const double TEMPLATE_SIDE = 384;

        /// <summary>
        /// Наибольший масштаб картинки области.
        /// </summary>
        private const double MAX_SCALE = 2;

        /// <summary>
        /// Запас вокруг области при подготовке окна поиска, в долях её длинной стороны.
        /// </summary>
        private const double REGION_MARGIN = 1.5;

        /// <summary>
        /// Magnet state is read and written without locks, so Move must be called from a thread
        /// with a synchronisation context, such as the UI thread, for continuations to return to
        /// it.
        /// </summary>
        private readonly DocumentContext _source;
        private readonly int _sourcePage;
        private readonly Rect _sourceRect;
        private readonly DocumentContext _target;
        private readonly int _targetPage;

        private readonly Action<Rect?> _onSnap;
        private readonly double _scale;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        /// <summary>
        /// Картинка исходной области.
        /// </summary>
        private InkImage _template;
        /// <summary>
        /// Картинка окна поиска на целевой странице.
        /// </summary>
        private InkImage _region;

        /// <summary>
        /// На сколько образец отступает от верхнего левого края своей области.
        /// </summary>
        private Vector _templateShift;
        /// <summary>
        /// Верхний левый угол окна поиска.
        /// </summary>
        private Point _regionOrigin;

        /// <summary>
        /// Окно поиска в координатах страницы.
        /// </summary>
        private Rect _regionRect = Rect.Empty;
        /// <summary>
        /// Окно поиска, которое запрашивали у отрисовки, до обрезки краем страницы.
        /// </summary>
        private Rect _regionRequest = Rect.Empty;

        /// <summary>
        /// These flags let only one prepare or coarse match run at a time; moves that arrive
        /// meanwhile only replace _pending.
        /// </summary>
        private bool _isPreparing;
        private bool _isMatching;
        /// <summary>
        /// Последний запрос Move, ещё не взятый в поиск.
        /// </summary>
        private (Rect, double)? _pending;

        /// <summary>
        /// Где нашёлся последний грубый слепок.
        /// </summary>
        private Rect? _lastCoarse;
       
        /// <summary>
        /// Грубый слепок, по которому сделано последнее уточнение.
        /// </summary>
        private Rect? _refinedFor;
        /// <summary>
        /// Refined result for _refinedFor; it is reused while later coarse matches stay within
        /// CoarseTolerance of it.
        /// </summary>
        private Rect? _refined;
        private bool _isRefining;
        /// <summary>
        /// Слепок, ожидающий уточнения, пока идёт прежнее.
        /// </summary>
        private Rect? _refineRequest;


        /// <summary>
        /// The scale is fixed for the magnet's lifetime, so template and region are rendered once
        /// at the same scale.
        /// </summary>
        public AreaMagnet(
            DocumentContext source, int sourcePage, Rect sourceRect,
            DocumentContext target, int targetPage,
            Action<Rect?> onSnap)
        {
            _source = source;
            _sourcePage = sourcePage;
            _sourceRect = sourceRect;
            _target = target;
            _targetPage = targetPage;
            _onSnap = onSnap;
            // Max with 1 prevents division by zero for an empty area.
            _scale = System.Math.Min(MAX_SCALE,
                TEMPLATE_SIDE / System.Math.Max(1, System.Math.Max(sourceRect.Width, sourceRect.Height)));
        }

        /// <summary>
        /// Область переехала на новое место на целевой странице.
        /// </summary>
        public void Move(Rect raw, double radius)
        {
            // After Dispose every call is ignored.
            if (_cancellation.IsCancellationRequested)
            {
                return;
            }

            // Only the newest request is kept; older ones in between are dropped.
            _pending = (raw, radius);
            if (_isPreparing || _isMatching)
            {
                return;
            }

            Rect need = raw;
            // The window must hold the frame plus twice the radius, so a shift of up to radius
            // still fits the template.
            need.Inflate(2 * radius, 2 * radius);
            if (_region == null || !_regionRequest.Contains(need))
            {
                // Not awaited; it ends with ContinuePending, which repeats the newest request.
                PrepareAsync(need);
                return;
            }

            MatchAsync();
        }

        /// <summary>
        /// Готовит картинку образца и окна поиска вокруг области.
        /// </summary>
        /// <param name="around">
        /// Где область стоит сейчас, с запасом на её сдвиг.
        /// </param>
        private async Task PrepareAsync(Rect around)
        {
            _isPreparing = true;
            try
            {
                // The source template is rendered once; only the target window is rendered again
                // when the area leaves it.
                if (_template == null)
                {
                    (InkImage Ink, Point Origin)? template = await AreaLocator.RenderAreaAsync(
                        _source, _sourcePage, _sourceRect, _scale, _cancellation.Token);
                    if (template == null)
                    {
                        // On failure the pending request stays in _pending and is retried only by
                        // the next Move.
                        return;
                    }

                    _template = template.Value.Ink;
                    _templateShift = _sourceRect.TopLeft - template.Value.Origin;
                }

                // Example: a 100 by 40 area gets a margin of 150 on every side, a window of 400 by
                // 340.
                double margin = REGION_MARGIN * System.Math.Max(around.Width, around.Height);
                Rect region = around;
                region.Inflate(margin, margin);

                (InkImage Ink, Point Origin)? target =
                    await AreaLocator.RenderAreaAsync(_target, _targetPage, region, _scale, _cancellation.Token);
                if (target == null)
                {
                    return;
                }

                _region = target.Value.Ink;
                _regionOrigin = target.Value.Origin;
                // Window size is measured from the rendered pixels, so containment tests match
                // what can be searched.
                _regionRect = new Rect(_regionOrigin,
                    new Size(_region.Width / _scale, _region.Height / _scale));
                _regionRequest = region;
            }
            catch (OperationCanceledException)
            {
                return;
            }
            finally
            {
                _isPreparing = false;
            }

            ContinuePending();
        }

        /// <summary>
        /// Ищет образец в готовом окне поиска.
        /// </summary>
        private async Task MatchAsync()
        {
            (Rect, double)? request = _pending;
            _pending = null;
            if (request == null)
            {
                return;
            }

            _isMatching = true;
            Rect? snap;
            try
            {
                // Fields are copied into locals so the background search does not see a window
                // replaced later.
                InkImage template = _template;
                InkImage region = _region;
                Point regionOrigin = _regionOrigin;
                double scale = _scale;
                Vector shift = _templateShift;
                snap = await Task.Run(
                    () => FindSnap(template, region, regionOrigin, scale, shift, request.Value.Item1, request.Value.Item2), _cancellation.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            finally
            {
                _isMatching = false;
            }

            // Dispose may happen during the search; its result is then dropped.
            if (_cancellation.IsCancellationRequested)
            {
                return;
            }
            _lastCoarse = snap;
            if (snap != null)
            {
                // _refinedFor is set together with _refined, so it has a value whenever _refined
                // does.
                if (_refined != null && IsSamePlace(_refinedFor.Value, snap.Value))
                {
                    snap = _refined;
                }
                else
                {
                    // Not awaited; the coarse snap is reported at once and the refined one later.
                    RefineAsync(snap.Value);
                }
            }

            _onSnap(snap);
            ContinuePending();
        }

        /// <summary>
        /// Допуск грубого сопоставления.
        /// </summary>
        private double CoarseTolerance => 2 / _scale + 1;

        /// <summary>
        /// Compares positions only; sizes are the same area's.
        /// </summary>
        private bool IsSamePlace(Rect a, Rect b) =>
            System.Math.Abs(a.X - b.X) <= CoarseTolerance &&
            System.Math.Abs(a.Y - b.Y) <= CoarseTolerance;

        /// <summary>
        /// Уточняет, в какое место переложилась область по последнему грубому слепку.
        /// </summary>
        private async Task RefineAsync(Rect coarse)
        {
            if (_isRefining)
            {
                // Only the newest request waits; earlier ones are dropped.
                _refineRequest = coarse;
                return;
            }

            _isRefining = true;
            Rect? refined;
            try
            {
                refined = await AreaLocator.RefineAsync(
                    _source, _sourcePage, _sourceRect, _target, _targetPage,
                    coarse, CoarseTolerance, _cancellation.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            finally
            {
                _isRefining = false;
            }

            if (_cancellation.IsCancellationRequested)
            {
                return;
            }
            if (refined != null)
            {
                _refinedFor = coarse;
                _refined = refined;
                // The refined place is reported only if the last coarse match is still near it, so
                // a late result cannot pull the frame back.
                if (_lastCoarse != null && IsSamePlace(_lastCoarse.Value, coarse))
                {
                    _onSnap(refined);
                }
            }

            Rect? next = _refineRequest;
            _refineRequest = null;
            // A waiting request is skipped when the current refinement already covers it.
            if (next != null && (_refined == null || !IsSamePlace(_refinedFor.Value, next.Value)))
            {
                RefineAsync(next.Value);
            }
        }

        /// <summary>
        /// Возвращается к запросу, пришедшему во время работы.
        /// </summary>
        private void ContinuePending()
        {
            if (_pending != null && !_cancellation.IsCancellationRequested)
            {
                Move(_pending.Value.Item1, _pending.Value.Item2);
            }
        }

        /// <summary>
        /// Ищет образец рядом с рамкой слоя
        /// и возвращает её место в координатах страницы.
        /// </summary>
        private static Rect? FindSnap(
            InkImage template, InkImage region, Point regionOrigin,
            double scale, Vector templateShift, Rect raw, double radius)
        {
            // The expected template pixel comes from the frame corner minus the template shift,
            // measured from the window origin.
            AreaMatch? match = AreaMatcher.FindNear(
                template, region,
                (int)System.Math.Round((raw.X - templateShift.X - regionOrigin.X) * scale),
                (int)System.Math.Round((raw.Y - templateShift.Y - regionOrigin.Y) * scale),
                System.Math.Max(1, (int)System.Math.Ceiling(radius * scale)));
            if (match == null)
            {
                return null;
            }

            // Sub-pixel position is used here for smooth snapping while dragging.
            return new Rect(
                regionOrigin.X + match.Value.PreciseX / scale + templateShift.X,
                regionOrigin.Y + match.Value.PreciseY / scale + templateShift.Y,
                raw.Width, raw.Height);
        }

        public void Dispose()
        {
            // Running tasks see cancellation and stop reporting, but the token source is not
            // disposed.
            _cancellation.Cancel();
            _pending = null;
        }
    }
}
