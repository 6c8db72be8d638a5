using System.Configuration;

namespace EaseTalk.Common
{
    public static partial class Params
    {
        /// <summary>The product's download server (OCR engine and runtime packages), as a base URL ending in '/'.</summary>
        public static string DownloadRoot { get; set; } = ConfigurationManager.AppSettings["DownloadRoot"];
    }
}
