/*
 * Holds a description string and a text string, both set by the constructor.
 */
using System;

namespace EaseTalk.Common.EmojiInputer
{
    class EmojiInfo
    {
        public EmojiInfo(String a, String b)
        {
            Desc = a;
            Text = b;
        }
        public String Desc;
        public String Text;
    }
}
