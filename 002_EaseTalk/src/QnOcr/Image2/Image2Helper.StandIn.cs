// Stand-in while Image2Helper.cs (the local OCR server's client, QnOcr area) stays out of the
// build: AppLife.CloseAsyncLog calls Close. Delete this file when Image2Helper.cs comes in.
namespace EaseTalk.QnOcr.Image2
{
    static class Image2Helper
    {
        /// <summary>Closes the OCR server this program opened; without Image2Helper.cs none is opened.</summary>
        public static void Close()
        {
        }
    }
}
