/*
 * Base server-to-client command: a Name, a string Value and an untyped Tag.
 */
namespace EaseTalkClientServerShare.Entity
{
    public class ServerToClientCommandEntity
    {
        public object Tag;
        public string Name;
        public string Value;
    }
}
