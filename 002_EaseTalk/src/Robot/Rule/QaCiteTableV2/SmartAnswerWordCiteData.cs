using System;
using System.Collections.Generic;

namespace EaseTalk.Robot.Rule.QaCiteTableV2
{
    /// <summary>
    /// The learned QAs whose question holds one word: the word's entry of the smart-answer index.
    /// </summary>
    public class SmartAnswerWordCiteData
    {
        private readonly HashSet<QaForSmartAnswer> _items = new HashSet<QaForSmartAnswer>();

        public IEnumerable<QaForSmartAnswer> Items => _items;

        /// <summary>Log of the number of QAs holding the word (0 when none): the IDF is the log of all QAs minus this.</summary>
        public double LogItemCount => Math.Log(_items.Count <= 0 ? 1 : _items.Count);

        public void HandleNewQas(QaForSmartAnswer qa)
        {
            _items.Add(qa);
        }
    }
}
