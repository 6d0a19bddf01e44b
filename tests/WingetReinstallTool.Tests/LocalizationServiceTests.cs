/*
 * Tests LocalizationService's language choice and lookups through its public members. It also
 * reads the private _strings tables by reflection to compare placeholders. The current language is
 * static, so the tests set it back to en-US and restore anything they change.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using WingetReinstallTool.Services;
using Xunit;

namespace WingetReinstallTool.Tests;

public class LocalizationServiceTests
{
    [Fact]
    public void SetLanguageKeepsOnlyAnExactEnabledCode()
    {
        LocalizationService.SetLanguage("ja-JP");
        Assert.Equal("ja-JP", LocalizationService.CurrentLanguage);

        // French is disabled for this test and re-enabled in finally, so a failed assertion can't
        // leave it off for later tests.
        var french = LocalizationService.AllLanguages.FindIndex(l => l.Info.Code == "fr-FR");
        LocalizationService.AllLanguages[french] = (LocalizationService.AllLanguages[french].Info, false);
        try
        {
            // Each case starts from ja-JP so that a fallback to en-US shows. The cases are an
            // unknown code, a code that differs only in case, and a known but disabled code, and
            // each is expected to give en-US.
            foreach (var code in new[] { "xx-XX", "ja-jp", "fr-FR" })
            {
                LocalizationService.SetLanguage("ja-JP");
                LocalizationService.SetLanguage(code);
                Assert.Equal("en-US", LocalizationService.CurrentLanguage);
            }
        }
        finally
        {
            LocalizationService.AllLanguages[french] = (LocalizationService.AllLanguages[french].Info, true);
        }
    }

    [Fact]
    public void LookupsFallBackToEnglishThenToTheKey()
    {
        LocalizationService.SetLanguage("ja-JP");
        Assert.Equal("App-Re 再インストールアシスタント", LocalizationService.GetString("AppTitle"));
        Assert.Equal("NoSuchKey", LocalizationService.GetString("NoSuchKey"));
        // An unknown language code is expected to give the English text, while a key found nowhere
        // comes back as the key itself.
        Assert.Equal("App-Re Reinstall Assistant", LocalizationService.GetStringFor("AppTitle", "xx-XX"));
        Assert.Equal("NoSuchKey", LocalizationService.GetStringFor("NoSuchKey", "fr-FR"));
        LocalizationService.SetLanguage("en-US");
    }

    [Fact]
    public void EveryTranslationTakesTheEnglishPlaceholders()
    {
        var tables = (Dictionary<string, Dictionary<string, string>>)typeof(LocalizationService)
            .GetField("_strings", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        // Reduces a text to its distinct {n} markers in sorted order, so "{1} of {0}" and
        // "{0}/{1}" both give "{0},{1}". A translation may reorder or repeat placeholders but not
        // add or drop one.
        static string Placeholders(string text) =>
            string.Join(",", Regex.Matches(text, @"\{\d+\}").Select(m => m.Value).Distinct().Order());

        foreach (var (key, english) in tables[LocalizationService.DefaultLanguage])
        {
            foreach (var language in LocalizationService.AllLanguages.Select(l => l.Info.Code))
            {
                Assert.True(
                    Placeholders(english) == Placeholders(LocalizationService.GetStringFor(key, language)),
                    $"{key} in {language}");
            }
        }
    }
}
