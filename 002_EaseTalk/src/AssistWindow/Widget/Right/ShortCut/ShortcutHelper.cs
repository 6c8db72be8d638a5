using System;
using System.Linq;
using EaseTalk.Common;
using EaseTalkClientServerShare.Entity;
using ErenLib;
using ErenLib.Db.Sqlite;
using ErenLib.Extensions;

namespace EaseTalk.AssistWindow.Widget.Right.ShortCut
{
    partial class ShortcutHelper
    {
        private const string UniformDoneKey = "ShortcutHelper.HadUniformShortcutCode";

        /// <summary>
        /// Once per install, in the background: rewrites every stored shortcut code into its
        /// uniform form (lower case, half-width, trimmed), so code searches find them.
        /// </summary>
        public static void UniformShortcutCodeOnceAsync()
        {
            if (PersistentParams.GetParam(UniformDoneKey, false)) return;
            TaskEx.Run(() =>
            {
                var list = DbHelper.GetAllRecord<ShortcutEntity>((string)null, s => !string.IsNullOrEmpty(s.Code) && s.Code != ShortcutEntity.GetUniformCode(s.Code));
                list.ForEach(s => s.Code = ShortcutEntity.GetUniformCode(s.Code));
                DbHelper.SaveRecords(list.ToArray<EaseTalkEntityBase>());
                PersistentParams.TrySaveParam(UniformDoneKey, true);
            });
        }

        /// <summary>
        /// Uploads the images of the stored shortcuts that the server does not have (as
        /// GoodsKnowledgeManager does for the goods knowledge). One failing entry stops the
        /// uploads that follow it; the error is logged, not rethrown.
        /// </summary>
        public static void UploadImageIfServerHaveNot()
        {
            try
            {
                foreach (ShortcutEntity item in DbHelper.Select<ShortcutEntity>(false))
                {
                    if (!string.IsNullOrEmpty(item.ImageName))
                    {
                        ShortcutImageHelper.UploadImageIfServerHaveNot(item.ImageName);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }
    }
}
