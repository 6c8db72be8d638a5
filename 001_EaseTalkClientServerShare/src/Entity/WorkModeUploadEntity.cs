/*
 * Request naming a nick, a WorkModeEnum value and the action to apply.
 */
using System;

namespace EaseTalkClientServerShare.Entity
{
    public class WorkModeUploadEntity
    {
        public string Nick;
        public WorkModeEnum WorkMode;
        public WorkModeUploadActionEnum Action;
    }

   
}
