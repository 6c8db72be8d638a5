/*
 * Downloads the seller's logistics addresses and turns each into an Area3Level of province, city
 * and country. The result is null when the call throws, returns null, reports an error or carries
 * no address list. Otherwise it holds one entry per address and may be empty.
 */
using System;
using System.Collections.Generic;
using ErenLib;
using static vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il;
using AddressResult = Top.Api.Domain.AddressResult;
using LogisticsAddressSearchRequest = Top.Api.Request.LogisticsAddressSearchRequest;
using LogisticsAddressSearchResponse = Top.Api.Response.LogisticsAddressSearchResponse;

namespace EaseTalk.TopApi.Logis
{
    internal class LogisticsAddressSearch
    {
        public static List<EaseTalk.AssistWindow.Widget.Right.Logis.Data.Area3Level> Down(string sellerMain)
        {
            List<EaseTalk.AssistWindow.Widget.Right.Logis.Data.Area3Level> areaLevels = null;
            try
            {
                LogisticsAddressSearchRequest request = new LogisticsAddressSearchRequest();
                LogisticsAddressSearchResponse response =
                    TopApiHelper.CallIfHasSsk<LogisticsAddressSearchResponse>(sellerMain, request,
                        true, 3, IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(110116));
                if (response != null && !response.IsError && response.Addresses != null)
                {
                    areaLevels = new List<EaseTalk.AssistWindow.Widget.Right.Logis.Data.Area3Level>();
                    foreach (AddressResult address in response.Addresses)
                    {
                        EaseTalk.AssistWindow.Widget.Right.Logis.Data.Area3Level level =
                            new AssistWindow.Widget.Right.Logis.Data.Area3Level(address.Province, address.City,
                                address.Country);
                        // Default sending addresses go to the front, and the others keep their
                        // order at the back. If several are marked default, the last one met ends
                        // up first: A, B(default), C, D(default) gives D, B, A, C.
                        if (address.SendDef)
                            areaLevels.Insert(0, level);
                        else
                            areaLevels.Add(level);
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is logged and swallowed, so areaLevels is returned as it stood,
                // either null or partly filled.
                Log.Exception(exc, IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(112950),
                    IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(112998), 40);
            }

            return areaLevels;
        }
    }
}
