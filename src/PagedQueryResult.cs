/*
 * Pages lazily through a server-side result set. The first page fixes the page size and total
 * count, and each other page is requested through the supplied delegate the first time one of its
 * items is asked for. Page tasks are cached under a lock, so concurrent readers of one page share
 * one request.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.WebServices;

namespace Eltador
{
	public class PagedQueryResult<TRequest, TResponse, TResult> : IPagedQueryResult<TResult> where TResponse : PaginationResult<TResult>
	{
		public delegate Task<TResponse> RequestMethod(TRequest request, PageOptions options, CancellationToken cancellationToken);

		private readonly RequestMethod _requestMethod;

		private readonly TRequest _request;

		private readonly int _pageSize;

		private readonly Task<TResult[]>[] _responses;

		private readonly object _responsesLock = new object();

		public int Count { get; }

		public PagedQueryResult(RequestMethod requestMethod, TRequest request, TResponse firstPageResponse)
		{
			_requestMethod = requestMethod;
			_request = request;
			_pageSize = firstPageResponse.PageSize;
			Count = firstPageResponse.TotalCount;
			// For example, 45 items at a page size of 20 give ceil(2.25) = 3 pages, and zero items
			// give no pages.
			int pageCount = (int)Math.Ceiling((float)firstPageResponse.TotalCount / firstPageResponse.PageSize);
			_responses = new Task<TResult[]>[pageCount];
			if (pageCount > 0)
			{
				_responses[0] = Task.FromResult(firstPageResponse.Values.ToArray());
			}
		}

		public async Task<TResult> GetDataAsync(int index, CancellationToken cancellationToken = default(CancellationToken))
		{
			// With a page size of 20, item 44 is on page 2 at slot 4.
			int pageIndex = index / _pageSize;
			Task<TResult[]> responseTask;
			lock (_responsesLock)
			{
				responseTask = _responses[pageIndex];
				if (responseTask == null)
				{
					// The first caller's token drives the shared download, and the task stays
					// cached, so a faulted or cancelled page fails every later read of that page.
					responseTask = (_responses[pageIndex] = DownloadPageAsync(pageIndex, cancellationToken));
				}
			}
			return (await responseTask.ConfigureAwait(continueOnCapturedContext: false))[index % _pageSize];
		}

		public async Task<TResult[]> GetAllDataAsync(CancellationToken cancellationToken = default(CancellationToken))
		{
			// Requesting the first item of each page starts all page downloads; the pages are then
			// concatenated in order.
			await Task.WhenAll(Enumerable.Range(0, _responses.Length).Select((int i) => GetDataAsync(i * _pageSize, cancellationToken))).ConfigureAwait(continueOnCapturedContext: false);
			return _responses.SelectMany((Task<TResult[]> m) => m.Result).ToArray();
		}

		private async Task<TResult[]> DownloadPageAsync(int pageIndex, CancellationToken cancellationToken)
		{
			TResponse response = await _requestMethod(_request, new PageOptions
			{
				Page = pageIndex,
				PageSize = _pageSize
			}, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
			return response.Values.ToArray();
		}
	}
}
