/*
 * Maps short slash-prefixed emoji codes to positions in one fixed table, and those positions to
 * pixel rectangles in a grid 13 cells wide. GetIndex finds a code's index, and GetPos turns that
 * index into a rectangle. GetText and GetDesc go the other way, from an index back to the code or
 * to a description. Every method reads the same static _emojis list, so an entry's place in that
 * list alone decides its index and its grid cell.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace EaseTalk.Common.EmojiInputer
{
    /// <summary>
    /// Static helpers only; instances hold no state.
    /// </summary>
    class EmojiHelper
    {
        /// <summary>
        /// Returns null when the code is not found or its index is 98 or more; otherwise the cell
        /// rectangle.
        /// </summary>
        public static Int32Rect? GetPos(string etxt)
        {
            Int32Rect? rect = null;
            int idx = GetIndex(etxt);
            // The 98-entry table fills indices 0 to 97, and GetIndex yields -1 for a miss, so both
            // ends are rejected here.
            if (idx >= 0 && idx < 98)
            {
                // Thirteen cells per row, filled left to right, so index 27 gives row 2 and column
                // 1.
                int row = idx / 13;
                int col = idx % 13;
                // Cells step 42.5 pixels, so for index 27 x is 42.5 and y is 85. The int cast
                // truncates x to 42, so neighbouring 43-pixel rectangles can overlap by a pixel.
                double x = col * 42.5;
                double y = row * 42.5;
                rect = new Int32Rect() { X = (int)x, Y = (int)y, Width = 43, Height = 43 };
            }
            return rect;
        }

        /// <summary>
        /// Null or empty input returns -1 without searching.
        /// </summary>
        public static int GetIndex(string etxt)
        {
            int idx = -1;
            if (!string.IsNullOrEmpty(etxt))
            {
                // Only the input is trimmed; table texts are compared as written, case-sensitive.
                // FindIndex stops at the first match, so when several entries share a text, the
                // earliest index is returned. Whitespace-only input trims to an empty string,
                // which matches nothing.
                idx = _emojis.FindIndex(a => a.Text == etxt.Trim());
            }
            return idx;
        }

        /// <summary>
        /// Builds "description#code", e.g. index 0 gives "微笑#/::)". An index outside 0 to 97 throws
        /// from the list indexer.
        /// </summary>
        public static string GetDesc(int idx)
        {
            return _emojis[idx].Desc + "#" + _emojis[idx].Text;
        }

        /// <summary>
        /// Same range rule as GetDesc: the index must come from this table.
        /// </summary>
        public static string GetText(int idx)
        {
            return _emojis[idx].Text;
        }

        /// <summary>
        /// Each entry is a description followed by its code. List order is the grid order used by
        /// GetPos, so inserting or reordering entries moves every later emoji to a different cell.
        /// </summary>
        private static List<EmojiInfo> _emojis = new List<EmojiInfo>()
        {
            new EmojiInfo("微笑", "/::)"),
            new EmojiInfo("撇嘴", "/::~"),
            new EmojiInfo("大哭", "/::L"),
            new EmojiInfo("难过", "/::>"),
            new EmojiInfo("可爱", "/::-d"),
            new EmojiInfo("惊恐", "/::@"),
            new EmojiInfo("眨眼", "/::-o"),
            new EmojiInfo("大笑", "/::&gt;"),
            new EmojiInfo("奸笑", "/::-|"),
            new EmojiInfo("惊讶", "/:80"),
            new EmojiInfo("闭嘴", "/::#"),
            new EmojiInfo("睡着", "/::-s"),
            new EmojiInfo("调皮", "/::-p"),
            new EmojiInfo("尴尬", "/::-s"),
            new EmojiInfo("发怒", "/::-|"),
            new EmojiInfo("悠闲", "/:81"),
            new EmojiInfo("害怕", "/::-bo"),
            new EmojiInfo("酷色", "/:,@p"),
            new EmojiInfo("偷笑", "/:,@-d"),
            new EmojiInfo("害羞", "/:,@-d"),
            new EmojiInfo("吐舌", "/::d"),
            new EmojiInfo("发呆", "/:02"),
            new EmojiInfo("窃笑", "/:,@o"),
            new EmojiInfo("疑问", "/:?"),
            new EmojiInfo("口罩", "/:,@x"),
            new EmojiInfo("流汗", "/::-s"),
            new EmojiInfo("愤怒", "/::-|"),
            new EmojiInfo("流泪", "/::l"),
            new EmojiInfo("白眼", "/::-o"),
            new EmojiInfo("呲牙", "/:8o"),
            new EmojiInfo("饥饿", "/::!"),
            new EmojiInfo("晕", "/:-("),
            new EmojiInfo("黑脸", "/:,@f"),
            new EmojiInfo("顽皮", "/:,@-d"),
            new EmojiInfo("饥渴", "/:oy"),
            new EmojiInfo("糗大了", "/:oh"),
            new EmojiInfo("怄火", "/::&amp;"),
            new EmojiInfo("笑脸", "/:,@-d"),
            new EmojiInfo("难过", "/:-("),
            new EmojiInfo("傻笑", "/:-d"),
            new EmojiInfo("可怜", "/:rain"),
            new EmojiInfo("流口水加鄙视", "/:--+"),
            new EmojiInfo("鄙视", "/:!!"),
            new EmojiInfo("不高兴", "/:bome"),
            new EmojiInfo("衰样", "/:bad"),
            new EmojiInfo("睡觉", "/:-s"),
            new EmojiInfo("流鼻血", "/::$"),
            new EmojiInfo("大怒", "/::-|"),
            new EmojiInfo("惊讶", "/:mo"),
            new EmojiInfo("求饶", "/:turnpi"),
            new EmojiInfo("扣鼻", "/:bob"),
            new EmojiInfo("花心", "/:pzyal"),
            new EmojiInfo("害羞", "/:-d"),
            new EmojiInfo("得意", "/:,@a"),
            new EmojiInfo("瘠瘠", "/:beee"),
            new EmojiInfo("爱愿", "/:,o"),
            new EmojiInfo("献吻", "/:ks"),
            new EmojiInfo("发抖", "/::|"),
            new EmojiInfo("困顿", "/:jqd"),
            new EmojiInfo("生气", "/::W"),
            new EmojiInfo("阴脸", "/::-|"),
            new EmojiInfo("大哭", "/::+L"),
            new EmojiInfo("怀疑", "/:,@U"),
            new EmojiInfo("邪恶", "/:,@x"),
            new EmojiInfo("恐惧", "/::!"),
            new EmojiInfo("累坏", "/::>"),
            new EmojiInfo("抽烟", "/:##"),
            new EmojiInfo("思考", "/::-j"),
            new EmojiInfo("难过", "/::9"),
            new EmojiInfo("震惊", "/:-O"),
            new EmojiInfo("流汗", "/::L"),
            new EmojiInfo("骷髅", "/::-@"),
            new EmojiInfo("睡觉", "/::-s"),
            new EmojiInfo("听音乐", "/:,@P"),
            new EmojiInfo("嗨嗨", "/:)]"),
            new EmojiInfo("安慰", "/:blank"),
            new EmojiInfo("被打", "/::&lt;"),
            new EmojiInfo("生病", "/:-s"),
            new EmojiInfo("呸~", "/:,@P"),
            new EmojiInfo("发怒", "/::`"),
            new EmojiInfo("有鬼吧？", "/::star"),
            new EmojiInfo("哦，一个爱她的机会。", "/::B"),
            new EmojiInfo("我可是开拖拉机的。", "/:<@"),
            new EmojiInfo("别担心", "/:>-|"),
            new EmojiInfo("可爱小女生", "/:P-("),
            new EmojiInfo("想姐想到天上去了", "/::'|"),
            new EmojiInfo("MyGod", "/:X-)"),
            new EmojiInfo("风一样的男子", "/::@"),
            new EmojiInfo("是你", "/::("),
            new EmojiInfo(".NET准备好了", "/::bug"),
            new EmojiInfo("远征", "/:Fade"),
            new EmojiInfo("囧", "/::D"),
            new EmojiInfo("表情93", "/:e93"),
            new EmojiInfo("表情94", "/:e94"),
            new EmojiInfo("表情95", "/:e95"),
            new EmojiInfo("表情96", "/:e96"),
            new EmojiInfo("表情97", "/:e97"),
            new EmojiInfo("表情98", "/:e98")
        };
    }
}
