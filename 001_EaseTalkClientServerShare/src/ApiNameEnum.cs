/*
 * Lists the command kinds an API call names. The earlier members sit beside the later ones from
 * CMD on, which the client sends; the two sets overlap in meaning but differ in spelling.
 */
namespace EaseTalkClientServerShare {
    //api调用的命令类型
    public enum ApiNameEnum {
        Unknown,
        Timestamp,
        SynData,
        SynCheck,
        Login,
        Logout,
        WorkMode,
        GetLicense,
        ModifyPubDbAccount,
        DownSsk,
        ReportTopApiCallCount,
        UpdateSoft,
        DownRootId,
        DownLoginAccount,
        DownCommand,
        ClientStart,
        // names the client sends (Net/Api)
        CMD,
        DownRoot,
        DownSSk,
        LoginAccount,
        RobotProxy,
        TellevanGetServerHistory,
        CreateAnon
    }
}
