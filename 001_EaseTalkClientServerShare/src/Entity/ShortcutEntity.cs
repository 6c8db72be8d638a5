/*
 * Represents a shortcut tree node with a code, title, text and image name. GetUniformCode and
 * GetSearchText build lowercased, xToBanJiao-converted, trimmed forms of the code and of the
 * joined code, title and text, and cache them on first call. The Code, Title and Text setters
 * clear these caches when a value changes, so the next read rebuilds them. GetShowTitle picks a
 * one-line display label.
 */
using System;

using EaseTalkClientServerShare.Entity.Core;
using ErenLib.Extensions;

namespace EaseTalkClientServerShare.Entity
{
    /// <summary>
    /// 快捷
    /// </summary>
    public class ShortcutEntity : EaseTalkTreeNode
    {




        #region 属性 Code
        private string _code = null;
        /// <summary>
        /// Cache for GetUniformCode; null means it is not built yet.
        /// </summary>
        private string _uniformCode;

        /// <summary>
        ///代码, 支持泛查询. 规范为:只支持单词; 每个单词末尾下划线; 单词最后一个字母后的下划线可省略.
        /// </summary>
        public string Code
        {
            get { return _code; }
            set
            {
                // Only a real change clears the caches, so equal assignments keep the cached
                // strings.
                if (_code != value)
                {
                    this.SetValue(ref _code, value);
                    _uniformCode = null;
                    _searchText = null;
                }
            }
        }
        public string GetUniformCode()
        {
            if (_uniformCode == null)
            {
                _uniformCode = GetUniformCode(this.Code);
            }
            return _uniformCode;
        }
        /// <summary>
        /// Null input gives an empty string; " AB " is lowercased before the conversion and trimmed
        /// after it.
        /// </summary>
        public static string GetUniformCode(string c)
        {
            var temp = (c?.ToLower()?.xToBanJiao() ?? null)?.Trim();
            return temp ?? "";
        }
        string _searchText = null;
        public string GetSearchText()
        {
            if (_searchText == null)
            {
                // Null parts join as empty strings, and Trim removes the spaces this leaves at the
                // ends.
                _searchText = GetUniformCode(this.Code + " " + this.Title + " " + this.Text);
            }
            return _searchText;
        }
        #endregion


        #region 属性 Text
        private string _text = null;

        /// <summary>
        /// 内容
        /// </summary>
        public string Text
        {
            get { return this._text; }
            set
            {
                // Title and Text feed the search text, so a change clears only that cache.
                if (this._text != value)
                {
                    this.SetValue(ref _text, value);
                    _searchText = null;
                }
            }
        }
        #endregion


        #region 属性 ImageName
        private string _imageName;

        /// <summary>
        /// 关联的图片名（相对文件名或相对url路径）
        /// </summary>
        public string ImageName
        {
            get { return this._imageName; }
            // This setter clears no cache because the image name is not part of the search text.
            set { this.SetValue(ref _imageName, value); }
        }
        #endregion


        #region 属性 Title
        private string _title = null;

        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get { return this._title; }
            set
            {
                if (this._title != value)
                {
                    this.SetValue(ref _title, value);
                    _searchText = null;
                }
            }
        }

        #endregion


        /// <summary>
        /// 获取显示标题
        /// </summary>
        /// <returns></returns>
        public string GetShowTitle()
        {
            var t = default(string);

            // With no title and a 25-character text, the label is the first 20 characters plus
            // "..."; a null text gives "???".
            if (String.IsNullOrEmpty(this.Title))
            {
                if (Text != null && Text.Length > 20)
                {
                    t = Text.Substring(0, 20) + "...";
                }
                else
                {
                    t = Text;
                }
            }
            else
            {
                t = this.Title;
            }

            // xRemoveLineBreak is given a space, so multi-line text shows on one line.
            return (t ?? "???").xRemoveLineBreak(" ");
        }
    }

}
