// Stand-in for the filtering server that Program signals. Args: PORT USERS_FILE ("token user [static-ip]" lines).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace stubs
{
    class StubServer
    {
        static void Main(string[] args)
        {
            var users = File.ReadAllLines(args[1]).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Where(u => u.Length >= 2).ToDictionary(u => u[0]);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("StubServer, listening on 127.0.0.1:" + args[0] + ".");
            while (true)
            {
                var ctx = listener.GetContext();
                string signal = ctx.Request.QueryString["signal"];
                string ip = ctx.Request.RemoteEndPoint.Address.ToString();
                users.TryGetValue(ctx.Request.QueryString["token"] ?? "", out string[] user);
                string answer = user == null ? "LOGIN" : user.Length > 2 ? "STATIC" : "OK";
                Console.WriteLine("{0}, user = {1}, IP = {2}, answer = {3}", signal, user?[1], ip, answer);
                ctx.Response.OutputStream.Write(Encoding.ASCII.GetBytes(answer));
                ctx.Response.Close();
            }
        }
    }
}
