using System.Windows;

namespace evritra.mivenor.service.framework.lang
{
    /// <summary>A text in the current language: the language texts' entry of that key, else the text itself.</summary>
    public static class LangTranslation
    {
        public static string Translate(string text)
        {
            return Application.Current?.TryFindResource(text) as string ?? text;
        }
    }
}
