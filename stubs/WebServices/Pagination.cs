// Stand-in for the web-services client's paging types (Eltador.WebServices).
namespace Eltador.WebServices
{
    /// <summary>One page of a query result and the size of the whole result.</summary>
    public class PaginationResult<T>
    {
        public int PageSize { get; set; }
        public int TotalCount { get; set; }
        public IEnumerable<T> Values { get; set; } = [];
    }

    /// <summary>Which page to fetch, zero-based.</summary>
    public class PageOptions
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
    }
}
