/*
 * Adapts CAD export progress reports onto an IProgressInfo. A caller either supplies an external
 * info with a base percentage through InitializeProgressInfo, or calls Start to create a private
 * one. Each report is scaled into the range above the base, and Finish completes only a privately
 * created info before clearing all state.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad;

namespace Eltador.Progress
{
    public class ExportProgress : IExportProgress
    {
        private IProgressInfo? _progressInfo;

        private int _baseProgress;

        private bool _hasExternalProgress;

        public void InitializeProgressInfo(IProgressInfo progressInfo, int baseProgress)
        {
            _progressInfo = progressInfo;
            _baseProgress = baseProgress;
            _hasExternalProgress = true;
        }

        public void Start()
        {
            // The ??= keeps an info already supplied through InitializeProgressInfo.
            _progressInfo ??= new ProgressInfo();
        }

        public Task ReportProgressAsync(Eltador.Cad.ProgressInfo progress)
        {
            // Reports arriving before Start or InitializeProgressInfo, or after Finish, are
            // dropped. progress.Progress is treated as a value out of 100.
            _progressInfo?.SetBasedProgress(_baseProgress, progress.Progress, 100, progress.Description);

            return Task.CompletedTask;
        }

        public void Finish()
        {
            if (_progressInfo is not null)
            {
                // An externally supplied info is left open, so its owner decides when it
                // completes.
                if (!_hasExternalProgress)
                {
                    _progressInfo.Complete();
                }

                _progressInfo = null;
                _baseProgress = 0;
                _hasExternalProgress = false;
            }
        }

        ValueTask IAsyncDisposable.DisposeAsync()
        {
#pragma warning disable VSTHRD103
            // There is currently no known situation where an asynchronous operation is performed.
            return ValueTask.CompletedTask;
#pragma warning restore VSTHRD103
        }
    }
}
