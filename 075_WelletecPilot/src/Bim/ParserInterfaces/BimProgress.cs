using System;
using Welletec.Pilot.BimConverters.Core.ServerOperations;

namespace Welletec.Pilot.Bim.ParserInterfaces
{
    /// <summary>
    /// Ход разбора модели: каждый шаг передаётся обработчику вместе с самим объектом, чтобы
    /// обработчик мог отменить разбор (Cancel); парсеры проверяют Canceled.
    /// </summary>
    public class BimProgress : IProgress<IBimProgressStep>
    {
        private readonly Action<(BimProgress progress, IBimProgressStep step)> _handler;

        public BimProgress(Action<(BimProgress progress, IBimProgressStep step)> handler)
        {
            _handler = handler;
        }

        public bool Canceled { get; private set; }

        public void Cancel()
        {
            Canceled = true;
        }

        public void Report(IBimProgressStep value)
        {
            _handler?.Invoke((this, value));
        }
    }

    /// <summary>Шаг хода разбора: стадия, процент, сообщение, ошибка.</summary>
    public class BimProgressStep : IBimProgressStep
    {
        /// <summary>Новый шаг (стадия и процент задаются цепочкой With...).</summary>
        public static BimProgressStep Progression => new BimProgressStep();

        public ServerOperationStatus Stage { get; private set; }
        public int Progress { get; private set; }
        public string Message { get; private set; }
        public Exception RuntimeException { get; private set; }

        public BimProgressStep WithStage(ServerOperationStatus stage)
        {
            Stage = stage;
            return this;
        }

        public BimProgressStep WithProgress(int progress)
        {
            Progress = progress;
            return this;
        }
    }
}
