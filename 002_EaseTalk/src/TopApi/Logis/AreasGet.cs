/*
 * Fetches the area list for a main seller nick and renders it as CSV text, one line per area, with
 * the columns id, name, parent id, type and zip in that order.
 */
using System.Collections.Generic;
using System.Text;
using ErenLib.Misc;
using static vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il;
using Area = Top.Api.Domain.Area;
using AreasGetRequest = Top.Api.Request.AreasGetRequest;
using AreasGetResponse = Top.Api.Response.AreasGetResponse;

namespace EaseTalk.TopApi.Logis
{
    internal class AreasGet
    {
        public static string GetAreas(string sellerMain)
        {
            AreasGetRequest request = new AreasGetRequest();
            request.Fields = IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(112874);
            AreasGetResponse response = TopApiHelper.CallIfHasSsk<AreasGetResponse>(sellerMain, request,
                true, 3,
                IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(112930));

            StringBuilder builder = new StringBuilder();
            foreach (Area area in response.Areas)
            {
                var elements = new List<string>();
                elements.Add(area.Id.ToString());
                elements.Add(area.Name);
                elements.Add(area.ParentId.ToString());
                elements.Add(area.Type.ToString());
                // A null or empty zip is written as an empty field, so every line keeps five
                // columns.
                if (string.IsNullOrEmpty(area.Zip))
                    elements.Add("");
                else
                    elements.Add(area.Zip);
                // CsvConvertor builds the line from the element list, and AppendLine ends each
                // line with the platform newline.
                builder.AppendLine(CsvConvertor.ToCsvString(elements));
            }

            return builder.ToString();
        }
    }
}
