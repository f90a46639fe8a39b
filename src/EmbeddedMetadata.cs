/*
 * Read-only pair of an embedded object's id and its name.
 */
using System;

namespace Eltador
{
    public class EmbeddedMetadata
    {
        public EmbeddedMetadata(Guid id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        public Guid Id { get; }

        public string Name { get; }
    }
}
