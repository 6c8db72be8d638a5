// Stand-in for the obfuscator's (VMProtect) marker attribute "[VMP]": it asks the protector to
// virtualise the method. It does nothing here.
using System;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Class, AllowMultiple = false)]
public sealed class VMPAttribute : Attribute
{
}
