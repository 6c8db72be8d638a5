namespace EaseTalk.Common.Db
{
    public static partial class DbSyner
    {
        /// <summary>Sends the settings just changed (name-value records) to the server in the background.</summary>
        public static void DeleteNameValueAsync(bool needCheck) => Start(needCheck);
    }
}
