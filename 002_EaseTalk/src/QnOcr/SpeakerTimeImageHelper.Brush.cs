using System.Collections.Concurrent;
using System.Drawing;

namespace EaseTalk.QnOcr
{
    internal partial class SpeakerTimeImageHelper
    {
        static readonly ConcurrentDictionary<int, Brush> _brushes = new ConcurrentDictionary<int, Brush>();

        /// <summary>A solid brush of the colour, made once per colour and kept.</summary>
        static Brush GetBrush(Color color)
        {
            return _brushes.GetOrAdd(color.ToArgb(), argb => new SolidBrush(Color.FromArgb(argb)));
        }
    }
}
