/*
 * Groups collected log files; General is the only category.
 */
namespace Eltador.Logging.Collection;

public enum LogFileCategory
{
    General
}
