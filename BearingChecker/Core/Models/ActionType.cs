/*
 * ActionType tells whether an action is none or a screenshot.
 */
using MvvmCross.Platform;
using BearingChecker.Core.WlsCore;
using WlsProtocol;
using static BearingChecker.Core.WlsCore.Measurement;

namespace BearingChecker.Core.Models
{
    public enum ActionType
    {
        None,
        Screenshot
    }
}
