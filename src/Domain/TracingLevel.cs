using System.Diagnostics;

namespace CloudConnector.Domain
{
    public class TracingLevel
    {
        public static readonly TracingLevel Information = new TracingLevel("Information", TraceEventType.Information);

        public static readonly TracingLevel Warning = new TracingLevel("Warning", TraceEventType.Warning);

        public static readonly TracingLevel Error = new TracingLevel("Error", TraceEventType.Error);

        private TracingLevel(string level, TraceEventType traceEventType)
        {
            Level = level;
            TraceEventType = traceEventType;
        }

        /// <summary>
        /// The switch value of a SourceSwitch that lets this level and all more severe ones pass.
        /// </summary>
        public string Level { get; private set; }

        public TraceEventType TraceEventType { get; private set; }

        public override string ToString()
        {
            return Level;
        }
    }
}
