/*
 * Flags read once from environment variables, when the class is first used. Three are true when
 * their variable is present at all. The generative-AI flag is true only when its variable is
 * exactly "1", so a value like "true" gives false.
 */
namespace Eltador
{
    using System;

    public static class EnvironmentVariables
    {
        public const string ChaosDisableGenAiVariable = "CHAOS_DISABLE_GEN_AI";
        private const string QaModeEnvironmentVariable = "ELTADOR_QA_MODE";
        private const string CosmosDebugVariable = "ALLOW_COSMOS_DEBUG";
        private const string VerasDebugVariable = "ALLOW_VERAS_DEBUG";
        public static bool QaMode { get; } = Environment.GetEnvironmentVariable(QaModeEnvironmentVariable) != null;
        public static bool CosmosDebug { get; } = Environment.GetEnvironmentVariable(CosmosDebugVariable) != null;
        public static bool VerasDebug { get; } = Environment.GetEnvironmentVariable(VerasDebugVariable) != null;

        public static bool ChaosDisableGenAi { get; } = Environment.GetEnvironmentVariable(ChaosDisableGenAiVariable) == "1";
    }
}
