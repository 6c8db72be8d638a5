using EaseTalkClientServerShare.Entity;
using ErenLib.Extensions;
using System;
using EaseTalk.Net.Core;
using System.Diagnostics;
using System.Runtime.CompilerServices;
namespace EaseTalk.Common
{
    static class EntityHelper
    {
        [DebuggerStepThrough, DebuggerHidden]
        public static T Create<T>(string account = "") where T : EaseTalkEntityBase
        {
            return (T)Create(typeof(T), account);
        }
        [DebuggerStepThrough, DebuggerHidden]
        public static EaseTalkEntityBase Create(Type type, string account = "")
        {
            // The type needs a public parameterless constructor and must derive from
            // EaseTalkEntityBase. Otherwise the cast yields null and the next line throws.
            var x = Activator.CreateInstance(type) as EaseTalkEntityBase;
            x.DbAccount = account;
            // Every call assigns a fresh id.
            x.EntityId = StringEx.xGenGuidB64Str();
            x.ModifyTick = ClientTimestamp.RecordTimestampGmt;
            return x;
        }
        [DebuggerStepThrough, DebuggerHidden]
        public static void UpdateModifyTick(this EaseTalkEntityBase Entity)
        {
            // Only the timestamp is refreshed. The id and account keep their values.
            Entity.ModifyTick = ClientTimestamp.RecordTimestampGmt;
            
        }

        /// <summary>
        /// Marks a rule made by an importer for its features (keywords, patterns) to be worked out
        /// again: the cite tables do that whenever a rule is saved or added to them, so nothing is
        /// kept on the entity.
        /// </summary>
        public static void SetRecomputeFeaturesFlag(EaseTalkEntityBase entity)
        {
        }
    }
}
