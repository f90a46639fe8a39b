/*
 * Progress display modes with fixed numeric values starting at zero.
 */
namespace Eltador.Progress;

public enum ProgressMode
{
	Percentage = 0,
	Fraction = 1,
	Indeterminate = 2,
}
