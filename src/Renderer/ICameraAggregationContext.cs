/*
 * Disposable scope whose task yields the SetCameraResult of aggregated camera sets.
 */
using System;
using System.Threading.Tasks;

namespace Eltador.Renderer
{
    public interface ICameraAggregationContext : IDisposable
    {
        Task<SetCameraResult> CameraResultTask { get; }
    }
}
