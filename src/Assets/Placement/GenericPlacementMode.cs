namespace Eltador.Assets.Placement
{
    /// <summary>
    /// The default placement mode. This is typically used when the placement mode has no special constraints and/or
    /// is not defined.
    /// </summary>
    public class GenericPlacementMode : AssetPlacementMode
    {
        public override string PlacementName
        {
            get
            {
                // Null rather than an empty name; display code must check for it.
                return null;
            }
        }
    }
}
