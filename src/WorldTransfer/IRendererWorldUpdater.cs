using System;
using System.Collections.Generic;
using System.ComponentModel;
using Eltador.Assets;
using Eltador.Cad.ExportedWorld;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.WorldExport;
using GlmSharp;

namespace Eltador.WorldTransfer
{
    /// <summary>
    /// Keeps the last sent root so later exports can send only differences; events report transfer
    /// progress to listeners.
    /// </summary>
    public interface IRendererWorldUpdater : IRendererWorldState, INotifyPropertyChanged
    {
        event EventHandler<WorldTransferEventArgs> UpdateStarted;
        event EventHandler<WorldTransferEventArgs> InitialUpdateCompleted;
        event EventHandler<WorldTransferEventArgs> UpdateComplete;
        event EventHandler<WorldTransferEventArgs> SendingGeometry;

        event EventHandler<AssetDownloadFailedEventArgs> AssetDownloadFailed;

        /// <summary>
        /// This property exists, so that the updater does not need to be passed around.
        /// </summary>
        bool IsUpdateInProgress { get; }

        /// <summary>
        /// This method sends a model to a renderer ignoring any state that might suggest that it has already been sent.
        /// </summary>
        /// <param name="root">
        /// The model to send.
        /// </param>
        /// <param name="materials">
        /// The materials of the model to send.
        /// </param>
        /// <returns>
        /// Indicating, whether or not the transfer has been successful.
        /// </returns>
        /// <remarks>
        /// This methods main purpose is to send worlds to batch renderers where the model in CAD gets constantly changed and
        /// therefore constantly forces a new fresh export.
        /// </remarks>
        bool TrySendNewModel(ExportedModelInstance root, IDictionary<ExportId, WorldGraphMaterial> materials);

        /// <summary>
        /// Attempts to send update to the renderer. If there are no changes, the update will be forced.
        /// </summary>
        /// <param name="root">The model root to send to the renderer.</param>
        /// <param name="materials">The materials for the model</param>
        /// <param name="forceUpdate">True to force the update</param>
        /// <param name="ignoredModels">Optional; instances with the specified IDs will be ignored when deciding whether the update contains any changes.</param>
        /// <returns>True if the changes have been sent to the renderer, false if it has been skipped due to no changes or other issues.</returns>
        bool TrySendDiffUpdate(ExportedModelInstance root, IDictionary<ExportId, WorldGraphMaterial> materials, bool forceUpdate, IEnumerable<EntityPath> ignoredModels = null);

        /// <summary>
        /// Prevents updates from being sent to the renderer until the last scope is exited.
        /// Warning: The CAD should not change models while updates are deferred!
        /// </summary>
        /// <returns>A token that you can dispose to re-enable updates.</returns>
        IDisposable DeferUpdates();

        /// <summary>
        /// Compares against the root from the last transfer without sending anything.
        /// </summary>
        TreeDifferences GetDifferenceFromLastRoot(ExportedModelInstance geometry);

        /// <summary>
        /// Both overloads refresh already sent assets, identified either by model key or by asset
        /// id.
        /// </summary>
        void UpdateAssets(IEnumerable<AssetModelKey> keys, AssetSourceType assetSourceType);
        void UpdateAssets(IEnumerable<Guid> assetIds, AssetSourceType assetSourceType);

        /// <summary>
        /// When clearWorld is true, the renderer world is emptied before the root and materials are
        /// sent.
        /// </summary>
        void Export(ExportedModelInstance root, IDictionary<ExportId, WorldGraphMaterial> materials, IEltadorWorldApi worldApi, bool clearWorld);

        /// <summary>
        /// Passing null removes the section plane; the dvec4 holds the plane coefficients.
        /// </summary>
        void ApplySectionPlane(dvec4? sectionPlane);
        dvec4? GetAppliedSectionPlane();
    }
}
