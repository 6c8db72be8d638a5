/*
 * Holds an answer text and an image name; Clone returns a shallow MemberwiseClone copy of both
 * fields.
 */
using ErenLib.Extensions;



namespace EaseTalkClientServerShare.Entity
{
    /// <summary>
    /// 带图的回想 - 实体，用于统一图文风格
    /// </summary>
    public class AnswerWithImage
    {
        public string Answer;
        public string ImageName;

        public AnswerWithImage Clone()
        {
            return MemberwiseClone() as AnswerWithImage;
        }
    }



}
