/*
 * Builds the list of logistics partners for a shipment from a sender area to a receiver area for
 * one seller. Both areas are turned into area codes, partners are fetched for that code pair and
 * wrapped as PartnerItem, and carriage is then adjusted from the seller's price regions for the
 * receiver's province.
 */
using System;
using System.Collections.Generic;
using Top.Api.Domain;
using EaseTalkClientServerShare;
using ErenLib;

namespace EaseTalk.AssistWindow.Widget.Right.Logis.Data
{
    class PartnerItemHelper
    {

		public static List<PartnerItem> GetLogisList(Area3Level senda, Area3Level recva, string seller)
		{
			List<PartnerItem> logislist = null;
			long scode = AreaMgr.GetAreaCode(senda.Province, senda.City, senda.Town);
			long rcode = AreaMgr.GetAreaCode(recva.Province, recva.City, recva.Town);
			// The result is never null: it is an empty list when either area code is not positive
			// or when fetching or adjusting throws.
			logislist = GetLogisFromLocal(scode, rcode, seller);
			return logislist;
		}
		static void AdjustCarriage(List<PartnerItem> tmplist, long rcode, string seller)
		{
			// Price regions are looked up by province name, so a receiver code with no province
			// leaves every carriage as fetched.
			string p = AreaMgr.GetProvinceById(rcode);
			if (string.IsNullOrEmpty(p))
				return;
			foreach (var partner in tmplist)
			{
				// Companies this seller has set no price for keep the carriage they were fetched
				// with.
				if (!LogisPriceMgr.HadSetPrice(partner.CompanyName, seller))
					continue;
				LogisRegion lregion = LogisPriceMgr.GetLogisRegion(partner.CompanyName, p, seller);
				partner.AdjustCarriage(lregion);
			}
		}
       
		static bool IsContainsCompany(List<PartnerItem> d1, string comp)
		{
			foreach (var item in d1)
			{
				if (item.CompanyName == comp)
					return true;
			}
			return false;
		}

		static List<PartnerItem> GetLogisFromLocal(long scode, long rcode, string seller)
		{
			List<PartnerItem> partners = new List<PartnerItem>();
			// Area lookups that produced a non-positive code skip fetching entirely.
			if (scode > 0 && rcode > 0)
			{
                try{
				List<LogisticsPartner> li = LogisticsPartnerHelper.GetLogisPartner(scode, rcode);
				var tpartners = GetLogisticsPartnerData(li);
				if (tpartners.Count > 0)
				{
					AdjustCarriage(tpartners, rcode, seller);
				}
				partners.AddRange(tpartners);
                }
                catch (Exception e)
                {
                    // AddRange is the last step in the try block, so on any exception nothing is
                    // added and the caller gets an empty list.
                    ErenLib.Log.Exception(e, "", "", 97);
                }
			}
			return partners;
		}

		static List<PartnerItem> GetLogisticsPartnerData(List<LogisticsPartner> plist)
		{
			List<PartnerItem> newpartres = new List<PartnerItem>();
			foreach (var item in plist)
			{
				PartnerItem tPartner = new PartnerItem(item);
				newpartres.Add(tPartner);
			}
			return newpartres;
		}

    }
}
