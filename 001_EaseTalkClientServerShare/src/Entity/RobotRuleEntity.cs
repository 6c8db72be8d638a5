/*
 * Robot rule stored as a tree node whose question, excluded-question, answer and pre-answer lists
 * are kept as JSON strings. Each Set method clears its cached list, normalizes the texts through
 * UniformedString, drops empty ones and serializes the rest into the JSON property. Each Get
 * method parses that JSON on first use and caches the list. Goods scope is an enum plus a
 * comma-separated keyword string that is split again on every read.
 */
using System.Collections.Generic;
using System.Linq;

using ErenLib.Extensions;

using Newtonsoft.Json;
using ErenLib.Db.Sqlite;

namespace EaseTalkClientServerShare.Entity
{
    /// <summary>
    /// 对问答的逻辑描述信息
    /// </summary>
    public class RobotRuleEntity : EaseTalkTreeNode
    {
        /// <summary>
        /// Because aliases share values, Id, IncludeId and GoodsID all equal Gids and compare
        /// equal; which alias name ToString returns for such a value is not defined.
        /// </summary>
        public enum ApplyToGoodsEnum { UnDefined, Gids, GoodsCatalogs, GoodsTitleKeywords,
            // The other names the robot code uses for the same four settings.
            Empty = UnDefined, NO = UnDefined,
            Id = Gids, IncludeId = Gids, GoodsID = Gids,
            Catalog = GoodsCatalogs, IncludeCatalog = GoodsCatalogs, GoodsCatalog = GoodsCatalogs,
            Key = GoodsTitleKeywords, IncludeTitle = GoodsTitleKeywords, GoodsKeyWords = GoodsTitleKeywords }


        /// <summary>
        /// 含义，语义
        /// </summary>
        private  string _meaning;
        [NotNull]
        public string Meaning
        {
            get { return _meaning; }
            set { SetValue(ref _meaning, value); }
        }

        private string _creator;

        public string Creator
        {
            get { return _creator; }
            set { SetValue(ref _creator, value); }
        }

     

        /// <summary>
        /// Holds a JSON string array, normally written by SetQuestionPatterns. Assigning this
        /// property directly does not clear _questionPatterns, so a list already cached by
        /// GetQuestionPatterns stays in use.
        /// </summary>
        private string _questionPatternsJson;
        [NotNull]
        public string QuestionPatternsJson
        {
            get { return _questionPatternsJson; }
            set { SetValue(ref _questionPatternsJson, value); }
        }



        private string _questionExceptPatternsJson;
        public string QuestionExceptPatternsJson
        {
            get { return _questionExceptPatternsJson; }
            set { SetValue(ref _questionExceptPatternsJson, value); }
        }

        private string _answerPatternsJson;
        [NotNull]
        public string AnswerPatternsJson
        {
            get { return _answerPatternsJson; }
            set { SetValue(ref _answerPatternsJson, value); }
        }

        private string _preAnswersJson;
        public string PreAnswersJson
        {
            get { return _preAnswersJson; }
            set { SetValue(ref _preAnswersJson, value); }
        }

        private ApplyToGoodsEnum _applyToGoodsType;

        public ApplyToGoodsEnum ApplyToGoodsType
        {
            get { return _applyToGoodsType; }
            set { SetValue(ref _applyToGoodsType, value); }
        }

        /// <summary>
        /// The backing field stores the comma-separated text that GetApplyToGoodsKeywords splits.
        /// </summary>
        private string _applyToGoodsKeywordsJson;
        public string ApplyToGoodsKeywordsCsv
        {
            get { return _applyToGoodsKeywordsJson; }
            set { SetValue(ref _applyToGoodsKeywordsJson, value); }
        }


        /// <summary>
        /// These caches are filled by the first Get call and reset to null by the matching Set
        /// method. Repeated reads return the same list instance, so a caller that edits it changes
        /// what later callers see.
        /// </summary>
        List<string> _questionPatterns ;
       
        List<string> _questionExceptPatterns;

        List<string> _answerPatterns;

        List<string> _preAnswers;

        public List<string> GetQuestionPatterns()
        {
            // A null or empty JSON returns null before the cache is consulted. Parsing "[]" or a
            // list of blanks gives null from RemoveEmptyItem, so the cache stays null and the JSON
            // is parsed again on every call.
            if (string.IsNullOrEmpty(QuestionPatternsJson))return null;
            if (_questionPatterns == null)
            {
                _questionPatterns = RemoveEmptyItem(JsonConvert.DeserializeObject<List<string>>(QuestionPatternsJson));
            }
            return _questionPatterns;
        }



        public void SetQuestionPatterns(List<string> slist)
        {
            // The cache is cleared first so the next GetQuestionPatterns parses the new JSON.
            // Normalizing before serializing means the stored JSON holds only converted, non-empty
            // texts: of three inputs where one converts to empty, two are stored.
            _questionPatterns = null;
            slist = NormalizeStringList(slist);
            QuestionPatternsJson = JsonConvert.SerializeObject(slist);
        }


        public List<string> GetQuestionExceptPatterns()
        {
            if (string.IsNullOrEmpty(QuestionExceptPatternsJson)) return null;
            if (_questionExceptPatterns == null)
            {
                // Same lazy scheme as the question patterns, with blank items removed and null for
                // an empty result.
                _questionExceptPatterns = RemoveEmptyItem( JsonConvert.DeserializeObject<List<string>>(QuestionExceptPatternsJson));
            }
            return _questionExceptPatterns;
        }




        public void SetQuestionExceptPatterns(List<string> slist)
        {
            _questionExceptPatterns = null;
            slist = NormalizeStringList(slist);
            QuestionExceptPatternsJson = JsonConvert.SerializeObject(slist);
        }



        /// <summary>
        /// Reads AnswerPatternsJson; blanks are dropped and an empty result is null, as with the
        /// question lists.
        /// </summary>
        public List<string> GetAnswers()
        {
            if (string.IsNullOrEmpty(AnswerPatternsJson)) return null;
            if (_answerPatterns == null)
            {
                _answerPatterns = RemoveEmptyItem( JsonConvert.DeserializeObject<List<string>>(AnswerPatternsJson));
            }
            return _answerPatterns;
        }


        public void SetAnswerPatterns(List<string> slist)
        {
            _answerPatterns = null;
            slist = NormalizeStringList(slist);
            AnswerPatternsJson = JsonConvert.SerializeObject(slist);
        }


        /// <summary>
        /// Not cached: each call splits the text on commas with empty entries removed and returns a
        /// new list.
        /// </summary>
        public List<string> GetApplyToGoodsKeywords()
        {
            if (string.IsNullOrEmpty(ApplyToGoodsKeywordsCsv)) return null;
            return new List<string>(ApplyToGoodsKeywordsCsv.xSplitByComma(System.StringSplitOptions.RemoveEmptyEntries));
        }

        public List<string> GetPreAnswers()
        {
            if (string.IsNullOrEmpty(PreAnswersJson)) return null;
            if (_preAnswers == null)
            {
                // Pre-answers skip RemoveEmptyItem, so a stored "[]" comes back as an empty list
                // rather than null.
                _preAnswers = JsonConvert.DeserializeObject<List<string>>(PreAnswersJson);
            }
            return _preAnswers;
        }


        List<string> RemoveEmptyItem(List<string> slist)
        {
            // Returns null, never an empty list, for null, empty or all-blank input, so callers of
            // the getters must handle null; for example, "", " " and "hi" reduce to just "hi".
            if (slist == null || slist.Count == 0) return null;
            List<string> re = new List<string>();
            foreach (string s in slist)
            {
                if (!s.xIsNullOrEmptyOrSpace())
                {
                    re.Add(s);
                }
            }
            if (re.Count == 0) re = null;
            return re;
        }

        public void SetPreAnswers(List<string> slist)
        {

            // Same order as the other setters: clear the cache, normalize, then store the JSON.
            _preAnswers = null;
            slist = NormalizeStringList(slist);
            PreAnswersJson = JsonConvert.SerializeObject(slist);

        }

        /// <summary>
        /// 规范化所有具有语义含义的文本：问题、异常问题、回答
        /// </summary>
        /// <param name="slist"></param>
        /// <returns></returns>
        public static List<string> NormalizeStringList(List<string> slist)
        {
            // Works on a copy, so the caller's list is left as it was; a null list makes the List
            // constructor throw ArgumentNullException. Each text is converted first, and any that
            // end up null or empty are removed afterwards.
            slist = new List<string>(slist).Select(x => NormalizeString(x)).ToList();
            slist = slist.Where(x => !string.IsNullOrEmpty(x)).ToList();
            return slist;
        }

        /// <summary>
        /// 规范化单个问答文本
        /// </summary>
        /// <param name="txt"></param>
        /// <returns></returns>
        public static string NormalizeString(string txt)
        {
            // Every Set method routes each text through here, so stored rule lists hold only the
            // Text of UniformedString.Convert.
            return UniformedString.Convert(txt).Text;
        }




    }
}
