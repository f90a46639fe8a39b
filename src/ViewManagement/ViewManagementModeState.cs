/*
 * Defines the view management application mode, which is available only when the base conditions
 * hold and no view export is in progress. Changes to the active renderer document or to export
 * progress raise a change notice for IsAvailable, so listeners re-read it. Stopping the renderer
 * instance resets the mode state.
 */
using System;
using System.ComponentModel;
using Eltador.RendererApi;
using Eltador.Renderer;

namespace Eltador.ViewManagement;

public class ViewManagementModeState : BaseApplicationModeState
{
	private readonly IViewExportManager _viewExportManager;

	public override GuiMode GuiMode => Eltador.GuiMode.ViewManagement;

	public override bool IsAvailable => base.IsAvailable && !_viewExportManager.IsExportInProgress;

	public ViewManagementModeState(IEltadorInstance instance, IRendererActiveDocumentObserver rendererActiveDocumentObserver, IViewExportManager viewExportManager)
		: base(rendererActiveDocumentObserver)
	{
		instance.AddStoppedWeakEventHandler(EltadorInstance_OnStopped, this);
		_viewExportManager = viewExportManager;
		PropertyChangedWeakEventManager.AddHandler(rendererActiveDocumentObserver, RendererActiveDocumentObserver_OnPropertyChanged, this);
		// Given the property name filter, only changes to IsExportInProgress reach this handler,
		// unlike the document observer above, whose property changes of any name are forwarded.
		PropertyChangedWeakEventManager.AddHandler(viewExportManager, ViewExportManager_OnIsExportInProgressChanged, this, nameof(IViewExportManager.IsExportInProgress));
	}

	private void EltadorInstance_OnStopped(object sender, EventArgs e)
	{
		ResetState();
	}

	private void RendererActiveDocumentObserver_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		RaisePropertyChanged(nameof(IsAvailable));
	}

	private void ViewExportManager_OnIsExportInProgressChanged(object sender, PropertyChangedEventArgs e)
	{
		RaisePropertyChanged(nameof(IsAvailable));
	}
}
