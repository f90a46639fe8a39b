namespace Eltador.BasicTypes;

/// <summary>
///  Used to control the text alignment in overlays. Describes the placement of the overlay's content box.
/// </summary>
public enum AnchorPoint
{
    /// <summary>The top left corner of the content area.</summary>
    TOP_LEFT = 5,

    /// <summary>The middle of the top edge of the content area.</summary>
    TOP_CENTER = 1,

    /// <summary>The top right corner of the content area.</summary>
    TOP_RIGHT = 6,

    /// <summary>The left edge of the content area.</summary>
    CENTER_LEFT = 3,

    /// <summary>The center of the content area.</summary>
    CENTER_CENTER = 0,

    /// <summary>The right edge of the content area.</summary>
    CENTER_RIGHT = 4,

    /// <summary>The bottom left corner of the content area.</summary>
    BOTTOM_LEFT = 7,

    /// <summary>The middle of the bottom edge of the content area.</summary>
    BOTTOM_CENTER = 2,

    /// <summary>The bottom right corner of the content area.</summary>
    BOTTOM_RIGHT = 8
}
