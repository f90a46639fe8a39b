/*
 * Carries an asset search result: matching ids with revisions, a total hit count, and tag and
 * category hit groups.
 */
using System.Collections.Generic;

namespace Eltador.Assets
{
  public class AssetQueryResult
  {
    public IList<AssetRevisionTuple>? ResultItems { get; set; } = null;
    public int TotalHits { get; set; } = 0;

    public IList<QueryHitGroup>? TagHits { get; set; } = null;

    public IList<QueryHitGroup>? CategoryHits { get; set; } = null;
  }
}
