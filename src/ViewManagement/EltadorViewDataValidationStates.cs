/*
 * Validation result of view data: valid, invalid, or a specific invalid part.
 */
namespace Eltador.ViewManagement;

public enum EltadorViewDataValidationStates
{
    Valid,
    Invalid,
    InvalidFavoriteState,
    InvalidVisualSettings,
}
