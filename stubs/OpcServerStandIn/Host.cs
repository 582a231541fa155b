// Stand-in for the OPC server (not on this machine), doing with the driver what the server does:
// the host side of the SDK interfaces (services with a printing logger, element options and
// properties, item callbacks, read/write/history answers).
using System;
using System.Collections.Generic;
using System.Globalization;
using InSAT.MasterOpc.Common;
using InSAT.OPC;

namespace OpcServerStandIn
{
    public class Logger : ILogger
    {
        public readonly List<string> Messages = new List<string>();
        public bool Print = true;

        public void AddMessage(string message)
        {
            lock (Messages) Messages.Add(message);
            if (Print) Console.WriteLine("{0:HH:mm:ss.fff} log   {1}", DateTime.Now, message);
        }

        public void AddFrame(byte[] frame, FrameKind kind, string text)
        {
            if (Print) Console.WriteLine("{0:HH:mm:ss.fff} frame {1} {2}: {3}", DateTime.Now, kind, text, BitConverter.ToString(frame));
        }
    }

    public class Services : IServices
    {
        public Logger Log = new Logger();
        public ILogger Logger => Log;
    }

    public class Property : IProperty
    {
        public Property(object value) { Value = value; }
        public object Value { get; }
    }

    public class Options : IElementOptions, IProperties
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public Options(string kind) { Kind = kind; }
        public string Kind { get; }
        public IProperties Properties => this;
        public IProperty Find(string name) => Values.TryGetValue(name, out object v) ? new Property(v) : null;

        /// <summary>A property from its type name (System.String, Int32, Boolean, Double, TimeSpan) and text.</summary>
        public Options With(string name, string type, string text)
        {
            switch (type ?? "String")
            {
                case "String": Values[name] = text; break;
                case "TimeSpan": Values[name] = TimeSpan.Parse(text, CultureInfo.InvariantCulture); break;
                default: Values[name] = Convert.ChangeType(text, Type.GetType("System." + type), CultureInfo.InvariantCulture); break;
            }
            return this;
        }
    }

    /// <summary>An item's callback: keeps and prints every value the item hands on.</summary>
    public class Callback : IItemCallback
    {
        public readonly string Path;
        public readonly List<OpcValue> Values = new List<OpcValue>();
        public bool Print = true;

        public Callback(string path, TimeSpan period) { Path = path; SubscribePeriod = period; }
        public TimeSpan SubscribePeriod { get; }

        public OpcValue Last { get { lock (Values) return Values.Count > 0 ? Values[Values.Count - 1] : null; } }

        public void OnData(OpcValue value)
        {
            lock (Values) Values.Add(value);
            if (Print) Console.WriteLine("{0:HH:mm:ss.fff} data  {1} = {2} ({3})", DateTime.Now, Path, Show(value.Value), value.Quality);
        }

        public static string Show(object value) => value is DateTime d ? d.ToString("s") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>The answer to one read, write or historical read; Done is set once it is complete.</summary>
    public class Answer : IReadAnswer, IWriteAnswer, IHistorianReadAnswer, IHistoricAdviseAnswer
    {
        public readonly string What;
        public readonly List<OpcValue> Values = new List<OpcValue>();
        public int? Result;
        public readonly System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);

        public Answer(string what) { What = what; }

        public void OnRead(OpcValue value) { Values.Add(value); Result = 0; Report(); }
        public void OnRead(int hresult) { Result = hresult; Report(); }
        public void OnWrite(int hresult) { Result = hresult; Report(); }
        public void OnRead(OpcValue[] values) { OnRead(values, false); }

        public void OnRead(OpcValue[] values, bool moreFollows)
        {
            Values.AddRange(values);
            Result = 0;
            Console.WriteLine("{0:HH:mm:ss.fff} answer {1}: {2} values{3}", DateTime.Now, What, values.Length, moreFollows ? ", more follow" : "");
            foreach (OpcValue v in values) Console.WriteLine("        {0:s} {1} ({2})", v.Time.ToLocalTime(), Callback.Show(v.Value), v.Quality);
            if (!moreFollows) Done.Set();
        }

        private void Report()
        {
            string text = Values.Count > 0 ? string.Format("{0} ({1})", Callback.Show(Values[Values.Count - 1].Value), Values[Values.Count - 1].Quality) : string.Format("0x{0:X8}", Result);
            Console.WriteLine("{0:HH:mm:ss.fff} answer {1}: {2}", DateTime.Now, What, text);
            Done.Set();
        }
    }
}
