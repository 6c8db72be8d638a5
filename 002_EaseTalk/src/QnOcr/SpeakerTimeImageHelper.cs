/*
 * Renders a DateTime as text onto a fixed 180×40 bitmap with the given background and text
 * colours. It uses one font shared by all calls and created once in the static constructor; a
 * failure there is logged.
 */
using ErenLib;
using ErenLib.Extensions;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace EaseTalk.QnOcr
{
	internal partial class SpeakerTimeImageHelper
	{
		public const int FontSize = 12;
		public const string DefaultFont = "Microsoft YaHei";
		public const string TimeFormat = "yyyy-M-d hh:mm:ss";
		static readonly Font _font;
		static SpeakerTimeImageHelper()
		{
			try
			{
				_font = new Font(DefaultFont, FontSize, GraphicsUnit.Point);
			}
			catch (Exception e)
			{
				Log.Error("ReportImageHelper error:" + e.Message);
			}
		}
		public Bitmap GetImage(DateTime time, Color back, Color font)
		{
			var text = time.ToString(TimeFormat);
			// A new bitmap is created per call and returned to the caller, who then owns and must
			// dispose it.
			var bmp = new Bitmap(180, 40);
			using (var grap = Graphics.FromImage(bmp))
			{
				grap.Clear(back);
				grap.DrawString(text, _font, GetBrush(font), 5, 5);
			}
			return bmp;
		}
	}
}
