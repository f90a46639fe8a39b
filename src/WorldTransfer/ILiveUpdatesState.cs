using System.ComponentModel;

namespace Eltador.WorldTransfer
{
    /// <summary>
    /// Combines the user's request, add-in support, CAD blocking and a set of blocking reasons to
    /// decide whether model changes are sent live.
    /// </summary>
    public interface ILiveUpdatesState : INotifyPropertyChanged
    {
        /// <summary>
        /// Indicates whether live updates will be sent when possible.
        /// </summary>
        bool LiveUpdatesEnabled { get; }
        /// <summary>
        /// Indicates whether live updates are requested for sending in the current export.
        /// If true, live updates will be sent on model changes.
        /// </summary>
        bool AreLiveUpdatesRequested { get; set; }

        /// <summary>
        /// Indicates whether live updates are possible, since the currently selected add-in supports live updates.
        /// If true, live updates can be sent during an export.
        /// </summary>
        bool AreLiveUpdateChangesPossible { get; }
        /// <summary>
        /// Indicates whether the history of live updates will be reset on the next export and all materials and objects in CAD will be sent again in their current livestate.
        /// </summary>
        bool AreLiveUpdatesEnforced { get; }

        /// <summary>
        /// Exists because it might be necessary for the CAD to block live updates to the renderer even though the CAD supports live updates and sends them normally.
        /// </summary>
        bool AreLiveUpdatesBlockedByCad { get; set; }

        /// <summary>
        /// Several independent reasons can block live updates at once; each must be removed
        /// separately before updates resume.
        /// </summary>
        void AddBlockingReason(LiveUpdateBlockingReason reason);
        void RemoveBlockingReason(LiveUpdateBlockingReason reason);
        /// <summary>
        /// Drops every blocking reason at once, including ones added by other callers.
        /// </summary>
        void ClearBlockingReasons();
        bool IsBlockingReason(LiveUpdateBlockingReason reason);

        /// <summary>
        /// Enforces live updates on the next export.
        /// </summary>

        void StartEnforcedLiveUpdates();
        /// <summary>
        /// Stops enforcing updates.
        /// Note that this must be called before releasing a model in CAD in order to not keep state that had been depending on the CADModelActiveProcess.
        /// </summary>
        void StopEnforcedLiveUpdates();
    }
}
