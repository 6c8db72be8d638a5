// Stand-in for the MasterDevs.ChromeDevTools client (not to be had): the attributes that give a
// protocol class its DevTools method name ("Domain.command" / "Domain.event").
using System;

namespace MasterDevs.ChromeDevTools
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CommandAttribute : Attribute
    {
        public string MethodName { get; }
        public CommandAttribute(string methodName) { MethodName = methodName; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class EventAttribute : Attribute
    {
        public string MethodName { get; }
        public EventAttribute(string methodName) { MethodName = methodName; }
    }
}
