/*
 * Stand-in for the agent's management server: listens on http://127.0.0.1:<port>/ (8085 unless a
 * port is given), prints each request it receives and answers 200.
 */
using System;
using System.IO;
using System.Net;

namespace ManagerServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            var port = args.Length > 0 ? args[0] : "8085";
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Manager stand-in listening on http://127.0.0.1:" + port + "/");
            while (true)
            {
                var context = listener.GetContext();
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    Console.WriteLine("{0} {1} {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, reader.ReadToEnd());
                }
                context.Response.StatusCode = 200;
                context.Response.Close();
            }
        }
    }
}
