// Stand-in for the licence client's exception (Eltador.License): thrown when a feature is used without a valid licence.
namespace Eltador.License
{
    public class EltadorLicenseInvalidException(string message) : Exception(message);
}
