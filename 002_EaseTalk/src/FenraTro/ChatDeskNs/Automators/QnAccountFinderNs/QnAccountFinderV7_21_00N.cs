
/*
 * Subclass of QnAccountFinderV7_70_06N that adds nothing; its constructor only calls base.
 */
namespace EaseTalk.FenraTro.ChatDeskNs.Automators.QnAccountFinderNs
{
    /// <summary>
    /// V7.21.00N 版本
    /// </summary>
    class QnAccountFinderV7_21_00N : QnAccountFinderV7_70_06N
    {
        public QnAccountFinderV7_21_00N() : base()
        {
        }

    }
}
