/*
 * Exercises the REST client against the server that ServerFixture runs, one server per test class
 * shared by all its tests. Each test builds its own Client from the "/api" base address, and most
 * go through LoggedIn, which logs in with the demo account first. The server keeps its data
 * between tests, so tests that save or delete create their own machine first and then find it
 * again by its id.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MachineManager.RestWrapper;
using MachineManager.Tests.Models;
using Xunit;

namespace MachineManager.Tests
{
    public class ClientTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        public ClientTests(ServerFixture server)
        {
            this.server = server;
        }

        private string Api => server.Url + "/api";

        /// <summary>
        /// Login has to finish before any other call, because a call made without it is refused
        /// with "Not logged in".
        /// </summary>
        private async Task<Client> LoggedIn()
        {
            var client = new Client(Api);
            await client.Login("demo", "demo-password");
            return client;
        }

        [Fact]
        public async Task Login_RefusesAWrongOrEmptyPassword_AndAcceptsTheRightOne()
        {
            var client = new Client(Api);

            var wrong = await Assert.ThrowsAsync<Exception>(() => client.Login("demo", "wrong"));
            Assert.Equal("Wrong login or password", wrong.Message);
            // An empty password is refused as well, so only the right password logs in.
            await Assert.ThrowsAsync<Exception>(() => client.Login("demo", ""));

            await client.Login("demo", "demo-password");
            // A successful login makes this client the static MainInstance.
            Assert.Same(client, Client.MainInstance);
        }

        [Fact]
        public async Task ACallBeforeLogin_IsRefused()
        {
            var error = await Assert.ThrowsAsync<Exception>(() => new Client(Api).Action<Users>("me"));
            Assert.Equal("Not logged in", error.Message);
        }

        [Fact]
        public async Task Query_ReplacesWhatTheCollectionHeld_WithRowsAndTheirRelations()
        {
            var client = await LoggedIn();
            // The "stale" entry checks that Query clears the collection instead of appending to
            // it.
            var countries = new ObservableCollection<Countries> { new Countries { name = "stale" } };

            await client.Query(countries, true);

            Assert.Equal(new[] { "Germany", "United Kingdom", "United States" }, countries.Select(c => c.name));
            // Each country's Timezone object is filled in and matches its timezone_id, so a query
            // with true also returns the related rows.
            Assert.All(countries, c => Assert.Equal(c.timezone_id, c.Timezone.id));
        }

        [Fact]
        public async Task Me_IsTheLoggedInUser()
        {
            var client = await LoggedIn();

            var user = await client.Action<Users>("me");

            Assert.Equal("demo", user.login);
        }

        [Fact]
        public async Task Random_IsANewMachineWithItsRelations()
        {
            var client = await LoggedIn();

            var machine = await client.Action<Machines>("random");

            // The test expects an id of 0, meaning the machine has not been stored yet; the save
            // test then expects Save to assign a nonzero id.
            Assert.Equal(0, machine.id);
            Assert.False(string.IsNullOrEmpty(machine.name));
            Assert.Equal(machine.country_id, machine.Country.id);
            Assert.Equal(machine.machine_image_id, machine.MachineImage.id);
            // The Vpn is matched by its category, not by vpn_id.
            Assert.Equal(machine.vpn_category_id, machine.Vpn.vpn_category_id);
        }

        [Fact]
        public async Task SaveNew_ThenEdit_ShowsTheChangeInTheQuery()
        {
            var client = await LoggedIn();
            var machine = await client.Action<Machines>("random");

            await client.Save(machine);
            Assert.NotEqual(0, machine.id);
            machine.name = "Edited";
            machine.country_id = 3;
            // This second Save of the same object, which now has a nonzero id, must update the
            // stored row, and the query expects country_id 3 to resolve to "United States".
            await client.Save(machine);

            var machines = new ObservableCollection<Machines>();
            await client.Query(machines, true);
            // Assert.Single also fails if the edit created a duplicate row.
            var saved = Assert.Single(machines, m => m.id == machine.id);
            Assert.Equal("Edited", saved.name);
            Assert.Equal("United States", saved.Country.name);
        }

        [Fact]
        public async Task Delete_RemovesTheMachine()
        {
            var client = await LoggedIn();
            var machine = await client.Action<Machines>("random");
            await client.Save(machine);

            await client.Delete(machine);

            var machines = new ObservableCollection<Machines>();
            await client.Query(machines, true);
            Assert.DoesNotContain(machines, m => m.id == machine.id);
        }
    }
}
