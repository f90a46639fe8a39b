/*
 * Holds one observable mini map on/off flag; SetProperty stores it and notifies bindings.
 */
namespace Eltador.Renderer
{
  public class MiniMapState : ObservableObject
  {
    private bool _isMiniMapActive;

    public bool IsMiniMapActive
    {
      get
      {
        return _isMiniMapActive;
      }

      set
      {
        SetProperty(ref _isMiniMapActive, value);
      }
    }
  }
}
