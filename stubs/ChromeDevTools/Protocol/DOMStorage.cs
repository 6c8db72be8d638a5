// Stand-in for the MasterDevs.ChromeDevTools client (not to be had): the DOMStorage domain, only
// the commands and events the app uses. The reply type of a command is the class named
// "<command class>Response".
namespace MasterDevs.ChromeDevTools.Protocol.DOMStorage
{
    public class StorageId
    {
        public string SecurityOrigin { get; set; }
        public bool IsLocalStorage { get; set; }
    }

    [Command("DOMStorage.enable")]
    public class EnableCommand
    {
    }

    [Command("DOMStorage.getDOMStorageItems")]
    public class GetDOMStorageItemsCommand
    {
        public StorageId StorageId { get; set; }
    }

    public class GetDOMStorageItemsCommandResponse
    {
        /// <summary>Each entry is [key, value].</summary>
        public string[][] Entries { get; set; }
    }

    [Command("DOMStorage.removeDOMStorageItem")]
    public class RemoveDOMStorageItemCommand
    {
        public StorageId StorageId { get; set; }
        public string Key { get; set; }
    }

    [Event("DOMStorage.domStorageItemAdded")]
    public class DomStorageItemAddedEvent
    {
        public StorageId StorageId { get; set; }
        public string Key { get; set; }
        public string NewValue { get; set; }
    }

    [Event("DOMStorage.domStorageItemUpdated")]
    public class DomStorageItemUpdatedEvent
    {
        public StorageId StorageId { get; set; }
        public string Key { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }
}
