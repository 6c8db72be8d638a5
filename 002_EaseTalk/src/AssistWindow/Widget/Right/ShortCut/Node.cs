namespace EaseTalk.AssistWindow.Widget.Right.ShortCut
{
    /// <summary>
    /// One row of an import file: a category (its name in Answer) or a phrase, at its indent
    /// level (1 = top).
    /// </summary>
    internal class Node
    {
        public int Level;
        public bool IsCatalog;
        public string Code;
        public string Question;
        public string Answer;
        public string ImageName;
        public string Id;
    }
}
