// Stand-in for the obfuscator's hidden string table of ChineseWordSplitter (not to be had). It
// decodes nothing: each entry comes back as its own number, as text. So the dictionary file is
// "102000" beside the exe, and the learned words are kept under the name "101926".
namespace EaseTalk.AI.WordSplitterNs
{
    partial class ChineseWordSplitter
    {
        static string UpErHh5z3sWTeAnu0WLq4Q(int n) => n.ToString();
    }
}
