/*
 * Event arguments describing a change to a stored entity: they carry the entity after the change,
 * its state before the change, and a change kind that the constructor derives from those two. The
 * generic form does the work, and the non-generic subclass fixes T to the base entity type so
 * handlers can share one untyped argument type.
 */
using EaseTalkClientServerShare;
using ErenLib.Extensions;
using System;
using EaseTalkClientServerShare.Entity;
using EaseTalk.Net.Core;
using System.Diagnostics;
namespace EaseTalk.Common
{
        /// <summary>
        /// Untyped args that any entity change can use; the generic constructor that takes this
        /// type casts its objects back to a concrete T.
        /// </summary>
        public class DbRecordChangedEventArgs : DbRecordChangedEventArgs<EaseTalkEntityBase>
        {
            [DebuggerStepThrough, DebuggerHidden]
            public DbRecordChangedEventArgs(EaseTalkEntityBase entity, EaseTalkEntityBase preState) : base(entity, preState)
            {
            }
        }
        /// <summary>
        /// 包含事件对象的实体(Entity)，以及修改类型的类型参数对象。
        /// </summary>
        /// <typeparam name="T">EaseTalk实体，继承自<see cref="EaseTalkEntityBase"/>。</typeparam>
        public class DbRecordChangedEventArgs<T> : EventArgs where T : EaseTalkEntityBase
        {
            /// <summary>
            /// 实体类型参数。
            /// </summary>
            public T Entity
            {
                [DebuggerStepThrough, DebuggerHidden]
                get; [DebuggerStepThrough, DebuggerHidden]
                private set;
            }

            /// <summary>
            /// 数据库记录变化类型枚举。
            /// </summary>
            public EntityChangedType ChangedType
            {
                [DebuggerStepThrough, DebuggerHidden]
                get; [DebuggerStepThrough, DebuggerHidden]
                private set;
            }

        /// <summary>
        /// 预变更（改变之前）的对象。
        /// </summary>
        public T PreState { [DebuggerStepThrough, DebuggerHidden]
            get; [DebuggerStepThrough, DebuggerHidden]
            private set; }

        /// <summary>
        /// 构造包含泛型参数的实体对象、预修改状态和修改类型的事件参数。
        /// </summary>
        /// <param name="entity">实体对象。</param>
        /// <param name="preState">预修改状态对象。</param>
        /// <summary>
        /// The typed form of untyped change args; their entity and prior state must be T (or
        /// null).
        /// </summary>
        public DbRecordChangedEventArgs(DbRecordChangedEventArgs a) : this((T)a.Entity, (T)a.PreState)
        {
        }

        [DebuggerStepThrough, DebuggerHidden]
            public DbRecordChangedEventArgs(T entity, T preState)
            {
            Entity = entity;
                PreState = preState;

                // Entity must be non-null, since it is read here; only preState may be null.
                // Deletion is tested first, so a deleted entity with no prior state still counts
                // as Delete, not New.
                if (entity.IsDeleted)
                {
                    ChangedType = EntityChangedType.Delete;
                }
                else if (preState == null)
                {
                    // No prior state and not deleted means the record did not exist before.
                    ChangedType = EntityChangedType.New;
                }
                else
                {
                    // A prior state that is present on a live entity means an existing record was
                    // changed.
                    ChangedType = EntityChangedType.Modify;
                }
            }
        }
}
