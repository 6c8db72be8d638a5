/*
 * Fills the fields of a type located by metadata token with delegates, each bound to a method
 * whose token is computed from that field's own token.
 */
using System;
using System.Runtime.CompilerServices;

namespace ProxyDelegates {
    internal class DelegateProxyLoader {
        internal delegate void ObjectCallback(object o);

        // 通过 "[MethodImpl(MethodImplOptions.NoInlining)]" 禁止函数内联
        internal static System.Reflection.Module ManifestModule;
        static DelegateProxyLoader() {
            ManifestModule = typeof(DelegateProxyLoader).Assembly.ManifestModule;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeDelegates(int typemdt) {
            // 0x02000000 is the TypeDef table's token prefix, so typemdt is a row number in that
            // table.
            Type clazzType = ManifestModule.ResolveType(0x02000000 + typemdt);
            foreach (System.Reflection.FieldInfo field in clazzType.GetFields()) {
                var method = (System.Reflection.MethodInfo)ManifestModule.ResolveMethod(field.MetadataToken + 0x06000000);
                field.SetValue(null, Delegate.CreateDelegate(clazzType, method));
            }
        }
    }
}
