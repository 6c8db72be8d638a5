/*
 * Buyer notes are looked up, searched, added, updated and deleted through DbHelper, and favorite
 * notes are read from it. Most methods first turn a seller nick into a storage account with
 * GetAccount, but GetFavorite uses the account it is given as is. GetNoteInfo builds on
 * GetBuyerNoteByBuyerNick, ordering every recorder's notes for a buyer by ModifyTick, newest
 * first, and then choosing one. Add and Update stamp RecordTime with BatTime.Now, and SearchNotes
 * filters on that field.
 */
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity.BuyerNote;
using ErenLib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using static EaseTalk.Common.EntityHelper;
using static EaseTalk.Common.DbHelper;

namespace EaseTalk.AssistWindow.Widget.Bottom.BuyerNote {
    class BuyerNoteHelper {

			/// <summary>
			/// Returns null when the buyer has no notes. For example, with a note by another
			/// recorder at tick 5 and one by the seller at tick 3, the seller's note is chosen when
			/// the preference is on, and the other recorder's note is chosen when it is off.
			/// </summary>
			public static BuyerNoteEntity GetNoteInfo(string tb,string seller) {
            BuyerNoteEntity entity = null;
            var qnList = GetBuyerNoteByBuyerNick(tb, seller);
            // After this descending sort, First() gives the most recently modified note.
            qnList = qnList.OrderByDescending(x => x.ModifyTick).ToList();
            if (!qnList.xIsNullOrEmpty()) {
                if (Params.BuyerNote.GetIsFirstUseUserNick(seller)) { // 优先使用当前卖家记录的备注
                    // If the seller recorded several notes, the sort makes this the newest of
                    // them.
                    entity = qnList.FirstOrDefault(x => x.Recorder == seller);
                    if (entity == null) {
                        entity = qnList.First();
                    }
                } else {            // 无优先级，EntityBase.ModifyTick
                    entity = qnList.First();
                }
            }

            return entity;
        }



		/// <summary>
		/// dateFrom is inclusive and dateTo is exclusive, so a range from day D to D plus one day
		/// covers exactly day D. A null bound or an empty condition turns that test off, and the
		/// nick conditions match substrings with string.Contains.
		/// </summary>
		internal static List<BuyerNoteEntity> SearchNotes(DateTime? dateFrom, DateTime? dateTo, string sellerCond, string buyerCond, string seller) {
			string account = GetAccount(seller);
            return DbHelper.GetEntitiesWithFilter<BuyerNoteEntity>(account, (x) => {
                var dt = x.RecordTime;
                return (dateFrom == null || dt >= dateFrom) &&
                (dateTo == null || dt < dateTo) &&
                (string.IsNullOrEmpty(sellerCond) || x.Recorder.Contains(sellerCond)) &&
                (string.IsNullOrEmpty(buyerCond) || x.BuyerMainNick.Contains(buyerCond));
            });
        }

        /// <summary>
        /// 获取买家备注
        /// </summary>
        /// <param name="buyerMain"></param>
        /// <returns></returns>
        internal static List<BuyerNoteEntity> GetBuyerNoteByMainBuyerName(string buyerMain, string seller) {
            string account = GetAccount(seller);
            // Matches both recorder and buyer, while GetBuyerNoteByBuyerNick returns the buyer's
            // notes from every recorder.
            var list = DbHelper.GetEntitiesWithFilter<BuyerNoteEntity>(account, x => x.Recorder == seller && x.BuyerMainNick == buyerMain);
            return list;
        }
        internal static List<BuyerNoteEntity> GetAllNote(string account) {
            return DbHelper.GetEntitiesWithFilter<BuyerNoteEntity>(GetAccount(account));
            
        }
        /// <summary>
        /// Scores 3 when the recorder is the same nick. Another recorder in the same shop scores 2
        /// for the main account and 1 otherwise, and any other recorder scores 0.
        /// </summary>
        static int getRecordPriotiry(BuyerNoteEntity entity,string nick) {
            int score = 0;
            if (entity.Recorder == nick) {
                score = 3;
            } else if (TbNickHelper.IsSameShopAccount(entity.Recorder, nick)) 
            {
                score = TbNickHelper.IsMainAccount(entity.Recorder) ? 2 : 1;
            }
            return score;
        }



        public BuyerNoteHelper() {

        }
        internal static void Favorite(FavoriteNoteEntity x) {
            x.IsDeleted = true;
            DbHelper.SaveEntity(x);
        }

        public static List<BuyerNoteEntity> GetBuyerNoteByBuyerNick(string buyerNick,string seller) {
            string account = GetAccount(seller);
            List<BuyerNoteEntity> list = DbHelper.GetEntitiesWithFilter<BuyerNoteEntity>(account, x => (x.BuyerMainNick == buyerNick));
            return list;
        }

        public static string GetAccount(string seller) {
            return EaseTalk.Common.Account.AccountHelper.GetAccount(seller);
        }
        /// <summary>
        /// Soft delete: the entity is saved again with IsDeleted set, not passed to DeleteEntities.
        /// </summary>
        internal static void Delete(BuyerNoteEntity x) {
            x.IsDeleted = true;
            DbHelper.SaveEntity(x);
        }

        public static List<FavoriteNoteEntity> GetFavorite(string account) {
            return DbHelper.GetEntitiesWithFilter<FavoriteNoteEntity>(account);
        }


        /// <summary>
        /// A null or empty list does nothing. Every flag is set before the array goes to
        /// DeleteEntities.
        /// </summary>
        internal static void Delete(List<BuyerNoteEntity> lst) {
            if (!lst.xIsNullOrEmpty()) {
                foreach (var x in lst) {
                    x.IsDeleted = true;
                }
                DbHelper.DeleteEntities(lst.ToArray());
            }
        }

        /// <summary>
        /// The account comes from the recorder's nick, and a null note is stored as an empty
        /// string.
        /// </summary>
        internal static BuyerNoteEntity Add(string buyerMainNick,string buyerRecorder,string note) {
            var account = GetAccount(buyerRecorder);
            BuyerNoteEntity entity = Create<BuyerNoteEntity>(account);
            entity.BuyerMainNick = buyerMainNick;
            entity.Recorder = buyerRecorder;
            entity.Note = note ?? "";
            entity.RecordTime = BatTime.Now;
            DbHelper.SaveEntity(entity);
            return entity;
        }

        /// <summary>
        /// Refreshing RecordTime makes SearchNotes' date range match the latest edit, not the
        /// original creation.
        /// </summary>
        public static void Update(string note, BuyerNoteEntity buyerEntity) {
            buyerEntity.Note = note;
            buyerEntity.RecordTime = BatTime.Now;
            DbHelper.SaveEntity(buyerEntity);


        }
    }
}
