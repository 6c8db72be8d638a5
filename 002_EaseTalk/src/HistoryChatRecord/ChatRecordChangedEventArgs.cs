/*
 * Event arguments that carry a list of question-answer pairs to event handlers.
 */
using System;
using System.Collections.Generic;

namespace EaseTalk.HistoryChatRecord
{
    class ChatRecordChangedEventArgs : EventArgs
    {
        public List<QuestionAnswerPair> QAList { get; private set; }
        public ChatRecordChangedEventArgs(List<QuestionAnswerPair> qaList)
        {
            // Keeps the caller's list reference, not a copy, so later changes to that list show
            // through; null is not rejected.
            QAList = qaList;
        }
    }
}
