using System;
using System.Net;
using System.Net.Sockets;
using DranoZo.Services;
using Xunit;

namespace DranoZo.Tests
{
    public class SignInTests
    {
        [Fact]
        public void SignInThroughRestServiceReturnsTheSeededDriverAndRefusesAWrongPassword()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using var server = DranoZoServer.Program.Start(url);
            Environment.SetEnvironmentVariable("DRANOZO_SERVER_URL", server.Url);

            var ok = RestService.Instance.LoginAsync(new { Email = "driver@dranozo.test", Password = "Passw0rd!" }).Result;
            var refused = RestService.Instance.LoginAsync(new { Email = "driver@dranozo.test", Password = "wrong" }).Result;

            Assert.True(ok.Status);
            Assert.Equal("1", ok.Result.Id);
            Assert.False(string.IsNullOrEmpty(ok.Result.UserToken));
            Assert.False(refused.Status);
            Assert.NotEmpty(refused.Errors);
        }
    }
}
