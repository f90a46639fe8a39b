/*
 * A model id with a usage counter and its own IdManager for instance ids.
 */
namespace Eltador.Renderer; 

public class SentModel
{
    public int ModelId { get; set; }
    public int UsageCount { get; set; }
    public IdManager InstanceIds { get; } = new();
}
