/*
 * Dialog severity levels with explicit numeric values, None being zero.
 */
namespace Eltador;

public enum DialogSeverity
{
    None = 0,
    Info = 1,
    Question = 2,
    Warning = 3,
}
