/*
 * Requests the logistics company list for a main seller nick with a fixed field list and returns
 * the response object as received, leaving any null or error checks to the caller.
 */
using static vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il;
using LogisticsCompaniesGetRequest = Top.Api.Request.LogisticsCompaniesGetRequest;
using LogisticsCompaniesGetResponse = Top.Api.Response.LogisticsCompaniesGetResponse;

namespace EaseTalk.TopApi.Logis
{
    internal class LogisticsCompaniesGet
    {
        /// <summary>
        /// 下载公司列表
        /// </summary>
        public static LogisticsCompaniesGetResponse Down(string sellerMain)
        {
            LogisticsCompaniesGetRequest request = new LogisticsCompaniesGetRequest();
            request.Fields = IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(113132);
            return TopApiHelper.CallIfHasSsk<LogisticsCompaniesGetResponse>(sellerMain, request, true, 3,
                IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(110116));
        }

        public static void Test()
        {
        }
    }
}
