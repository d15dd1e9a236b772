// Stand-in for the game's server (not the real one): answers the game's login and ad reports at
// http://127.0.0.1:PORT/casualgame with the messages of src/CasualGame.proto.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Google.Protobuf;
using meldario;

namespace GameServer
{
    public class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly HashSet<string> tokens = new HashSet<string>();

        public Server(int port)
        {
            listener.Prefixes.Add($"http://127.0.0.1:{port}/casualgame/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 7770;
            using var server = new Server(port);
            Console.WriteLine($"game server stand-in on http://127.0.0.1:{port}/casualgame");
            Thread.Sleep(Timeout.Infinite);
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                using var response = context.Response;
                try
                {
                    var answer = Answer(C2S_Cmd_Http.Parser.ParseFrom(context.Request.InputStream)).ToByteArray();
                    response.ContentType = "application/x-protobuf";
                    response.OutputStream.Write(answer, 0, answer.Length);
                }
                catch (InvalidProtocolBufferException e)
                {
                    Console.WriteLine("bad request: " + e.Message);
                    response.StatusCode = 400;
                }
            }
        }

        S2C_Cmd_Http Answer(C2S_Cmd_Http request)
        {
            switch (request.Type)
            {
                case RequestType.Login:
                    var login = C2S_Login.Parser.ParseFrom(request.Data);
                    if (login.Account == "")
                    {
                        return new S2C_Cmd_Http { Cmd = ResultCode.NoAccount };
                    }
                    var token = Guid.NewGuid().ToString("N");
                    lock (tokens) tokens.Add(token);
                    Console.WriteLine($"login {login.Account} ({login.PlatformType}): token {token}");
                    return new S2C_Cmd_Http { Cmd = ResultCode.Ok, Data = new S2C_Login { Token = token }.ToByteString() };
                case RequestType.AdState:
                    bool known;
                    lock (tokens) known = tokens.Contains(request.Token);
                    if (!known)
                    {
                        return new S2C_Cmd_Http { Cmd = ResultCode.InvalidToken };
                    }
                    var ad = C2S_AD.Parser.ParseFrom(request.Data);
                    Console.WriteLine($"ad {ad.StateType} from {request.Token}: channel {ad.Channel}, type {ad.Type}, time {ad.Time}, interval {ad.Interval}");
                    return new S2C_Cmd_Http { Cmd = ResultCode.Ok };
                default:
                    return new S2C_Cmd_Http { Cmd = ResultCode.UnknownRequest };
            }
        }

        public void Dispose() => listener.Close();
    }
}
