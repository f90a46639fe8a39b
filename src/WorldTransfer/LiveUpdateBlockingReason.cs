/*
 * Lists the reasons passed to AddBlockingReason that block live updates.
 */
namespace Eltador.WorldTransfer
{
    public enum LiveUpdateBlockingReason
    {
        BatchRendering,
        BimMode,
        Capturing,
        VideoExport,
        StandaloneExport
    }
}
