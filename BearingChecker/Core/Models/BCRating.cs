using static BearingChecker.Core.WlsCore.Measurement;

namespace BearingChecker.Core.Models
{
    /// <summary>
    /// One rating of the last record, None before any record.
    /// </summary>
    public class BCRating
    {
        public BCRating(string pTitle, AlarmState pState)
        {
            Title = pTitle;
            State = pState;
        }

        public string Title { get; }
        public AlarmState State { get; }
    }
}
