namespace Eltador.Hmd;

/// <summary>
/// Provides an interface for getting and setting the current HMD option settings.
/// HmdState provides notification when the state changes by implementing INotifyPropertyChanged
/// </summary>
public interface IHmdState : System.ComponentModel.INotifyPropertyChanged
{
	/// <summary>
	/// Boolean value indicating if HMD Live View is enabled.
	/// </summary>
	bool IsEnabled { get; set; }

}
