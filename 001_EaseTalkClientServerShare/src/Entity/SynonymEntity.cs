/*
 * Synonym stored as a tree node with a meaning, content text and a type. Two strings derived from
 * Meaning, the S_-prefixed semantic and the brace-wrapped form, are built on first request and
 * cached. The Meaning setter clears both caches so they track later changes.
 */
using System;
using System.Linq;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Db.Sqlite;

namespace EaseTalkClientServerShare.Entity
{
    public class SynonymEntity : EaseTalkTreeNode
    {
        /// <summary>
        /// Prefix used by GetSemantic; a Meaning of "price" gives "S_price".
        /// </summary>
        public const string SynonymSemanticInitial = "S_";

        string _meaning;

        [NotNull]
        public string Meaning
        {
            get { return _meaning; }
            set
            {
                // Both caches are cleared on every assignment, even when the value is unchanged,
                // before SetValue stores it.
                _semantic = null;
                _meaningWithBrace = null;
                SetValue(ref _meaning, value);
            }
        }

        string _content;
        [NotNull]
        public string Content
        {
            get { return _content; }
            set { SetValue(ref _content, value); }
        }

         /// <summary>
         /// Members are numbered by position from UserDefine as 0, so inserting a member shifts the
         /// number of every later one.
         /// </summary>
         public enum SynonymTypeEnum {UserDefine,SoftDefine,WildCard,Selector,Var,Function,Meaning,QuestionSynonym,NomalSynonym,Wildcards,ExcludedWord,Pronunciation,Regex_Separator,Regex,NormalMapping}

         private SynonymTypeEnum _synonymType;

         public SynonymTypeEnum SynonymType
         {
             get { return _synonymType; }
             set { SetValue(ref _synonymType, value); }
         }

        string _semantic = null;

        /// <summary>
        /// 将此同义词作为语义网络中的一个节点时的语义，如果不使用语义网络则不能包含其它任何其它内容
        /// </summary>
        /// <returns></returns>
        public string GetSemantic()
        {
            if (_semantic == null)
            {
                // A null Meaning gives just the prefix, because C# string concatenation treats
                // null as empty.
                _semantic = SynonymSemanticInitial + this.Meaning;
            }
            return _semantic;
        }

        public bool Equals(SynonymEntity obj)
        {
            // This overload takes SynonymEntity, so calls made through object use the inherited
            // Equals instead. It compares id, Meaning and Content; SynonymType is not compared.
            return obj != null && obj.EntityId == this.EntityId && obj.Meaning == this.Meaning && obj.Content == this.Content;
        }



        /// <summary>
        /// 是否是元同义词
        /// </summary>
        /// <returns></returns>
        public bool IsMetaSynonym()
        {
            // Function, Selector, Var and WildCard count as meta; Wildcards, the plural member, is
            // separate and does not.
            return SynonymType == SynonymTypeEnum.Function || SynonymType == SynonymTypeEnum.Selector || SynonymType == SynonymTypeEnum.Var || SynonymType == SynonymTypeEnum.WildCard;
        }

        public bool IsContentContainsTheSynonym(SynonymEntity entity)
        {
            // Ordinal substring test for the other entity's {Meaning}: Content "{color} shirt"
            // contains the synonym whose Meaning is "color". A null Content or a null argument
            // throws.
            return this.Content.Contains(entity.GetMeaningWithBrace());
        }

        string _meaningWithBrace = null;
        /// <summary>
        /// 返回类似{Meaning}的字符串
        /// </summary>
        /// <returns></returns>
        public string GetMeaningWithBrace()
        {
            if (_meaningWithBrace == null)
            {
                _meaningWithBrace = "{" + this.Meaning + "}";
            }
            return _meaningWithBrace;
        }

    }
}
