/*
 * Presents a stack of progress reporters as one, where the most recently added child drives every
 * displayed property. AddProgressInfo pushes children. When the top child reports Completed or
 * Canceled, every finished child in the stack is unsubscribed and removed, and all IProgressInfo
 * properties are re-raised so bindings switch to the new top. Completed means the stack is empty.
 * Mutating members throw NotSupportedException, and Dispose detaches from the remaining children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;

namespace Eltador.Progress
{
    public sealed class StackedProgressInfo : ObservableObject, IProgressInfo, IDisposable
    {
        /// <summary>
        /// Computed once by reflection. RaiseIProgressInfoPropertyChanged uses these names to
        /// notify every property when the top of the stack changes.
        /// </summary>
        private static readonly List<string> ProgressInfoPropertyNames = typeof(IProgressInfo).GetProperties()
            .Select(p => p.Name).ToList();

        private readonly List<IProgressInfo> _progressInfos = new();

        public StackedProgressInfo(IProgressInfo initialProgressInfo)
        {
            AddProgressInfo(initialProgressInfo);
        }

        public void AddProgressInfo(IProgressInfo progress)
        {
            lock (_progressInfos)
            {
                progress.PropertyChanged += ProgressInfo_OnPropertyChanged;

                _progressInfos.Add(progress);
            }
            // Every property is re-raised, because the new child is now the top and all displayed
            // values may differ.
            RaiseIProgressInfoPropertyChanged();
        }

        public ICommand? CancelCommand => _progressInfos.LastOrDefault()?.CancelCommand;

        public void SetCancellationTokenSource(CancellationTokenSource? cancellationTokenSource)
        {
            throw new NotSupportedException();
        }

        public string? Title => _progressInfos.LastOrDefault()?.Title;

        public string? Text => _progressInfos.LastOrDefault()?.Text;

        public ProgressMode Mode => _progressInfos.LastOrDefault()?.Mode ?? ProgressMode.Indeterminate;

        public int Maximum => _progressInfos.LastOrDefault()?.Maximum ?? 0;

        public int Value => _progressInfos.LastOrDefault()?.Value ?? 0;

        /// <summary>
        /// Cancellation shows up as removal from the stack rather than as a Canceled state, so
        /// Canceled is always false. The stack counts as completed once every child has been
        /// removed.
        /// </summary>
        public bool Completed => _progressInfos.Count == 0;

        public bool Canceled => false;

        public void SetBasedProgress(int baseProgress, int partialProgress, int totalProgress, string title,
            string text = null)
        {
            throw new NotSupportedException();
        }

        public void SetProgress(int absoluteProgressPercentage, string title, string text = null)
        {
            throw new NotSupportedException();
        }

        public void SetProgress(int current, int maximum, string title, string text = null)
        {
            throw new NotSupportedException();
        }

        public void SetIndeterminate(string title, string text = null)
        {
            throw new NotSupportedException();
        }

        public void Complete()
        {
            throw new NotSupportedException();
        }

        #region IDisposable pattern

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~StackedProgressInfo()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method.
            Dispose(false);
        }

        /// <summary>
        /// The finalizer path does nothing. Explicit disposal removes the handlers, so the
        /// children's events no longer reference this object.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _progressInfos.ForEach(p => p.PropertyChanged -= ProgressInfo_OnPropertyChanged);
                _progressInfos.Clear();
            }
        }

        #endregion

        private void RemoveProcessedProgressInfos()
        {
            lock (_progressInfos)
            {
                // ToList takes a snapshot first, because removing items from a List while
                // enumerating it throws InvalidOperationException.
                foreach (var p in _progressInfos.Where(p => p.Canceled || p.Completed).ToList())
                {
                    p.PropertyChanged -= ProgressInfo_OnPropertyChanged;
                    _progressInfos.Remove(p);
                }
            }
            RaiseIProgressInfoPropertyChanged();
        }

        private void ProgressInfo_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Events from children below the top are ignored. For a stack of A then B, A
            // completing changes nothing. When B then completes, the sweep removes both, and
            // Completed becomes true.
            if (sender != _progressInfos.LastOrDefault())
            {
                return;
            }

            switch (e.PropertyName)
            {
                case nameof(Title):
                    RaisePropertyChanged(nameof(Title));
                    break;
                case nameof(Text):
                    RaisePropertyChanged(nameof(Text));
                    break;
                case nameof(Value):
                    RaisePropertyChanged(nameof(Value));
                    break;
                case nameof(Mode):
                case nameof(Maximum):
                case nameof(CancelCommand):
                    // These names are the same on child and stack, so the incoming name is raised
                    // unchanged.
                    RaisePropertyChanged(e.PropertyName);
                    break;
                case nameof(Completed):
                case nameof(Canceled):
                    // Completed and Canceled are not re-raised here. The removal raises every
                    // property name afterwards.
                    RemoveProcessedProgressInfos();
                    break;
            }
        }

        private void RaiseIProgressInfoPropertyChanged()
        {
            ProgressInfoPropertyNames.ForEach(RaisePropertyChanged);
        }
    }
}
