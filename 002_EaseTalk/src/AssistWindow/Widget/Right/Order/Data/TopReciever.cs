/*
 * Holds a trade's receiver details as non-null strings and renders them in several text layouts.
 * Each rendering reads the same eight fields, which are set once in the constructor.
 * GetCheckAddressMessage and GetJoinedDetail both build on GetDetail.
 */
using System;
using System.Collections.Generic;
using ErenLib.Extensions;

namespace EaseTalk.AssistWindow.Widget.Right.Order.Data {
	public class TopReciever {
		public string Name;
		public string Address;
		public string State;
		public string City;
		public string District;
		public string Zip;
		public string Mobile;
		public string Phone;
		private const string CheckAddrHello = "亲，让我们核对一下邮址吧，您的邮址及相关信息是：";
		public TopReciever(Top.Api.Domain.Trade trade) {
			Name = "";
			Address = "";
			State = "";
			City = "";
			District = "";
			Zip = "";
			Mobile = "";
			Phone = "";

			// Each source value is coalesced to empty, so the formatting methods can concatenate
			// without null checks.
			Name = trade.ReceiverName ?? "";
			Address = trade.ReceiverAddress ?? "";
			State = trade.ReceiverState ?? "";
			City = trade.ReceiverCity ?? "";
			District = trade.ReceiverDistrict ?? "";
			Zip = trade.ReceiverZip ?? "";
			Mobile = trade.ReceiverMobile ?? "";
			Phone = trade.ReceiverPhone ?? "";
		}
		public string ToString(bool showZip) {
			string str = "";
			// The label keeps this line from ever being blank. With every address part empty, s
			// trims to "地址:", so the address line is always emitted. The zip is added only when
			// showZip is true.
			string s = "地址:" + State + City + District + Address + " ";
			if (!string.IsNullOrEmpty(Zip) && showZip) s += "邮编:" + Zip;
			if (s.Trim() != "") str += s + Environment.NewLine;
			s = "";
			if (!string.IsNullOrEmpty(Mobile)) s += "手机:" + Mobile + " ";
			if (!string.IsNullOrEmpty(Phone)) s += "电话:" + Phone;
			// Mobile and phone share one line, added only if at least one is present. The name
			// ends the text with no trailing newline.
			if (s.Trim() != "") str += s + Environment.NewLine;
			if (!string.IsNullOrEmpty(Name)) str += "收件人:" + Name;
			return str;
		}
		public string GetFullAddress() {
			return State + City + District + Address;
		}
		public string GetDetail() {
			string str = "";
			var behoor = GetFullAddress();
			// Unlike ToString, each part gets its own line, and empty parts are left out,
			// including an empty address.
			if (!string.IsNullOrEmpty(behoor)) str += "地址:" + behoor + Environment.NewLine;
			if (!string.IsNullOrEmpty(Zip)) str += "邮编:" + Zip + Environment.NewLine;
			if (!string.IsNullOrEmpty(Mobile)) str += "手机:" + Mobile + Environment.NewLine;
			if (!string.IsNullOrEmpty(Phone)) str += "电话:" + Phone + Environment.NewLine;
			if (!string.IsNullOrEmpty(Name)) str += "收件人:" + Name;
			return str;
		}
		public string FormatAddress() {
			return String.Format("{0}{1}{2}{3}", State, City, District, Address);
		}
		public string ToCompactString() {
			var list = new List<string>();
			list.Add(FormatAddress());
			list.Add(Name);
			list.Add(Mobile);
			list.Add(Phone);
			list.Add(Zip);
			// The order is address, name, mobile, phone, zip, passed to xToString with a space
			// separator.
			return list.xToString(" ", true);
		}
		internal string GetCheckAddressMessage() {
			return CheckAddrHello + Environment.NewLine + Environment.NewLine + GetDetail();
		}
		internal string GetJoinedDetail() {
			string str = GetDetail();
			// Every line break becomes a dash, so an address line and a name line give
			// "地址:X-收件人:Y". If Name is empty, the result ends with a dash.
			str = str.Replace(Environment.NewLine, "-");
			return str;
		}
		public string PureAddr {
			get {
				// Dashes stay even for empty parts, so a receiver with no address data yields
				// "---".
				return State + "-" + City + "-" + District + "-" + Address;
			}
		}
	}
}
