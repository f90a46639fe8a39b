/*
 * An observable holder for two independent flags, edit mode and importing, whose setters raise
 * change notifications through SetProperty.
 */
namespace Eltador.SiteContext
{
    public class SiteContextState : ObservableObject
    {
        private bool _isEditModeEnabled;

        private bool _isImporting;

        public bool IsEditModeEnabled
        {
            get => _isEditModeEnabled;
            set => SetProperty(ref _isEditModeEnabled, value);
        }

        public bool IsImporting
        {
            get => _isImporting;
            set => SetProperty(ref _isImporting, value);
        }
    }
}
