/*
 * Starts a GameServer.Server on a free loopback port, points a Game's host at it and checks the
 * token the network controller keeps after login and after ad reports.
 */
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// Port 0 lets the system pick a free port. The listener is stopped so the server can bind
        /// it.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void LoginAtStartKeepsTheToken()
        {
            int port = FreePort();
            using var server = new GameServer.Server(port);
            var game = new Game(0, $"http://127.0.0.1:{port}/casualgame");
            game.Run("wait 0.1");
            Assert.Equal(32, game.Scene.network.Token.Length);
        }

        [Fact]
        public void AdReportIsSentWithTheTokenAndAFailureLogsInAgain()
        {
            int port = FreePort();
            var server = new GameServer.Server(port);
            var game = new Game(0, $"http://127.0.0.1:{port}/casualgame");
            game.Run("wait 0.1");
            var network = game.Scene.network;
            var token = network.Token;
            game.Run("click NetworkController Ads Show 1 30 60", "wait 0.1");
            Assert.Equal(token, network.Token);

            // An unknown or empty token makes the report fail and a new login follow, giving a
            // fresh 32-character token.
            network.Token = "unknown";
            game.Run("click NetworkController Ads Click 1 30 60", "wait 0.1");
            Assert.NotEqual("unknown", network.Token);
            Assert.NotEqual(token, network.Token);
            Assert.Equal(32, network.Token.Length);

            network.Token = "";
            game.Run("click NetworkController Ads Close 1 30 60", "wait 0.1");
            Assert.Equal(32, network.Token.Length);

            // With the server disposed, the report and the login after it both fail, leaving the
            // token empty.
            server.Dispose();
            game.Run("click NetworkController Ads Reward 1 30 60", "wait 0.1");
            Assert.Equal("", network.Token);
        }
    }
}
