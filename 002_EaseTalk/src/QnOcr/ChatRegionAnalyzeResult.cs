using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using ErenLib;
using ErenLib.Extensions;


namespace EaseTalk.QnOcr {
	/// <summary>
	/// 聊天内容区域分析结果
	/// </summary>
	partial class ChatRegionAnalyzeResult {
		/// <summary>
		/// 滚动条信息
		/// </summary>
		public ScrollBarStatus ScrollBarInfo;
		/// <summary>
		/// 原始的聊天内容区域图像
		/// </summary>
		public Bitmap Image;
		/// <summary>
		/// 最小的左边界值(单位：像素)
		/// </summary>
		public int MinRowIndent {
			// Computed once and cached in _minRowIndent. The cache is not reset when RowRegions
			// changes later, so fill RowRegions before the first read.
			get {
				if(_minRowIndent < 0) {
					int minIndent = Int32.MaxValue;
					foreach(var row in RowRegions.xSafeForEach()) {
						if(row.LeftMargin < minIndent)
							minIndent = row.LeftMargin;
					}

					// No rows yields -1, which is also the not-computed marker, so an empty result
					// is recomputed on every read.
					if(minIndent == Int32.MaxValue)
						minIndent = -1;
					_minRowIndent = minIndent;
				}
				return _minRowIndent;
			}
		}

		public ImageTypeEnum ImageType;
		/// <summary>
		/// Per the note on ImageTypeEnum.Abnormal, a value other than Unknown goes with ImageType
		/// Abnormal.
		/// </summary>
		public AbnormalReasonEnum AbnormalReason;
		/// <summary>
		/// 聊天内容区域图像的背景色
		/// </summary>
		public Color BackColor;
		/// <summary>
		/// 每一行对话区域信息
		/// </summary>
		public List<ChatRowRegion> RowRegions;


		int _minRowIndent = -1;

		/// <summary>
		/// 指定的范围内是否有含表情符号的行
		/// </summary>
		/// <param name="idxBegin"></param>
		/// <param name="idxEnd"></param>
		/// <returns></returns>
		internal bool HasEmoji(int idxBegin, int idxEnd) {
			bool result = false;
			// idxEnd is exclusive. An empty range returns false, and indices outside RowRegions
			// throw.
			for(int i = idxBegin; i < idxEnd; i++) {
				if(RowRegions[i].ContainEmoji()) {
					result = true;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// 所有行中是否有含表情符号的行
		/// </summary>
		/// <returns></returns>
		internal bool HasEmoji() {
			return HasEmoji(0, RowRegions.Count);
		}

		/// <summary>
		/// 按行序号取得行区域
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		internal ChatRowRegion GetRowByOrder(int i) {
			var row = RowRegions[i];
			// Relies on RowRegions being ordered by RowOrder from 0 with no gaps, so the list
			// index equals RowOrder.
			Util.Assert(row.RowOrder == i, "");
			return row;
		}

		/// <summary>
		/// 先将聊天内容图像中各行的区域染色，然后再存为位图
		/// </summary>
		internal void MakeRegionDyedAndSaveImage() {
			// Dyeing is skipped for null or empty RowRegions, but the call after this block still
			// runs.
			if(!RowRegions.xIsNullOrEmpty()) {
				ImageHelper.DoWithDataHelper(Image, (bitmapHelper_) => {
					foreach(var r in RowRegions) {
						bitmapHelper_.DrawRegion(r.RowRegion, Color.Red);
					}
				});
			}
			ImageHelper.SaveImage(Image, null);
		}

		private Color GetRegionColor(ColRegionTypeEnum t) {
			switch(t) {
				case ColRegionTypeEnum.Text:
					return Color.Red;
				case ColRegionTypeEnum.Emoji:
					return Color.Blue;
				case ColRegionTypeEnum.Image:
					return Color.Green;
				case ColRegionTypeEnum.Background:
					return Color.Black;
				case ColRegionTypeEnum.Other:
					return Color.Yellow;
				default:
					return Color.Violet;
			}
		}


		/// <summary>
		/// 滚动条状态信息
		/// </summary>
		public class ScrollBarStatus {
			/// <summary>
			/// 右侧是否有滚动条
			/// </summary>
			public bool HasScrollBar;
			/// <summary>
			/// HasScrollBar为true时有此属性，滚动条块底部与区域底部之间的间距(单位：像素)
			/// </summary>
			public int ScrollBarBottomSpace;
			/// <summary>
			/// HasScrollBar为true时有此属性，滚动块的高度(单位：像素)
			/// </summary>
			public int ScrollBlockHeight;
			/// <summary>
			/// HasScrollBar为true时有此属性，滚动条块顶部与区域顶部之间的间距(单位：像素)
			/// </summary>
			public int ScrollBarTopSpace;
			/// <summary>
			/// HasScrollBar为true时有此属性，滚动条净高度(单位：像素)
			/// </summary>
			public int ScrollBarNetHeight;
			/// <summary>
			/// 滚动条高度(单位：像素)
			/// </summary>
			public int ScrollBarHeight;

			/// <summary>
			/// 滚动条是否在底部
			/// </summary>
			public bool IsScrollBarAtBottom => !this.HasScrollBar || this.ScrollBarBottomSpace < MinScrolBarBottomSpace;
			/// <summary>
			/// 滚动条底部与区域底部之间的间距最小值(单位：像素)
			/// </summary>
			private const int MinScrolBarBottomSpace = 25;
		} // class ScrollBarStatus

		/// <summary>
		/// 聊天内容图像的类型枚举类型
		/// </summary>
		public enum ImageTypeEnum {
			/// <summary>
			/// 未知
			/// </summary>
			Unknown,
			/// <summary>
			/// 聊天记录较为正常
			/// </summary>
			Normal,
			/// <summary>
			/// 聊天记录为空白
			/// </summary>
			Empty,
			/// <summary>
			/// 聊天记录为全黑
			/// (因平台的反截图机制引起)
			/// </summary>
			AllBlack,
			/// <summary>
			/// 聊天记录为异常图片
			/// ifTrue：AbnormalReason != AbnormalReasonEnum.Unknown
			/// </summary>
			Abnormal
		} // enum ImageTypeEnum

		/// <summary>
		/// Unknown is the default value, so a new result starts with AbnormalReason Unknown.
		/// </summary>
		public enum AbnormalReasonEnum {
			/// <summary>
			/// 未知
			/// </summary>
			Unknown,
			/// <summary>
			/// 截取到的图片为null
			/// </summary>
			Null,
			/// <summary>
			/// 有异常颜色
			/// </summary>
			AbnormalColor,
			/// <summary>
			/// 图片大小异常
			/// </summary>
			AbnormalImageSize,
			/// <summary>
			/// 不是典型的 RGB 彩色图像
			/// </summary>
			NotRgbPixel,
		} // enum AbnormalReasonEnum
	} // class ChatRegionAnalyzeResult
} // namespace
