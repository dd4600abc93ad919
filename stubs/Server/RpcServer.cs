// Stand-in for the back-end server (an M database answering remote procedure calls), which is a
// host this project does not rebuild. It runs in the client's process: the broker library's
// stand-in (GalvoZa.BMXNet.RemoteSession) and the shell's RPC calls both reach RpcServer.Current.
// Each RPC that a job sends is answered by a method marked [Rpc("NAME")] in a part of this
// partial class, which computes the reply from the data file and the call's parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Stubs.Server
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class RpcAttribute : Attribute
    {
        public RpcAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public partial class RpcServer
    {
        private readonly Dictionary<string, MethodInfo> _handlers = new Dictionary<string, MethodInfo>();

        public RpcServer(DataFile data)
        {
            Data = data;
            foreach (var m in typeof(RpcServer).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                foreach (RpcAttribute a in m.GetCustomAttributes(typeof(RpcAttribute), false))
                    _handlers[a.Name] = m;
        }

        /// <summary>The server the stand-ins of the broker and the shell talk to.</summary>
        public static RpcServer Current { get; set; }

        /// <summary>Loads the data file and makes a server on it the current one.</summary>
        public static RpcServer Start(string dataFile)
        {
            Current = new RpcServer(DataFile.Load(dataFile));
            return Current;
        }

        public DataFile Data { get; private set; }

        /// <summary>Every call the server received, as "NAME^parameters", oldest first.</summary>
        public List<string> Log { get; } = new List<string>();

        /// <summary>
        /// A broker table request: "RPC NAME^parameters" answered with a DataTable. The handler gets
        /// the text after the first '^'.
        /// </summary>
        public DataTable Table(string command)
        {
            int caret = command.IndexOf('^');
            string name = caret < 0 ? command : command.Substring(0, caret);
            string parameters = caret < 0 ? "" : command.Substring(caret + 1);
            return (DataTable)Invoke(name, parameters, parameters);
        }

        /// <summary>
        /// A shell RPC call: the RPC's name and its parameters (strings, numbers, or lists of them),
        /// answered with the lines of the reply.
        /// </summary>
        public List<string> Call(string rpc, params object[] args)
        {
            args = args ?? new object[0];
            return (List<string>)Invoke(rpc, args, string.Join("^", args.Select(Describe)));
        }

        private object Invoke(string name, object parameters, string logged)
        {
            lock (this)
            {
                Log.Add(name + "^" + logged);
                MethodInfo handler;
                if (!_handlers.TryGetValue(name, out handler))
                    throw new Exception("RPC Call Failed: Remote procedure '" + name + "' doesn't exist on the server.");
                try
                {
                    return handler.Invoke(this, new[] { parameters });
                }
                catch (TargetInvocationException e)
                {
                    throw new Exception("RPC Call Failed: " + name + ": " + e.InnerException.Message, e.InnerException);
                }
            }
        }

        private static string Describe(object arg)
        {
            var list = arg as System.Collections.IEnumerable;
            if (arg is string || list == null) return Convert.ToString(arg);
            return "(" + string.Join(",", list.Cast<object>().Select(Describe)) + ")";
        }

        /// <summary>A table with the named string columns and the given rows.</summary>
        public static DataTable MakeTable(string[] columns, IEnumerable<object[]> rows)
        {
            var t = new DataTable();
            foreach (var c in columns) t.Columns.Add(c);
            foreach (var r in rows) t.Rows.Add(r);
            return t;
        }
    }
}
