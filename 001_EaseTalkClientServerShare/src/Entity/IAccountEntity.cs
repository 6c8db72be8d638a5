using ErenLib.Extensions;

namespace EaseTalkClientServerShare.Entity {
    //属于某个账户的对象
    public interface IAccountEntity {
        //所属的账户
        string DbAccount { get; set; }
    }
}
