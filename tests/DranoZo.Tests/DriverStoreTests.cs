using System;
using System.IO;
using DranoZo.Database;
using DranoZo.Models;
using Xunit;

namespace DranoZo.Tests
{
    public class DriverStoreTests
    {
        [Fact]
        public void SignedInDriverIsReadBackAsCurrentDriver()
        {
            var dbPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sqlite");
            var store = new AppData(dbPath);
            store.Driver.InsertAsync(new Driver { Driverid = 7, Email = "ann@example.com", DriverToken = "t-7" }).Wait();

            var current = new AppData(dbPath).Driver.GetCurrentDataAsync().Result;

            Assert.Equal(7, current.Driverid);
            Assert.Equal("t-7", current.DriverToken);
        }
    }
}
