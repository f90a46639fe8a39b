/*
 * Holds the observable progress state of one operation. Every setter goes through SetProperty, so
 * bindings get change notifications. The Set* methods switch between percentage, fraction and
 * indeterminate mode, and each rewrites the title and text. Cancellation is wired by registering
 * on a token source: when it fires, Canceled and Completed become true, and CancelCommand cancels
 * that source.
 */
using System;
using System.Threading;
using System.Windows.Input;

namespace Eltador.Progress
{
    public sealed class ProgressInfo : ObservableObject, IProgressInfo
    {
        private ICommand? _cancellationCommand;
        /// <summary>
        /// This stays null until the first Set* call assigns a title.
        /// </summary>
        private string _title;
        private string? _text;
        private ProgressMode _mode;
        private int _value;
        private int _maximum;
        private bool _completed;
        private bool _canceled;

        public ICommand? CancelCommand
        {
            get => _cancellationCommand;
            private set => SetProperty(ref _cancellationCommand, value);
        }

        public string Title
        {
            get => _title;
            private set => SetProperty(ref _title, value);
        }

        public string? Text
        {
            get => _text;
            private set => SetProperty(ref _text, value);
        }

        public ProgressMode Mode
        {
            get => _mode;
            private set => SetProperty(ref _mode, value);
        }

        public int Value
        {
            get => _value;
            private set => SetProperty(ref _value, value);
        }

        public int Maximum
        {
            get => _maximum;
            private set => SetProperty(ref _maximum, value);
        }

        public bool Completed
        {
            get => _completed;
            private set => SetProperty(ref _completed, value);
        }

        public bool Canceled
        {
            get => _canceled;
            private set => SetProperty(ref _canceled, value);
        }

        public void SetBasedProgress(int baseProgress, int partialProgress, int totalProgress, string title,
            string? text = null)
        {
            // Scales the partial progress into the range left above the base. For example, base 40
            // and 30 of 60 give partialMax 60, then 30*60/60 = 30, plus 40 = 70. The cap at 99
            // keeps based progress from reaching 100 before Complete. A totalProgress of 0 throws
            // DivideByZeroException.
            int partialMax = 100 - baseProgress;
            int absoluteProgressPercentage = Math.Min(99, (partialProgress * partialMax) / totalProgress + baseProgress);
            SetProgress(absoluteProgressPercentage, title, text);
        }

        public void SetProgress(int absoluteProgressPercentage, string title, string? text = null)
        {
            Maximum = 100;
            // Clamps to 0 to 100, so -5 becomes 0 and 130 becomes 100.
            Value = Math.Min(Math.Max(0, absoluteProgressPercentage), 100);
            Mode = ProgressMode.Percentage;
            Title = title;
            Text = text;
        }

        public void SetProgress(int current, int maximum, string title, string? text = null)
        {
            // Fraction mode stores current and maximum without clamping.
            Value = current;
            Maximum = maximum;
            Mode = ProgressMode.Fraction;
            Title = title;
            Text = text;
        }

        public void SetIndeterminate(string title, string? text = null)
        {
            Value = 0;
            Maximum = 0;
            Mode = ProgressMode.Indeterminate;
            Title = title;
            Text = text;
        }

        public void SetCancellationTokenSource(CancellationTokenSource? cancellationTokenSource)
        {
            if (cancellationTokenSource is null)
            {
                CancelCommand = null;
            }
            else
            {
                // If the source is already canceled, the callback runs at once, during this call.
                cancellationTokenSource.Token.Register(() =>
                {
                    Canceled = true;
                    Complete();
                });

                CancelCommand = new RelayCommand(_ => cancellationTokenSource!.Cancel());
            }
        }

        /// <summary>
        /// Only sets the flag. Value, Mode and the texts keep their last values.
        /// </summary>
        public void Complete()
        {
            Completed = true;
        }
    }
}
