// Stand-in for the OPC server (not on this machine): loads the driver assembly, creates its
// IDriverFactory, sets Services, asks the generator for its Description, creates the driver, builds
// the element tree from a configuration file, prints every value the items hand on, performs the
// reads, writes, historical reads and historic subscriptions the file lists, and stops after the
// given time.
// Usage: OpcServerStandIn <configuration.xml> [seconds]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using InSAT.MasterOpc.Common;

namespace OpcServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: OpcServerStandIn <configuration.xml> [seconds]");
                return 1;
            }
            XmlDocument config = new XmlDocument();
            config.Load(args[0]);
            XmlElement root = config.DocumentElement;
            int seconds = args.Length > 1 ? int.Parse(args[1]) : int.Parse(Attr(root, "seconds") ?? "30");

            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, "Torleria.OPC.Generation8.dll"));
            Type factoryType = assembly.GetTypes().First(t => typeof(IDriverFactory).IsAssignableFrom(t) && !t.IsAbstract);
            IDriverFactory factory = (IDriverFactory)Activator.CreateInstance(factoryType, true);
            Services services = new Services();
            factory.Services = services;
            try
            {
                Console.WriteLine("Description: {0} characters", factory.CreateGenerator().Description.Length);
            }
            catch (Exception e)
            {
                Console.WriteLine("Description: {0}", e.Message);
            }

            IDriver driver = factory.CreateDriver();
            Dictionary<string, IDriverElement> elements = new Dictionary<string, IDriverElement>();
            foreach (XmlElement e in root.SelectNodes("Element"))
            {
                Build(driver, e, "", elements);
            }

            DateTime start = DateTime.Now;
            List<XmlElement> actions = root.ChildNodes.OfType<XmlElement>().Where(e => e.Name != "Element")
                .OrderBy(e => double.Parse(Attr(e, "at") ?? "0")).ToList();
            foreach (XmlElement action in actions)
            {
                TimeSpan wait = start.AddSeconds(double.Parse(Attr(action, "at") ?? "0")) - DateTime.Now;
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
                try
                {
                    Perform(action, elements);
                }
                catch (Exception e)
                {
                    Console.WriteLine("{0:HH:mm:ss.fff} refused {1} {2}: {3}", DateTime.Now, action.Name, Attr(action, "item"), e.Message);
                }
            }
            TimeSpan rest = start.AddSeconds(seconds) - DateTime.Now;
            if (rest > TimeSpan.Zero) Thread.Sleep(rest);
            (driver as IDisposable)?.Dispose();
            Console.WriteLine("Stopped after {0} s", seconds);
            return 0;
        }

        static string Attr(XmlElement e, string name) => e.HasAttribute(name) ? e.GetAttribute(name) : null;

        /// <summary>
        /// Adds the element with its properties to its parent, then its children. An element the
        /// driver refuses is reported and left out, with its children.
        /// </summary>
        public static void Build(IDriverElement parent, XmlElement e, string path, Dictionary<string, IDriverElement> elements)
        {
            string name = path + (path.Length > 0 ? "/" : "") + (Attr(e, "name") ?? Attr(e, "kind"));
            Options options = new Options(Attr(e, "kind"));
            string interval = Attr(e, "interval");
            if (interval != null) options.With("Interval", "TimeSpan", interval);
            foreach (XmlElement p in e.SelectNodes("Property"))
            {
                options.With(Attr(p, "name"), Attr(p, "type"), Attr(p, "value"));
            }
            IDriverElement element;
            try
            {
                element = parent.AddChild(options, new Callback(name, interval == null ? TimeSpan.Zero : TimeSpan.Parse(interval)));
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0:HH:mm:ss.fff} refused {1}: {2}", DateTime.Now, name, ex.Message);
                return;
            }
            elements[name] = element;
            foreach (XmlElement child in e.SelectNodes("Element"))
            {
                Build(element, child, name, elements);
            }
        }

        /// <summary>Read, Write (type and value), HistoryRead (start, end) or Advise (start) of the named item.</summary>
        public static Answer Perform(XmlElement action, Dictionary<string, IDriverElement> elements)
        {
            string item = Attr(action, "item");
            Answer answer = new Answer(action.Name + " " + item);
            if (!elements.TryGetValue(item, out IDriverElement element))
            {
                Console.WriteLine("No element {0}", item);
                return answer;
            }
            switch (action.Name)
            {
                case "Read":
                    ((IRuntimeElement)element).Read(answer);
                    break;
                case "Write":
                    ((IRuntimeElement)element).Write(new Options("").With("v", Attr(action, "type"), Attr(action, "value")).Values["v"], answer);
                    break;
                case "HistoryRead":
                    ((IHistoricRuntimeElement)element).Read(DateTime.Parse(Attr(action, "start")), DateTime.Parse(Attr(action, "end")), answer);
                    break;
                case "Advise":
                    ((IHistoricRuntimeElement)element).Advise(DateTime.Parse(Attr(action, "start")), answer);
                    break;
                default:
                    Console.WriteLine("Unknown action {0}", action.Name);
                    break;
            }
            return answer;
        }
    }
}
