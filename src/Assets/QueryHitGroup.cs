/*
 * Mutable holder for a group's identifier, name and count.
 */
using System;

namespace Eltador.Assets
{
    public class QueryHitGroup
    {
        public Guid Identifier { get; set; }
        public string Name { get; set; }
        public int Count { get; set; }
    }
}
