using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Eltador.WorldTransfer
{
    /// <summary>
    /// Live updates are enabled when they are requested and possible, the CAD does not block them and no blocking
    /// reason is present.
    /// </summary>
    public class LiveUpdatesState : ObservableObject, ILiveUpdatesState
    {
        private readonly HashSet<LiveUpdateBlockingReason> _blockingReasons = new();
        private bool _areLiveUpdatesRequested;
        private bool _areLiveUpdateChangesPossible;
        private bool _areLiveUpdatesEnforced;
        private bool _areLiveUpdatesBlockedByCad;

        /// <summary>
        /// Enforcement is not part of this; AreLiveUpdatesEnforced does not change it.
        /// </summary>
        public bool LiveUpdatesEnabled => AreLiveUpdatesRequested && AreLiveUpdateChangesPossible && !AreLiveUpdatesBlockedByCad && _blockingReasons.Count == 0;

        public bool AreLiveUpdatesRequested
        {
            get => _areLiveUpdatesRequested;
            // Set raises LiveUpdatesEnabled only when the result flips: with possible false,
            // toggling requested raises no LiveUpdatesEnabled change.
            set => Set(ref _areLiveUpdatesRequested, value);
        }

        /// <summary>
        /// Set by the add-in, which knows whether its CAD program sends live updates.
        /// </summary>
        public bool AreLiveUpdateChangesPossible
        {
            get => _areLiveUpdateChangesPossible;
            set => Set(ref _areLiveUpdateChangesPossible, value);
        }

        public bool AreLiveUpdatesEnforced
        {
            get => _areLiveUpdatesEnforced;
            // SetProperty alone suffices, since enforcement does not feed LiveUpdatesEnabled.
            private set => SetProperty(ref _areLiveUpdatesEnforced, value);
        }

        public bool AreLiveUpdatesBlockedByCad
        {
            get => _areLiveUpdatesBlockedByCad;
            set => Set(ref _areLiveUpdatesBlockedByCad, value);
        }

        /// <summary>
        /// A reason is held once: a second Add is ignored, and one Remove clears it.
        /// </summary>
        public void AddBlockingReason(LiveUpdateBlockingReason reason) => ChangeReasons(() => _blockingReasons.Add(reason));

        public void RemoveBlockingReason(LiveUpdateBlockingReason reason) => ChangeReasons(() => _blockingReasons.Remove(reason));

        /// <summary>
        /// Always counts as a change, but LiveUpdatesEnabled is raised only when clearing flips it.
        /// </summary>
        public void ClearBlockingReasons() => ChangeReasons(() => { _blockingReasons.Clear(); return true; });

        public bool IsBlockingReason(LiveUpdateBlockingReason reason) => _blockingReasons.Contains(reason);

        public void StartEnforcedLiveUpdates() => AreLiveUpdatesEnforced = true;

        public void StopEnforcedLiveUpdates() => AreLiveUpdatesEnforced = false;

        private void Set(ref bool field, bool value, [CallerMemberName] string propertyName = null)
        {
            // Read before the change so the flip can be detected.
            var wasEnabled = LiveUpdatesEnabled;
            if (SetProperty(ref field, value, propertyName) && wasEnabled != LiveUpdatesEnabled)
                RaisePropertyChanged(nameof(LiveUpdatesEnabled));
        }

        private void ChangeReasons(Func<bool> change)
        {
            var wasEnabled = LiveUpdatesEnabled;
            if (change() && wasEnabled != LiveUpdatesEnabled)
                RaisePropertyChanged(nameof(LiveUpdatesEnabled));
        }
    }
}
