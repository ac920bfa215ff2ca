/*
 * Read-only survey downloads of questions, profiles and profile questions, each returned as a
 * sequence; cancellation tokens are optional, so callers may omit them.
 */
using Garvifen.BusinessObjects.Survey;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Integration.Api
{
    public interface ISurveyApiClient
    {
        Task<IEnumerable<SurveyQuestion>> GetQuestionsAsync(CancellationToken token = default);
        Task<IEnumerable<SurveyProfiles>> GetProfilesAsync(CancellationToken token = default);
        Task<IEnumerable<SurveyProfileQuestion>> GetProfileQuestionsAsync(CancellationToken token = default);
    }
}
