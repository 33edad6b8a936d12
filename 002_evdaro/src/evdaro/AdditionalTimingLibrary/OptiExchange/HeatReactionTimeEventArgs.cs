/*
 * Carries the outcome of one reaction-times message: OptiXmlSockets sets Reactiontimes when
 * parsing succeeds and Exception when it fails, so each event it raises fills only one of the two.
 */
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using OptiCx.Exchange.Xml;
using System;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class HeatReactionTimeEventArgs : EventArgs
    {
        OptiCx.Exchange.Xml.HeatReactiontimes reactiontimes;
        Exception exception;

        /// <summary>
        /// Holds reaction times if any.
        /// </summary>
        public OptiCx.Exchange.Xml.HeatReactiontimes Reactiontimes { get => reactiontimes; set => reactiontimes = value; }

        public Exception Exception { get => exception; set => exception = value; }
    }
}
