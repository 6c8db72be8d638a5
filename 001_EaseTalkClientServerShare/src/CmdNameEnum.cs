namespace EaseTalkClientServerShare {
    /// <summary>
    /// Sub-commands of the CMD api (the first element of the string array, after an optional
    /// "CMD"). Shared by the client and the server, like ApiNameEnum.
    /// </summary>
    public enum CmdNameEnum {
        Unknown,
        XClientStart,
        XCheckCpMode,
        XGetShortcutLock,
        XIsRegularBig,
        XIsPermitDown,
        XGetClientIp,
        XMisc,
        XGetAlieditDownUrl,
        XGetOcrDownUrl,
        XGetWordDictDownUrl,
        XIsImageExist,
        XGetUserRootKeywords,
        AddSensitiveWord,
        RemoveSensitiveWord,
        XTurnUnLock,
        XGetAllShortcutBackups,
        XSendToClient,
        XGetShortcutLockLog,
        XSskExists
    }
}
