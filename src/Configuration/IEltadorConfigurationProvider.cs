/*
 * Declares loading and saving of an app-level and a user-level configuration, both as
 * EltadorConfiguration.
 */
namespace Eltador.Configuration;

public interface IEltadorConfigurationProvider
{
    EltadorConfiguration GetAppConfiguration();
    EltadorConfiguration GetUserConfiguration();
    void SaveAppConfiguration(EltadorConfiguration configuration);
    void SaveUserConfiguration(EltadorConfiguration configuration);
}
