namespace Eltador.EltadorViews
{
    /// <summary>
    /// What is stored per CAD view in the document: the view it belongs to, whether it is a
    /// favourite, the linked preset and an explicit sun position. A null part is not set.
    /// </summary>
    public class EltadorViewData : IVersionableData
    {
        public const string DataTypeName = "EltadorView";
        public const int CurrentVersion = 1;

        public int Version { get; set; } = CurrentVersion;

        public string TypeName => DataTypeName;

        public ViewReference ViewReference { get; set; } = new ViewReference();

        public FavoriteState FavoriteState { get; set; }

        public PresetSettingsSource VisualSettings { get; set; }

        public ViewSunPosition SunPosition { get; set; }
    }

    /// <summary>
    /// Names the CAD view the data belongs to.
    /// </summary>
    public class ViewReference
    {
        public string Name { get; set; }
    }

    public class FavoriteState
    {
        public bool IsFavorite { get; set; }
    }

    /// <summary>
    /// A link to an embedded preset: its id and its name when the link was made.
    /// </summary>
    public class PresetSettingsSource
    {
        public Guid Identifier { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// An explicit sun direction; only the direction matters, not the length.
    /// </summary>
    public class ViewSunPosition
    {
        public double SunX { get; set; }

        public double SunY { get; set; }

        public double SunZ { get; set; }
    }
}
