using System;

namespace Eltador.Progress
{
    public static class ProgressInfoLinker
    {
        /// <summary>
        /// Links the Progress of the <c>ProgressInfo</c> to the changes of the parametric progress, assuming values from 0 to maxProgress.
        /// </summary>
        /// <param name="progress">Reporting progress from 0 to maxProgress.</param>
        /// <param name="progressInfo"><c>ProgressInfo</c> to be set regarding to <c>Progress</c>.</param>
        /// <param name="maxProgress">Maximum value of <c>Progress</c> parameter.</param>
        /// <param name="title">Title of the progress <c>ProgressInfo</c>.</param>
        /// <param name="message">Message of the progress <c>ProgressInfo</c>.</param>
        public static void LinkProgressAndPercentageProgressInfo(System.Progress<int> progress,
                                                                 ProgressInfo progressInfo,
                                                                 double maxProgress,
                                                                 string title,
                                                                 string? message = null)
        {
            // Starts at 0 without the message; later reports carry it.
            progressInfo.SetProgress(0, title);

            // Progress<T> raises ProgressChanged on the context captured when it was created, not
            // on the reporting thread.
            progress.ProgressChanged += (_, completed) =>
            {
                // Scales to percent and truncates, e.g. 30 of 120 gives 25; results above 100 are
                // clamped by SetProgress.
                int progressPercentage = (int)(completed / maxProgress * 100);

                progressInfo.SetProgress(progressPercentage, title, message);
            };
        }
    }
}
