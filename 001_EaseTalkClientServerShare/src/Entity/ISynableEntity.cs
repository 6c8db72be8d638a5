using ErenLib.Extensions;

namespace EaseTalkClientServerShare.Entity {
    //能够增量同步的同义对象
    public interface ISynableEntity {
        //实体ID
        string EntityId { get; set; }

        //实体最后修改时间的本地Tick，UTC或者本地都可，没有需要 
        long ModifyTick { get; set; }

        //是否已经被删除
        bool IsDeleted { get; set; }
    }
}
