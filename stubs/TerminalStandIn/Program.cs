// Stand-in for the terminal device: starts one terminal per name against the device server at host:port.
using System;
using System.Collections.Generic;
using System.Linq;
using ObdaLor.Api.Definition;
using ObdaLor.Api.Models;

namespace TerminalStandIn
{
    public static class Program
    {
        /// <summary>
        /// Usage: TerminalStandIn host port name [name...]. Each input line "auth name code [userId]"
        /// sends a remote authentication request; an empty line or the end of input stops.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 3 || !int.TryParse(args[1], out var port))
            {
                Console.WriteLine("Usage: TerminalStandIn host port name [name...]");
                return 1;
            }
            var terminals = new List<Terminal>();
            foreach (var name in args.Skip(2))
            {
                var terminal = new Terminal(name, args[0], port);
                terminal.Handled += (t, what) => Console.WriteLine("{0}: {1}", t.Name, what);
                terminal.Start();
                terminals.Add(terminal);
                Console.WriteLine("{0}: connected to {1}:{2}", name, args[0], port);
            }
            string line;
            while (!string.IsNullOrEmpty(line = Console.ReadLine()))
            {
                var words = line.Split(' ');
                var terminal = terminals.FirstOrDefault(t => words.Length >= 3 && words[0] == "auth" && t.Name == words[1]);
                if (terminal == null || !Enum.TryParse(words[2], true, out RemoteAuthenticationCodes code))
                {
                    Console.WriteLine("Unknown: {0}", line);
                    continue;
                }
                var userId = words.Length > 3 ? long.Parse(words[3]) : 0;
                terminal.RequestAuthentication(code, code == RemoteAuthenticationCodes.UserInformation ? (object)new UserIdModel(userId) : new RemoteAuthRequestContainer(userId, null, null, null, null));
            }
            terminals.ForEach(t => t.Dispose());
            return 0;
        }
    }
}
