/*
 * Aggregates a fixed collection of child progress reporters into one read-only percentage view.
 * The constructor subscribes to each child's PropertyChanged, and the handler re-raises the
 * matching property on this object so bindings refresh. Title and Text follow the first child not
 * yet completed, or the last child once all are done. Value averages the child percentages,
 * Completed needs every child and Canceled any child. Only SetCancellationTokenSource does
 * anything among the mutators: it forwards to the children and builds one combined cancel command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Eltador.ExtensionMethods;

namespace Eltador.Progress
{
    public sealed class CombinedProgressInfo : ObservableObject, IProgressInfo
    {
        /// <summary>
        /// The collection passed in is stored as is. Children are subscribed only in the
        /// constructor, so items added to it later raise no notifications here.
        /// </summary>
        private readonly ICollection<IProgressInfo> _progressInfos;
        private ICommand? _cancellationCommand;

        public CombinedProgressInfo(ICollection<IProgressInfo> progressInfos)
        {
            _progressInfos = progressInfos;

            foreach (var progressInfo in _progressInfos)
            {
                progressInfo.PropertyChanged += ProgressInfo_OnPropertyChanged;
            }
        }

        public ICommand? CancelCommand
        {
            get => _cancellationCommand;
            private set => SetProperty(ref _cancellationCommand, value);
        }

        public string Title
        {
            get
            {
                // With an empty collection, Last() throws InvalidOperationException, and Value
                // divides by a Count of 0.
                var progressInfo = _progressInfos.FirstOrDefault(x => !x.Completed) ?? _progressInfos.Last();
                return progressInfo.Title;
            }
        }

        public string? Text
        {
            get
            {
                var progressInfo = _progressInfos.FirstOrDefault(x => !x.Completed) ?? _progressInfos.Last();
                return progressInfo.Text;
            }
        }

        /// <summary>
        /// Mode and Maximum are fixed, because Value is always expressed on a 0 to 100 scale.
        /// </summary>
        public ProgressMode Mode => ProgressMode.Percentage;

        public int Maximum => 100;

        /// <summary>
        /// Average of the children's percentages (value × 100 / maximum), e.g. 40 % and 3 of 4 give 57;
        /// an indeterminate child (maximum 0) counts as 0, and integer division truncates.
        /// </summary>
        public int Value => _progressInfos.Sum(x => x.Value * 100 / Math.Max(x.Maximum, 1)) / _progressInfos.Count;

        public bool Completed => _progressInfos.All(x => x.Completed);

        public bool Canceled => _progressInfos.Any(x => x.Canceled);

        /// <summary>
        /// All progress-setting members throw NotSupportedException, because progress is set on the
        /// children directly.
        /// </summary>
        public void SetBasedProgress(int baseProgress, int partialProgress, int totalProgress, string title,
            string? text = null)
        {
            throw new NotSupportedException();
        }

        public void SetProgress(int absoluteProgressPercentage, string title, string? text = null)
        {
            throw new NotSupportedException();
        }

        public void SetProgress(int current, int maximum, string title, string? text = null)
        {
            throw new NotSupportedException();
        }

        public void SetIndeterminate(string title, string? text = null)
        {
            throw new NotSupportedException();
        }

        public void SetCancellationTokenSource(CancellationTokenSource? cancellationTokenSource)
        {
            _progressInfos.ForEach(x => x.SetCancellationTokenSource(cancellationTokenSource));

            if (cancellationTokenSource is null)
            {
                CancelCommand = null;
            }
            else
            {
                // Cancel runs each child's own CancelCommand. The null-forgiving operator relies
                // on every child having built one from the non-null source passed just above. For
                // ProgressInfo children, each command cancels that same source, and repeated
                // Cancel calls on a source have no further effect.
                CancelCommand = new RelayCommand(_ => _progressInfos.ForEach(x => x.CancelCommand!.Execute(null)));
            }
        }

        public void Complete()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only these five names are forwarded. Mode, Maximum and CancelCommand changes in children
        /// are not forwarded, since this object reports fixed values or its own command for them.
        /// </summary>
        private void ProgressInfo_OnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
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
                case nameof(Completed):
                    RaisePropertyChanged(nameof(Completed));
                    break;
                case nameof(Canceled):
                    RaisePropertyChanged(nameof(Canceled));
                    break;
            }
        }
    }
}
