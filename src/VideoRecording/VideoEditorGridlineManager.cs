/*
 * Keeps the editor's gridline visibility in step with a user toggle and the active GUI mode.
 * Gridlines show only while the toggle is on and the video editor mode is active. A toggle change,
 * or any switch into or out of the video editor mode, recomputes that visibility.
 */
using Eltador.RendererApi;
using Eltador.Renderer;

namespace Eltador.VideoRecording;

public class VideoEditorGridlineManager : ObservableObject
{
	private readonly IVideoEditor _editor;

	private readonly IApplicationState _applicationState;

	private readonly IEltadorInstance _eltadorInstance;

	private bool _showGridlines;

	public bool ShowGridlines
	{
		get
		{
			return _showGridlines;
		}
		set
		{
			if (SetProperty(ref _showGridlines, value))
			{
				ApplyGridlines();
			}
		}
	}

	public VideoEditorGridlineManager(IVideoEditor editor, IApplicationState applicationState, IEltadorInstance eltadorInstance)
	{
		_editor = editor;
		_applicationState = applicationState;
		_eltadorInstance = eltadorInstance;
		_applicationState.GuiModeChanged += OnGuiModeChanged;
	}

	private void OnGuiModeChanged(object sender, GuiModeChangedEventArgs args)
	{
		if (args.NewMode == GuiMode.VideoEditor || args.OldMode == GuiMode.VideoEditor)
		{
			ApplyGridlines();
		}
	}

	private void ApplyGridlines()
	{
		// While the instance isn't running, the change is dropped, not queued. The stored flag is
		// applied at the next toggle or mode switch that happens while it runs.
		if (_eltadorInstance.IsRunning)
		{
			_editor.SetGridlineVisiblity(_showGridlines && _applicationState.GuiMode == GuiMode.VideoEditor);
		}
	}
}
