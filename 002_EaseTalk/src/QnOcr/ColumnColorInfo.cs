using System.Drawing;
using System.Runtime.CompilerServices;

namespace EaseTalk.QnOcr {
	/// <summary>
	/// 聊天内容区域图像某一列的颜色信息。
	/// </summary>
	internal class ColumnColorInfo {
		/// <summary>
		/// 图像的列位置
		/// </summary>
		public int Column;
		/// <summary>
		/// 颜色类型
		/// </summary>
		public ColumnColorEnum ColorType;
		/// <summary>
		/// 指定列的纯色
		/// [Usage:When t.ColorType == ColumnColorEnum.OneColorOtherThanBgColor]
		/// </summary>
		public Color OneColor;

		/// <summary>
		/// Every ColorType other than AllBgColor and OneColorOtherThanBgColor maps to Image.
		/// </summary>
		public ColRegionTypeEnum RegionType {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get {
				switch(ColorType) {
					case ColumnColorEnum.AllBgColor:
						return ColRegionTypeEnum.Background;
					case ColumnColorEnum.OneColorOtherThanBgColor:
						return ColRegionTypeEnum.Text;
					default:
						return ColRegionTypeEnum.Image;
				}
			}
		}
	} // class ColumnColorInfo
}
