using System;
using System.Windows.Media.Imaging;
using ErenLib;
using ErenLib.Wpf.Extensions;

namespace EaseTalk.FenraTro.ChatDeskNs
{
    /// <summary>
    /// What the goods tab puts into the chat input box (goods cards, knowledge text and images).
    /// The input box is the host's (Qianniu), not rebuilt here: each action is only logged.
    /// </summary>
    public partial class ChatDeskEditor
    {
        /// <summary>Puts a goods card (the goods link) into the input box.</summary>
        public void InsertNewQnGoods(string goodsUrl)
        {
            Log.Info("ChatDeskEditor.InsertNewQnGoods for " + _desk.Seller + ": " + goodsUrl);
        }

        /// <summary>Goes to the goods card already in the input box for the goods link (stacked content).</summary>
        public void NavToPrevQnGoods(string goodsUrl)
        {
            Log.Info("ChatDeskEditor.NavToPrevQnGoods for " + _desk.Seller + ": " + goodsUrl);
        }

        /// <summary>Replaces the content of the input box with the text.</summary>
        public void InsertContent(string text)
        {
            Log.Info("ChatDeskEditor.InsertContent for " + _desk.Seller + ": " + text);
        }

        /// <summary>Adds the text (and the image, when one is given) to the input box; onDone runs after.</summary>
        public void InsertContentInEditor(string text, BitmapImage img, Action onDone)
        {
            Log.Info("ChatDeskEditor.InsertContentInEditor for " + _desk.Seller + " (image " + (img != null) + "): " + text);
            onDone?.Invoke();
        }

        /// <summary>As InsertContentInEditor, on the UI thread; append: after what is in the input box.</summary>
        public void InsertContentInEditorInUIThread(string text, BitmapImage img, bool append)
        {
            DispatcherEx.xInvoke(() => Log.Info("ChatDeskEditor.InsertContentInEditorInUIThread for " + _desk.Seller + " (image " + (img != null) + ", append " + append + "): " + text));
        }

        /// <summary>Adds the text to the input box; append: after what is there; focus: the input box takes the focus.</summary>
        public void InsertContentToEditor(string text, bool append, bool focus)
        {
            Log.Info("ChatDeskEditor.InsertContentToEditor for " + _desk.Seller + " (append " + append + ", focus " + focus + "): " + text);
        }
    }
}
