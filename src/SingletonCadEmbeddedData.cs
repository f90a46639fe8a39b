/*
 * Stores one JSON-serialized value of T per CAD document under a fixed Guid and an empty name. The
 * unsafe read lets store and deserialization errors propagate, while TryGetStoredData first checks
 * that the document is accessible, then logs and swallows any exception. Serialize and Deserialize
 * can be overridden to change the format.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Newtonsoft.Json;

namespace Eltador
{
	public class SingletonCadEmbeddedData<T>
	{
		private readonly ICadEmbeddedDataObjects _inner;

		private readonly Guid _id;

		private readonly ILogger _logger;

		public SingletonCadEmbeddedData(ICadEmbeddedDataObjects inner, Guid id, ILogger logger)
		{
			_inner = inner;
			_id = id;
			_logger = logger;
		}

		public bool UnsafeTryGetStoredData(ICadDocument document, out T data)
		{
			data = default(T);
			DataObject storedData = _inner.GetStoredData(new DataObjectIdentifier(document, _id, string.Empty));
			if (storedData != null)
			{
				// Returns true even when the stored text deserializes to default, for example the
				// JSON null.
				data = Deserialize(storedData.Data);
				return true;
			}
			return false;
		}

		public bool TryGetStoredData(ICadDocument document, out T data)
		{
			data = default(T);
			if (document == null || !document.IsAccessible)
			{
				return false;
			}
			try
			{
				if (UnsafeTryGetStoredData(document, out data))
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				// After a failure, data keeps the default assigned before the read, and the method
				// returns false.
				_logger.LogException(ex);
			}
			return false;
		}

		public Task StoreDataAsync(ICadDocument document, T data)
		{
			DataObjectIdentifier identifier = new DataObjectIdentifier(document, _id, string.Empty);
			return _inner.StoreDataAsync(new DataObject(identifier, Serialize(data)));
		}

		public Task DeleteDataAsync(ICadDocument document)
		{
			DataObjectIdentifier identifier = new DataObjectIdentifier(document, _id, string.Empty);
			return _inner.DeleteDataAsync(identifier);
		}

		protected virtual string Serialize(T data)
		{
			return JsonConvert.SerializeObject(data);
		}

		protected virtual T Deserialize(string data)
		{
			return JsonConvert.DeserializeObject<T>(data);
		}
	}
}
