using ErenLib;
using ErenLib.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static EaseTalk.Common.QnHelper;

namespace EaseTalk.HistoryChatRecord
{
    public class QuestionAnswerPair
    {
        List<Statement> _questionStaments = null;
        List<Statement> _answerStaments = null;

        public string Guid;

        public IEnumerable<Statement> QuestionStaments
        {
            get => _questionStaments;
            private set
            {
                // The cast requires a List, which the constructor always passes. Clearing
                // _question forces the text to be rebuilt.
                _questionStaments = (List<Statement>)value;
                _question = null;
            }
        }

        public List<Statement> AnswerStaments
        {
            get => _answerStaments;
            set
            {
                _answerStaments = value;
                // Clears the cached answer text but not _sellerMainName.
                _answer = null;
            }
        }

        string _sellerMainName = null;
        /// <summary>
        /// Uses the last answer's speaker, so it throws on an empty answer list, and it is fixed
        /// after the first read.
        /// </summary>
        [JsonIgnore] public string SellerMainName => _sellerMainName ??= GetSellNameFromUid(AnswerStaments.Last().Speaker);

        public QuestionAnswerPair(List<Statement> questionStaments, List<Statement> answerStaments)
        {
            _sellerMainName = null;
            QuestionStaments = questionStaments;
            AnswerStaments = answerStaments;
            // A new id for every constructed pair.
            Guid = StringEx.xGenGuidB64Str();
        }



        /// <summary>
        /// 获取当前QA的所有商品ID集合
        /// </summary>
        public HashSet<long> GetGoodsIdSet()
        {
            // The set drops ids that appear in both the question and the answer.
            HashSet<long> hashGoodsId = new HashSet<long>();

            foreach (var statement in QuestionStaments.xSafeForEach())
                hashGoodsId.xAddRange(statement.ContextNumiids);

            foreach (var statement in AnswerStaments.xSafeForEach())
                hashGoodsId.xAddRange(statement.ContextNumiids);

            return hashGoodsId;
        }

        /// <summary>The goods the pair's statements were about: the goods context of its answer.</summary>
        public HashSet<long> GoodsNumIidContextOfAnswer() => GetGoodsIdSet();

        string _question=null;
        [JsonIgnore]
        public string Question 
        {
            get
            {
                // An empty string counts as computed, and a null statement list throws here.
                if (_question==null) _question= statementsToStr(QuestionStaments);
                return _question;
            } 
        }

        string _answer = null;
        [JsonIgnore]
        public string Answer
        {
            get
            {
                if (_answer == null) _answer = statementsToStr(AnswerStaments);
                return _answer;
            }
        }


        private string statementsToStr(IEnumerable<Statement> statements)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var sta in statements)
            {
                // Blank messages are skipped, and each kept one ends with a line break; if all are
                // blank the result is "".
                if (sta.Message.xIsNullOrEmptyOrSpace()) continue;

                sb.AppendLine(sta.Message);
            }
            return sb.ToString();
        }
    }
}
