// Stand-in for the obfuscator's hidden string tables that the first commit still calls. It
// decodes nothing: each entry comes back as its own number, as text.
namespace vJiGl01UUJfXfNWas3
{
    public static class DyyVDbaRvM1YfIq9il
    {
        public static string IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(int n) => n.ToString();
    }
}

namespace VMProtect
{
    public static class MethodInvoker
    {
        public static string Invoke(int n) => n.ToString();
    }
}

public static class VMP
{
    public static string XZK(int n) => n.ToString();
}

public static class StringTable
{
    public static string Get(int n) => n.ToString();
}

public static class AString
{
    public static string JGNINCJLKMICIGNJCFAJCJMGLCFEHELDHLL(int n) => n.ToString();
}

public static class δ
{
    public static string ˌ(int n) => n.ToString();
}

public static class LangHelper
{
    public static string GetAppText(int n) => n.ToString();
}

public static class Lang
{
    public static string Words(int n) => n.ToString();
}

public static class NetHelp
{
    public static string Help(int n) => n.ToString();
}

namespace EaseTalk.Lang
{
    public class LangModel
    {
        public static readonly LangModel Instance = new LangModel();

        public string GetStr(int n, params object[] args) => n.ToString();
    }
}
