/*
 * Defines the video editor application mode: when it can be entered, what happens on entry and
 * exit, and when its availability must be re-read. It is available only if the base check passes,
 * no view export is running and the projection mode isn't orthographic. Changes to settings, the
 * active document or export progress each raise a change notice for IsAvailable. Entering shows
 * the video path. Leaving first waits for any running video export, then leaves the keyframe,
 * stops preview and hides the path. Stopping the renderer instance resets the state.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Avalonia.Threading;
using Eltador.BasicTypes;
using Eltador.RendererApi;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;
using Eltador.Renderer;
using Eltador.ViewManagement;

namespace Eltador.VideoRecording;

public class VideoEditorModeState : BaseApplicationModeState
{
	private readonly IEltadorInstance _instance;

	private readonly ISettingsDataProvider _settingsProvider;

	private readonly IVideoEditor _videoEditor;

	private readonly VideoCaptureState _videoCaptureState;

	private readonly IViewExportManager _viewExportManager;

	public override GuiMode GuiMode => GuiMode.VideoEditor;

	public override bool IsAvailable
	{
		get
		{
			if (base.IsAvailable && !_viewExportManager.IsExportInProgress)
			{
				return _settingsProvider.CurrentSettingsData.GetValue<ProjectionMode, ProjectionModes>() != ProjectionModes.ORTHOGRAPHIC;
			}
			return false;
		}
	}

	public VideoEditorModeState(IEltadorInstance instance, ISettingsDataProvider settingsProvider, IVideoEditor videoEditor, IRendererActiveDocumentObserver rendererActiveDocumentObserver, IViewExportManager viewExportManager, VideoCaptureState videoCaptureState)
		: base(rendererActiveDocumentObserver)
	{
		_instance = instance;
		_instance.AddStoppedWeakEventHandler(EltadorInstance_OnStopped, this);
		_settingsProvider = settingsProvider;
		_videoEditor = videoEditor;
		_viewExportManager = viewExportManager;
		_settingsProvider.CurrentSettingsData.SettingChanged += WeakEventHandler.Build<SettingChangedEventArgs>(ObservableSettingsData_OnSettingChanged, this, delegate(EventHandler<SettingChangedEventArgs> h)
		{
			_settingsProvider.CurrentSettingsData.SettingChanged -= h;
		});
		PropertyChangedWeakEventManager.AddHandler(rendererActiveDocumentObserver, RendererActiveDocumentObserver_OnPropertyChanged, this);
		// Given the property name filter, only changes to IsExportInProgress are forwarded here.
		PropertyChangedWeakEventManager.AddHandler(viewExportManager, ViewExportManager_OnIsExportInProgressChanged, this, nameof(IViewExportManager.IsExportInProgress));
		_videoCaptureState = videoCaptureState;
	}

	private void EltadorInstance_OnStopped(object sender, EventArgs e)
	{
		ResetState();
	}

	private void ObservableSettingsData_OnSettingChanged(object sender, SettingChangedEventArgs e)
	{
		RaisePropertyChanged(nameof(IsAvailable));
	}

	private void RendererActiveDocumentObserver_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		RaisePropertyChanged(nameof(IsAvailable));
	}

	private void ViewExportManager_OnIsExportInProgressChanged(object sender, PropertyChangedEventArgs e)
	{
		RaisePropertyChanged(nameof(IsAvailable));
	}

	protected override Task<bool> OnTryEnableAsync()
	{
		// Entry never really awaits: the task is already complete, and its result is false if
		// showing the path threw.
		return Task.FromResult(InvokeSafely(delegate
		{
			_videoEditor.SetVideoPathVisibility(visible: true);
		}));
	}

	protected override async Task<bool> OnTryDisableAsync()
	{
		// VerifyAccess throws when this is called off the Avalonia UI thread.
		Dispatcher.UIThread.VerifyAccess();
		// Leaving is deferred while a video export runs. A local handler completes tcs once
		// IsExporting turns false and unsubscribes itself, so the method resumes only after the
		// export ends. The await stays pending until some property change reports IsExporting as
		// false.
		if (_videoCaptureState.IsExporting)
		{
			TaskCompletionSource tcs = new TaskCompletionSource();
			_videoCaptureState.PropertyChanged += OnVideoStateOnPropertyChanged;
			await tcs.Task;
			void OnVideoStateOnPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				if (!_videoCaptureState.IsExporting)
				{
					_videoCaptureState.PropertyChanged -= OnVideoStateOnPropertyChanged;
					tcs.SetResult();
				}
			}
		}
		return InvokeSafely(delegate
		{
			try
			{
				_videoEditor.LeaveEnteredKeyframe();
				_videoEditor.StopPreview();
				_videoEditor.SetVideoPathVisibility(visible: false);
			}
			catch (EltadorRendererException ex)
			{
				// An InputMovementError from the renderer is swallowed, so leaving still counts as
				// success. Any other renderer error is rethrown, and InvokeSafely turns it into
				// false. In both cases the calls after the failing one are skipped.
				if (ex.ErrorCode != EltadorResult.InputMovementError)
				{
					throw;
				}
			}
		});
	}

	/// <summary>
	/// Turns any exception from action into false, so enabling and disabling report failure instead
	/// of throwing. True means action completed.
	/// </summary>
	private bool InvokeSafely(Action action)
	{
		try
		{
			action();
		}
		catch
		{
			return false;
		}
		return true;
	}
}
