namespace EaseTalk.Options
{
    /// <summary>
    /// Default texts of the reply settings (parcel tracking 查件, address check 核对), stored for a
    /// seller when his pages are put back to their defaults.
    /// </summary>
    public static class StaticValue
    {
        /// <summary>The opening words of a parcel-tracking reply.</summary>
        public const string DefaultChaJianInitialWords = "亲，您的包裹物流信息如下：";

        /// <summary>The reply when the parcel has no logistics yet.</summary>
        public const string DefaultChaJianNoLogisPackTip = "亲，您的包裹暂时还没有物流信息，请耐心等待哦~";

        /// <summary>The opening words of an address-check reply.</summary>
        public const string DefaultHeduiInitialWords = "亲，请核对一下您的收货信息：";
    }
}
