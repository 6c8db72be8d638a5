/*
 * Migrates each main seller's V2 robot rules to the V3 answer and pattern format once, guarded by
 * a flag stored under the seller's db account or main nick. When the flag is not set, it downloads
 * synced info, checks again, converts and saves the rules, sets the flag and uploads. Each
 * conversion fills a V3 field only when it is empty.
 */
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Common.Db;
using EaseTalkClientServerShare.Entity;
using ErenLib;
using ErenLib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EaseTalk.RobotV2
{
    class V2V3RuleConvert
    {
        internal static void ConvertAllV2RuleToV3IfNeed(DownloadShopInfo[] shopDatas)
        {
            // A null shopDatas gives a null list and nothing runs, and Distinct converts a seller
            // shared by several shops only once.
            var sellers = shopDatas?.Select(x => x.MainNick)?.Distinct()?.ToList();
            sellers?.ForEach(y => { ConvertAllV2RuleToV3IfNeed(y); });
        }
        #region ConvertAllV2RuleToV3
        static void ConvertAllV2RuleToV3IfNeed(string sellerMain)
        {
            // Exceptions are logged here, so one seller failing does not stop the loop over the
            // others.
            try
            {
                var dbAccount = AccountHelper.GetDbAccountBySeller(sellerMain);

                if (!HadConvertAllV2RuleToV3(sellerMain, dbAccount))
                {
                    DbSyner.DownloadInfo(false);

                    // Checked again after DownloadInfo, so a flag brought in by the download skips
                    // the conversion.
                    if (!HadConvertAllV2RuleToV3(sellerMain, dbAccount))
                    {
                        ConvertUpload(sellerMain, dbAccount);

                        // The flag is set only after ConvertUpload returns normally, so a failed
                        // save leaves it unset and the conversion runs again next time.
                        Params.Robot.SetHadConvertV2RuleToV3(dbAccount);
                        DbSyner.UploadInfo();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception(e, "规则");
            }
        }

        #region V2V3转换
        static void ConvertUpload(string sellerMain, string dbAccount)
        {
            var ents = RobotRuleEntityV2Ex.LoadEntity(dbAccount);

            if (!ents.xIsNullOrEmpty())
            {
                foreach (var ent in ents)
                {
                    ConvertRuleAnswersPatternsToV3(ent);
                }

                EaseTalkEntityBase[] tvFinal = ents.ToArray();
                EaseTalk.Common.DbHelper.Save(tvFinal);
            }
        }

        static void ConvertRuleAnswersPatternsToV3(RobotRuleEntityV2 ent)
        {
            // Each part is converted only when V2 data exists and V3 is still empty, so a rerun
            // never overwrites V3 data already present.
            if (!string.IsNullOrEmpty(ent.AnswersJson) && string.IsNullOrEmpty(ent.AnswersJsonV3))
            {
                ent.SetAnswersV3(GetV3Answers(ent));
            }
            if (!string.IsNullOrEmpty(ent.PatternsJson) && string.IsNullOrEmpty(ent.PatternsJsonV3))
            {
                ent.SetPatternsV3(GetV3Patterns(ent));
            }
        }

        static QuestionPattern[] GetV3Patterns(RobotRuleEntityV2 ent)
        {
            var patterns = ent.GetPatterns();
            List<QuestionPattern> ps = null;
            if (!patterns.xIsNullOrEmpty())
            {
                ps = new List<QuestionPattern>();
                foreach (var pattern in patterns)
                {
                    // Each V2 pattern becomes one QuestionPattern with that value as Keywords, so
                    // two patterns yield two entries.
                    ps.Add(new QuestionPattern { Keywords = pattern });
                }
            }
            return ps?.ToArray();
        }

        static List<AnswerWithImage> GetV3Answers(RobotRuleEntityV2 ent)
        {
            var answers = ent.GetAnswers();
            // Each V2 answer is wrapped as an AnswerWithImage with no image, and null answers
            // yield null.
            return answers?.ConvertAll(x => new AnswerWithImage { Answer = x });
        }
        #endregion

        static bool HadConvertAllV2RuleToV3(string sellerMain, string dbAccount)
        {
            // A flag under either the db account or the main nick counts as already converted.
            return Params.Robot.HadConvertV2RuleToV3(dbAccount) || Params.Robot.HadConvertV2RuleToV3(sellerMain);
        }
        #endregion
    }
}
