using System;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Cad.Bim;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Bim;

public static class BimElement
{
    /// <summary>
    /// Takes the last path's last node as the element id. Throws if there are no paths or the last
    /// path is empty.
    /// </summary>
    public static ExportId GetId(this IBimElement bimElement)
    {
        // We cannot search for the closest leaf with the relation "to closest meaningful node" in the tree path,
        // because that seems to be done differently for each bim importer.
        // Idea:
        // We take the last leaf from the relation "to last leaf".
        // - In the case of blendshapes for example, blend weights refer to blendshapes, so the closest leaf to the root should work.
        //   However, the last leaf in the relation contains the important parameter information for the predecessor leaf.
        // - In the case of at least some Rhino objects, they refer to the mesh that is used to represent them.
        //   Asking this childs for their parameters is asking for problems. There are lots of childs of the meshes, because Rhino does not
        //   support this kind of serialization of objects.
        //   However, the last leaf in the relation refers to the object again -> the important parameter information are there!
        return bimElement.PathsToGeometry.Last().PathFromRootToLeaf.Last();
    }

    /// <summary>
    /// Shared placeholder element with a localized name, no category and no info, for empty lists.
    /// </summary>
    public static IBimElement Empty { get; } = new EmptyBimElement();

    private sealed class EmptyBimElement : IBimElement
    {
        public EmptyBimElement()
        {
            PathsToGeometry = new[]
            {
                new TreePath
                {
                    // A single default ExportId lets GetId succeed on the placeholder.
                    PathFromRootToLeaf = new ExportId[1]
                }
            };
        }

        public string Name => Localization.Bim.Bim_Information_EmptyListPlaceholder;
        public string CategoryName => null;
        public TreePath[] PathsToGeometry { get; }

        public Task<BimInfo[]> GetAllInfoAsync()
        {
            return Task.FromResult(Array.Empty<BimInfo>());
        }
    }
}
