namespace Eltador;

/// <summary>
/// Identity strings reported for this client. The panorama and web-export ids differ according to
/// whether EXIF metadata is stripped.
/// </summary>
public interface IUserDataProvider
{
    /// <summary>
    /// The customer id this client is tracked as in our system.
    /// Anonymous sessions are tracked as 'VisualizationAnonymous' or
    /// 'VisualizationAnonymousUC'
    /// </summary>
    string CustomerId { get; }

    /// <summary>
    /// A list of all possible customer ids for clients in this installation
    /// </summary>
    IEnumerable<string> AllCustomerIds { get; }

    /// <summary>
    /// We send a different UserId for standalone panoramas, because they do not strip EXIF metadata
    /// </summary>
    string UserIdForPanorama { get; }

    /// <summary>
    /// We send a different UserId for standalone web-export, because they WILL strip EXIF metadata
    /// </summary>
    string UserIdForWebExport { get; }
}
