/*
 * Init-only value type holding a category's id, English name, icon path and optional count.
 */
using System;

namespace Eltador.Assets
{
    public struct FileBasedCategoryData
    {
        public Guid Id { get; init; }

        public string EnglishName { get; init; }

        public string IconPath { get; init; }

        public int? Count { get; init; }
    }
}
