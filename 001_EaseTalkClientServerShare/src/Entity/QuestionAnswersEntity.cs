/*
 * Synced entity whose whole content is one JSON string held in Json.
 */
using ErenLib;
using ErenLib.Extensions;
namespace EaseTalkClientServerShare.Entity
{
    public class QuestionAnswersEntity:EaseTalkEntityBase
    {
        public string Json { get; set; }
    }

    
}
