// Stand-in for the absent site-hosting service used by the client in 002_BELRATO:
// the command line. Seeds accounts, sites and IMS tokens, starts serving, prints the URL and waits to be killed.
using System;
using System.Threading;

namespace BcServer
{
    public static class Program
    {
        const string Usage = "usage: BcServer [--port N] [--user NAME:PASS]... [--site USER:NAME[:STATUS]]... "
            + "[--ims-token TOKEN:USER]... [--unverified-ims-token TOKEN:USER]... [--token-lifetime SECONDS]";

        public static int Main(string[] args)
        {
            int port = 0;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string option = args[i];
                    if (Array.IndexOf(new[] { "--port", "--user", "--site", "--ims-token", "--unverified-ims-token", "--token-lifetime" }, option) < 0)
                        throw new ArgumentException("unknown option " + option);
                    if (i + 1 >= args.Length)
                        throw new ArgumentException(option + " needs a value");
                    string value = args[++i];
                    string[] parts = value.Split(new[] { ':' }, 3);
                    switch (option)
                    {
                        case "--port":
                            port = int.Parse(value);
                            break;
                        case "--user":
                            if (parts.Length < 2) throw new ArgumentException("--user NAME:PASS");
                            BcServerHost.AddAccount(parts[0], value.Substring(parts[0].Length + 1));
                            break;
                        case "--site":
                            if (parts.Length < 2) throw new ArgumentException("--site USER:NAME[:STATUS]");
                            BcServerHost.AddSite(parts[0], parts[1], parts.Length > 2 ? uint.Parse(parts[2]) : 1);
                            break;
                        case "--ims-token":
                            int colon = value.IndexOf(':');
                            string user = colon < 0 || colon == value.Length - 1 ? null : value.Substring(colon + 1);
                            BcServerHost.AddImsToken(colon < 0 ? value : value.Substring(0, colon), user);
                            break;
                        case "--unverified-ims-token":
                            if (parts.Length < 2) throw new ArgumentException("--unverified-ims-token TOKEN:USER");
                            BcServerHost.AddUnverifiedImsToken(parts[0], value.Substring(parts[0].Length + 1));
                            break;
                        case "--token-lifetime":
                            BcServerHost.tokenLifetime = TimeSpan.FromSeconds(double.Parse(value, System.Globalization.CultureInfo.InvariantCulture));
                            break;
                    }
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
            {
                Console.Error.WriteLine("BcServer: " + e.Message);
                Console.Error.WriteLine(Usage);
                return 2;
            }
            Console.WriteLine("BC server listening on " + BcServerHost.Start(port));
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
