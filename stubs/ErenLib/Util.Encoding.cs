// Stand-in for the maker's ErenLib (not to be had): the GB2312 text encoding of Chinese files.
using System.Text;

namespace ErenLib
{
    public static partial class Util
    {
        public static Encoding EncodingGb2312 => Encoding.GetEncoding("GB2312");

        public static void Beep()
        {
            System.Media.SystemSounds.Beep.Play();
        }
    }
}
