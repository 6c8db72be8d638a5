/*
 * Converts QasV2 question-answer sets to and from QuestionAnswersEntity rows whose Json field
 * holds the object serialized with its type name. ReadFromDb loads and deserializes every row of
 * an account, and CreatePb builds a row from an object.
 */
using EaseTalk.Common;
using ErenLib.Extensions;
using EaseTalkClientServerShare.Entity;
using ErenLib;
using System;
using System.Collections.Generic;

namespace EaseTalk.Robot.Rule.QaCiteTableV2
{
    static class QasV2EntityHelper
    {
        /// <summary>
        /// Returns the deserialized object with no null check, unlike ReadFromDb.
        /// </summary>
        public static QasV2 ToObj(this QuestionAnswersEntity x)
        {
            var obj = Util.DeserializeWithTypeName<QasV2>(x.Json);
            return obj;
        }

        /// <summary>
        /// When dict is given, each object is mapped to the row it came from; an equal key
        /// overwrites the earlier entry.
        /// </summary>
        public static List<QasV2> ReadFromDb(string dbAccount, Dictionary<QasV2, QuestionAnswersEntity> dict = null)
        {
            List<QasV2> all = new List<QasV2>();
            try
            {
                List<QuestionAnswersEntity> errorEntities = new List<QuestionAnswersEntity>();
                List<QuestionAnswersEntity> qas = DbHelper.GetAll<QuestionAnswersEntity>(dbAccount, null, true);
                foreach (var c in qas)
                {
                    var obj = Util.DeserializeWithTypeName<QasV2>(c.Json);
                    if (obj != null)
                    {
                        all.Add(obj);
                        if (dict != null)
                        {
                            dict[obj] = c;
                        }
                    }
                    else
                    {
                        // Rows whose Json does not deserialize are collected and passed together
                        // to DbHelper.CallUnificationOperation after the loop.
                        errorEntities.Add(c);
                    }
                }

                if (!errorEntities.xIsNullOrEmpty())
                {

                    DbHelper.CallUnificationOperation(errorEntities, dbAccount);
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged, and the objects read before it are still returned,
                // so the list can be partial or empty.
                ErenLib.Log.Exception(ex);
            }
            return all;
        }


        /// <summary>
        /// Same as CreatePb, without extension syntax.
        /// </summary>
        public static QuestionAnswersEntity Convert2Entity(QasV2 a, string dbAccount) => CreatePb(a, dbAccount);

        /// <summary>
        /// Creates a new entity for dbAccount; Json is the only field set here.
        /// </summary>
        public static QuestionAnswersEntity CreatePb(this QasV2 a, string dbAccount)
        {
            string json = Util.SerializeWithTypeName(a);
            var ent = EntityHelper.Create<QuestionAnswersEntity>(dbAccount);
            ent.Json = json;
            return ent;
        }
    }
}
