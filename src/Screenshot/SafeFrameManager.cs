/*
 * Shows or hides the capture safe frame through the renderer's capture API and tracks the outcome
 * in an observable IsSafeFrameActive flag. The flag changes only after the API reports success, so
 * a failed or unavailable call leaves it unchanged. A weak Started handler shows the frame again
 * when the renderer starts while the flag is set.
 */
using Eltador.RendererApi;

namespace Eltador.Screenshot
{
    public class SafeFrameManager : ObservableObject, ISafeFrameManager
    {
        private readonly IEltadorInstance _eltadorInstance;
        private readonly ILogger _logger;
        private bool _isSafeFrameActive;

        public bool IsSafeFrameActive
        {
            get => _isSafeFrameActive;
            private set => SetProperty(ref _isSafeFrameActive, value);
        }

        public SafeFrameManager(IEltadorInstance eltadorInstance, ILogger logger)
        {
            _eltadorInstance = eltadorInstance;
            // The manager itself is passed as the lifetime object for the weak handler.
            _eltadorInstance.AddStartedWeakEventHandler(OnEltadorStarted, this);
            _logger = logger;
        }

        private void OnEltadorStarted(object sender, System.EventArgs e)
        {
            // Shows the frame again on a renderer start if it was active before.
            if (IsSafeFrameActive)
            {
                ShowSafeFrame();
            }
        }

        public void ShowSafeFrame()
        {
            SetSafeFrameActive(true);
        }

        public void HideSafeFrame()
        {
            SetSafeFrameActive(false);
        }

        private void SetSafeFrameActive(bool isSafeFrameActive)
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                // When no capture API is available, the method returns without logging, and the
                // flag keeps its previous value.
                if (!apiScope.TryGetCaptureApi(out var captureApi)) return;

                var result = captureApi.ShowCaptureSafeFrame(isSafeFrameActive);
                if (result != EltadorResult.Succeed)
                {
                    _logger.LogError(isSafeFrameActive ? "Showing safe frame failed" : "Hiding safe frame failed");

                    return;
                }

                IsSafeFrameActive = isSafeFrameActive;
            }
        }
    }
}
