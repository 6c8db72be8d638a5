/*
 * Holds the text shown for one carrier row, with company name, fee and days as strings, plus the
 * PartnerItem it describes; it has no logic or change notification.
 */
using Top.Api.Domain;

namespace EaseTalk.AssistWindow.Widget.Right.Logis.Data
{
    public class PartnerItemForDataGridRow 
    {
        private string _companyName;
        public string CompanyName { get { return _companyName; } set { _companyName = value;  } }
       
        private string _fee;
        public string Fee { get => _fee; set => _fee = value; }
        
        private string _days;
        public string Days
        {
            get => _days; set => _days = value;
        }

        public PartnerItem Partner;
    }
}
