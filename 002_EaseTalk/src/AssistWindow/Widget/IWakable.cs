namespace EaseTalk.AssistWindow.Widget
{
    /// <summary>
    /// A tab of the assist window's panels that follows the desk's buyer only while it is shown:
    /// WakeUp when its tab is shown (it starts listening and catches up), Sleep when it is hidden.
    /// </summary>
    public interface IWakable
    {
        void Sleep();

        void WakeUp();
    }
}
