namespace EaseTalk.Options
{
    /// <summary>
    /// One page of the option window (WndOption): it shows a seller's stored settings of one kind,
    /// writes them back, and puts them back to their defaults.
    /// </summary>
    public interface IOptions
    {
        /// <summary>The kind of settings the page holds.</summary>
        OptionEnum OptionType { get; }

        /// <summary>Shows the seller's stored settings.</summary>
        void InitUI(string seller);

        /// <summary>Stores what the page shows as the seller's settings.</summary>
        void Save(string seller);

        /// <summary>Stores the default settings of the seller the page was loaded for.</summary>
        void RestoreDefault();
    }
}
