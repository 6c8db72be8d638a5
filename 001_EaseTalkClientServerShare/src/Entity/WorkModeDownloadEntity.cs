/*
 * Carries a ClientLicenseEntity plus a map from user name to DateTime named
 * OccupyQuotaUsersForExceed.
 */
using System;
using System.Collections.Generic;

namespace EaseTalkClientServerShare.Entity
{
    public class WorkModeDownloadEntity
    {
        public EaseTalkClientServerShare.Entity.Api.License.ClientLicenseEntity License;
        public Dictionary<string, DateTime> OccupyQuotaUsersForExceed ;
    }

 
}
