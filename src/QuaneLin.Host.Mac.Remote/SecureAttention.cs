/*
 * Reports that macOS has no Ctrl+Alt+Del secure attention sequence; TrySend always fails with an
 * explanatory message.
 */
namespace QuaneLin.Host.Mac.Remote;

internal static class SecureAttention
{
    public static string Describe() => "macOS kennt keine Strg+Alt+Entf-Sequenz (Windows-winlogon).";

    public static bool TrySend(out string error)
    {
        error = "Strg+Alt+Entf gibt es unter macOS nicht. Nutzen Sie „Sperren“ oder das Apple-Menü.";
        return false;
    }
}
