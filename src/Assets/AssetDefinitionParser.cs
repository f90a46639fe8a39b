using Eltador.FileFormats;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FileAccess = System.IO.FileAccess;

namespace Eltador.Assets
{
  /// <summary>
  /// Provides a centralized method for reading in a fast and robust manner asset definitions (and head sections) from avm streams or full avm file.
  /// </summary>
  public class AssetDefinitionParser
  {
    /// <summary>
    /// These are the property names of both AssetDefinition and AssetOutline, compared ignoring
    /// case. The set separates known properties that the head parse skips from unknown data, which
    /// is rejected.
    /// </summary>
    private static readonly HashSet<string> AssetDefinitionProperties = new(
      new[] { typeof(AssetDefinition), typeof(AssetOutline) }
        .SelectMany((Type t) => t.GetProperties())
        .Select((PropertyInfo pi) => pi.Name),
        StringComparer.InvariantCultureIgnoreCase);

    private readonly ILogger _logger;
    private readonly JsonSerializer _serializer;

    public AssetDefinitionParser(ILogger logger)
    {
      _logger = logger;
      _serializer = JsonSerializer.Create();
    }

    /// <summary>
    /// This method reads the head of an AssetDefinition from the specified <paramref name="stream"/> without copying the stream into memory before doing so.
    /// </summary>
    /// <param name="stream">The stream to read from. The stream is not closed or disposed.</param>
    /// <returns>A <see cref="AssetDefinitionHead" /> object containing information from the head of the specified <paramref name="stream" />.</returns>
    public (Guid id, AssetDefinitionHead definitionHead) ParseHeadOnly(Stream stream)
    {
      Guid id = default;
      var name = default(string);
      var category = default(string);
      var tags = new List<string>();
      var revision = 0;
      // This counts the five head properties Id, Name, Category, Tags and Revision. Parsing stops
      // as soon as five are handled, so the rest of the stream is never read. A repeated head
      // property counts again and can end parsing early.
      var requiredProperties = 5;

      bool ReadDefinitionHeadProperty(JsonTextReader reader)
      {
        switch (reader.Value)
        {
          case nameof(AssetDefinition.Id):
            // Guid.Parse throws if the value is missing or is not a GUID.
            id = Guid.Parse(reader.ReadAsString()!);
            break;
          case nameof(AssetDefinition.Name):
            name = reader.ReadAsString();
            break;
          case nameof(AssetDefinition.Category):
            category = reader.ReadAsString();
            break;
          case nameof(AssetDefinition.Tags):
            // This reads tokens until the array ends. A JSON null value for Tags ends the loop
            // with no tags, and tokens that are not strings are ignored.
            while (reader.Read() && reader.TokenType != JsonToken.Null)
            {
              if (reader.TokenType == JsonToken.String)
              {
                tags.Add((string)reader.Value!);
              }
              if (reader.TokenType == JsonToken.EndArray)
              {
                break;
              }
            }
            break;
          case nameof(AssetDefinition.Revision):
            // This throws if Revision is JSON null.
            revision = reader.ReadAsInt32()!.Value;
            break;
          default:
            // A known property returns false without consuming its value. The outer loop then
            // walks into that value, and any property names nested inside it are checked again
            // here.
            if (AssetDefinitionProperties.Contains((string)reader.Value!))
            {
              return false;
            }
            else
            {
              throw new ArgumentException("The JSON stream contained unrecognised data.");
            }
        }
        return true;
      }

      // CloseInput false leaves the caller's stream open, as the contract promises.
      using var reader = new JsonTextReader(new StreamReader(stream))
      {
        CloseInput = false
      };

      while (reader.Read())
      {
        if (reader.TokenType == JsonToken.PropertyName && ReadDefinitionHeadProperty(reader))
        {
          if (--requiredProperties == 0)
          {
            // IsEltadorAsset is derived from the revision. It is true whenever Revision is not 0.
            return (id, new AssetDefinitionHead(name, category, tags.ToArray(), revision != 0));
          }
        }
      }

      // This is reached when the stream ends before all five head properties were seen.
      throw new ArgumentException("The JSON stream did not contain the required asset data.", nameof(stream));
    }

    /// <summary>
    /// Any exception is logged and reported as false with a null definition. A successful parse can
    /// still yield a null definition, for example on empty input.
    /// </summary>
    public bool TryParseDefinition(string data, out AssetDefinition? definition)
    {
      try
      {
        definition = ParseDefinition(data);
        return true;
      }
      catch (Exception ex)
      {
        _logger.LogException(ex);
      }

      definition = null;
      return false;
    }

    public AssetDefinition? ParseDefinition(string data)
    {
      using var reader = new JsonTextReader(new StringReader(data));

      return _serializer.Deserialize<AssetDefinition>(reader);
    }
  }
}
