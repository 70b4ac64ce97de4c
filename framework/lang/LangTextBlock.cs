using System.Windows.Controls;

namespace evritra.mivenor.service.framework.lang
{
    /// <summary>A text block whose text comes from the language texts.</summary>
    public class LangTextBlock : TextBlock { }
}
