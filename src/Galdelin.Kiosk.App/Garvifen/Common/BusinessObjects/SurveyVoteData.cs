/*
 * Holds one survey answer submitted from a kiosk: question and answer ids, answer text, user,
 * creation time, and two Guid values kept as plain strings.
 */
using System;

namespace Garvifen.Common.BusinessObjects
{
    public class SurveyVoteData
    {
        /// <summary>
        /// Направляется с киоска, для идентификации ответов между процедурами
        /// </summary>
        public string SurveyAnswerGuid { get; set; }

        public int SurveyQuestionId { get; set; }

        public int SurveyAnswerId { get; set; }

        public string AnswerData { get; set; }

        public int UserId { get; set; }

        public string AnswerGuid { get; set; }

        public DateTime CreateDate { get; set; }
    }
}
