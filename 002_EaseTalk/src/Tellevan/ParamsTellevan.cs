using EaseTalk.Common;

namespace EaseTalk.Tellevan
{
    /// <summary>
    /// The report servers, from the settings.
    /// </summary>
    public static class ParamsTellevan
    {
        public static class TellevanList
        {
            /// <summary>The fast report engine: the report server of the settings.</summary>
            public static string EngineVeryFast => Params.TellevanServer;
        }
    }
}
