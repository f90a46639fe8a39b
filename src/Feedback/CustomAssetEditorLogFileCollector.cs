/*
 * Points the shared log collection at the folder and file prefix "Eltador.CustomAssetEditor", so
 * it yields files named Eltador.CustomAssetEditor_*.log.
 */
using Eltador.FileSystem;

namespace Eltador.Feedback;

public sealed class CustomAssetEditorLogFileCollector : ApplicationLogFileCollector
{
    public CustomAssetEditorLogFileCollector(IFileSystemProvider fileSystemProvider, IApplicationDirectories applicationDirectories) : base(fileSystemProvider, applicationDirectories)
    {
    }

    protected override string Application => "Eltador.CustomAssetEditor";
}
