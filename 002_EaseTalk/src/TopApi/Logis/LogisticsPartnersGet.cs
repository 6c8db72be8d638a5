/*
 * Asks for the logistics partners that serve the route between sourceid and targetid for the given
 * main nick, with carriage information requested. The return value tells whether the call
 * succeeded, and parters carries the partner list only in that case.
 */
using System;
using System.Collections.Generic;
using ErenLib;
using static vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il;
using LogisticsPartner = Top.Api.Domain.LogisticsPartner;
using LogisticsPartnersGetRequest = Top.Api.Request.LogisticsPartnersGetRequest;
using LogisticsPartnersGetResponse = Top.Api.Response.LogisticsPartnersGetResponse;

namespace EaseTalk.TopApi.Logis
{
    internal class LogisticsPartnersGet
    {
        public static bool Down(string sourceid, string targetid, out List<LogisticsPartner> parters,
            string mainNick)
        {
            bool isok = false;
            parters = null;

            try
            {
                LogisticsPartnersGetRequest request = new LogisticsPartnersGetRequest();
                request.ServiceType = IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(113184);
                // Null or empty ids are left off the request instead of being sent as blanks.
                if (!string.IsNullOrEmpty(sourceid))
                    request.SourceId = sourceid;
                if (!string.IsNullOrEmpty(targetid))
                    request.TargetId = targetid;
                request.IsNeedCarriage = true;
                var response =
                    TopApiHelper.CallIfHasSsk<LogisticsPartnersGetResponse>(mainNick, request, true, 3,
                        IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(110116));

                // A null response and an error response are both turned into an exception, using
                // the sub-error message when there is one. The single catch below then logs that
                // message, and the method returns false with parters still null.
                if (response == null || response.IsError)
                    throw new Exception(response?.SubErrMsg ?? IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(113200));
                parters = response.LogisticsPartners;
                isok = true;
            }
            catch (Exception exc)
            {
                Log.Error(exc.Message, IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(110116),
                    IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(113230), 33);
            }

            return isok;
        }
    }
}
