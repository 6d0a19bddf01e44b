namespace WingetReinstallTool.Models;

/// <summary>
/// A display language. SupportsBatchScript is true only for the languages that the .bat
/// generators write; every other language gets English .bat text.
/// </summary>
public record LanguageInfo(string Code, string NativeName, bool SupportsBatchScript);
