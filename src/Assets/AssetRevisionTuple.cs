/*
 * Pairs an asset id with a revision, defaulting to empty and zero.
 */
using System;

namespace Eltador.Assets
{
  public class AssetRevisionTuple
  {
    public Guid Identifier { get; set; } = Guid.Empty;

    public int Revision { get; set; } = 0;

    public AssetRevisionTuple() { }
  }
}
