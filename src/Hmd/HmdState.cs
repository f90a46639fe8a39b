namespace Eltador.Hmd;

/// <summary>
/// Holds whether HMD live view is on; setting the same value raises no change notification.
/// </summary>
public class HmdState : ObservableObject, IHmdState
{
	private bool _isEnabled;

	public bool IsEnabled
	{
		get => _isEnabled;
		set => SetProperty(ref _isEnabled, value);
	}
}
