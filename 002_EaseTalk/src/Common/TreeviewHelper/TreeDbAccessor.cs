using EaseTalkClientServerShare.Entity;
namespace EaseTalk.Common.TreeviewHelper
{
    partial class TreeDbAccessor
    {
    }
}
