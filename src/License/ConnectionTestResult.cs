namespace Eltador.License;

/// <summary>
/// The outcome of a licence-server connection test.
/// </summary>
public record ConnectionTestResult(ConnectionTestState State, string Message);
