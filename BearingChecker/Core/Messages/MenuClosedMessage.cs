/*
 * A messenger message that carries nothing but its sender.
 */
using MvvmCross.Plugins.Messenger;

namespace BearingChecker.Core.Messages
{
    public class MenuClosedMessage : MvxMessage
    {
        public MenuClosedMessage(object pSender) : base(pSender)
        {
        }
    }
}
