using System.Collections.Generic;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
    /// <summary>The name the template exporter calls the header rows by.</summary>
    internal partial class KnowledgeExporterV2
    {
        public static List<List<string>> getGoodsInfoHeader(string mainNick) => CreateHeaderRows(mainNick);
    }
}
