// Stand-in for the sign-in services (see Provider.cs): runs the provider on its own,
// "OAuth2Provider.exe <port> <login>:<password>...", until its standard input ends.
using System;
using System.Linq;

namespace OAuth2Provider
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var users = args.Skip(1).Select(a => a.Split(new[] { ':' }, 2)).ToDictionary(a => a[0], a => a[1]);
            using (var provider = new Provider(int.Parse(args[0]), users))
            {
                Console.WriteLine(provider.Url);
                while (Console.ReadLine() != null)
                {
                }
            }
        }
    }
}
