/*
 * Builds, once for every test class in the "Servers" collection, the environment the module's
 * services run against. It starts the SqlServer and TaxPayerRegistry programs under dotnet on free
 * loopback ports and points the "SA" connection string and the registry settings at them in the
 * config file. It then creates the database by running the schema script and then the data script.
 * Tests take containers from CreateModuleContainer and read the database through Scalar, and
 * Dispose kills the processes and deletes the temporary folder.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Lorvomex.Common.PrismLayer;
using Lorvomex.Common.Subjects.Interfaces;
using Sage.PL.Forte.Subjects.DAL.Repositories;
using Sage.PL.Forte.Subjects.Module.Providers;
using Sage.PL.Forte.Subjects.Module.Services;
using Sage.PL.Subjects.ApplicationLayer.Banking.Services;
using Sage.PL.Subjects.ApplicationLayer.Contractors.Services;
using Sage.PL.Subjects.ApplicationLayer.TaxPayer.Services;
using Sage.PL.Subjects.Interfaces.Banking.Services;
using Sage.PL.Subjects.Interfaces.Contractors.Repositories;
using Sage.PL.Subjects.Interfaces.Contractors.Services;
using Sage.PL.Subjects.Interfaces.TaxPayer.Services;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace Sage.PL.Forte.Subjects.Module.Tests
{
    /// <summary>
    /// Classes marked [Collection("Servers")] share one ServersFixture instance, and xUnit runs
    /// their tests one after another rather than in parallel.
    /// </summary>
    [CollectionDefinition("Servers")]
    public class ServersCollection : ICollectionFixture<ServersFixture>
    {
    }

    /// <summary>
    /// Starts the SQL Server and tax payer registry stand-ins on free ports, builds a database from the module's schema
    /// and the tests' own data set, and points the program's settings at them.
    /// </summary>
    public sealed class ServersFixture : IDisposable
    {
        private readonly List<Process> servers = new List<Process>();

        public ServersFixture()
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output folder to the folder holding the solution file, which the
            // program, data and schema paths are built from. If no such folder exists, the loop
            // ends in an exception once it passes the root.
            while (!File.Exists(Path.Combine(root, "SubjectsModule.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            var data = Path.Combine(root, "tests", "Data");
            // A new temporary folder per fixture. It is passed to the SqlServer process as its
            // argument, holds the flat-file folder, and is deleted with everything in it by
            // Dispose.
            DataFolder = Path.Combine(Path.GetTempPath(), "subjects-tests-" + Guid.NewGuid().ToString("N"));
            var sqlPort = Start(root, "SqlServer", DataFolder);
            var registryPort = Start(root, "TaxPayerRegistry", Path.Combine(data, "taxpayers.json"));

            // Edits the test assembly's own config file on disk, so the new values reach any code
            // that reads ConfigurationManager after the refresh below.
            var file = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            var config = ConfigurationManager.OpenMappedExeConfiguration(file, ConfigurationUserLevel.None);
            config.ConnectionStrings.ConnectionStrings.Remove("SA");
            config.ConnectionStrings.ConnectionStrings.Add(new ConnectionStringSettings("SA", $"Data Source=127.0.0.1,{sqlPort};Initial Catalog=Tests;User ID=sa;Password=x"));
            foreach (var setting in new Dictionary<string, string> { ["TaxPayerRegistryAddress"] = $"http://127.0.0.1:{registryPort}/", ["TaxPayerRegistryFlatFileFolder"] = Path.Combine(DataFolder, "flatfiles") })
            {
                // Removing first makes Add set the key rather than meet an entry already in the
                // file.
                config.AppSettings.Settings.Remove(setting.Key);
                config.AppSettings.Settings.Add(setting.Key, setting.Value);
            }
            config.Save();
            // Saving alone does not change what ConfigurationManager has cached; RefreshSection
            // makes the next read load these sections from the file again.
            ConfigurationManager.RefreshSection("connectionStrings");
            ConfigurationManager.RefreshSection("appSettings");
            // Mono's configuration system ignores RefreshSection: drop its cached configuration instead.
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
            system?.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(system, null);

            // The schema must run first because the data script fills the tables it creates.
            RunScript(Path.Combine(root, "src", "Database", "Schema.sql"));
            RunScript(Path.Combine(data, "Data.sql"));
        }

        public string DataFolder { get; }

        /// <summary> A container with the module's services registered as SubjectsSQLModule.OnInitialized registers them. </summary>
        public IUnityContainer CreateModuleContainer()
        {
            var container = new UnityContainer();
            CommonRegistration.RegisterTypeWithOurPolicy<IBankAccountsService, BankAccountsService>(container, new ContainerControlledLifetimeManager());
            CommonRegistration.RegisterTypeWithOurPolicy<IContractorsRepository, ContractorsRepository>(container, new ContainerControlledLifetimeManager());
            CommonRegistration.RegisterTypeWithOurPolicy<ITaxPayerRegistryService, TaxPayerRegistryService>(container, new ContainerControlledLifetimeManager());
            CommonRegistration.RegisterTypeWithOurPolicy<IContractorsSynchronizationService, ContractorsSynchronizationService>(container, new ContainerControlledLifetimeManager());
            CommonRegistration.RegisterTypeWithOurPolicy<IContractorsBankAccountWhiteListChecksRepository, ContractorsBankAccountWhiteListChecksRepository>(container, new ContainerControlledLifetimeManager());
            CommonRegistration.RegisterTypeWithOurPolicy<IContractorsVatPayerStatusChecksRepository, ContractorsVatPayerStatusChecksRepository>(container, new ContainerControlledLifetimeManager());
            CommonRegistration.RegisterTypeWithOurPolicy<ISynchronizationInTaxPayerRegistryServiceCMN, SynchronizationInTaxPayerRegistryServiceCMN>(container, new ContainerControlledLifetimeManager());
            CommonRegistration.RegisterTypeWithOurPolicy<IContractorChecksUIService, ContractorChecksUIService>(container, new ContainerControlledLifetimeManager());
            CommonRegistration.RegisterTypeWithOurPolicy<IContractorChecksUIServiceCMN, ContractorChecksUIServiceCMN>(container, new ContainerControlledLifetimeManager());
            return container;
        }

        public object Scalar(string sql, params object[] parameters)
        {
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["SA"].ConnectionString))
            {
                connection.Open();
                var command = new SqlCommand(sql, connection);
                // The parameters come as name and value in turns, so "@id", 1, "@day", Day gives
                // two parameters. An odd count makes parameters[i + 1] throw
                // IndexOutOfRangeException.
                for (var i = 0; i < parameters.Length; i += 2)
                    command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
                var result = command.ExecuteScalar();
                // ExecuteScalar gives null when there is no row and DBNull for a NULL value; both
                // come back as null so tests can use Assert.Null.
                return result is DBNull ? null : result;
            }
        }

        public void Dispose()
        {
            foreach (var server in servers)
                server.Kill();
            Directory.Delete(DataFolder, true);
        }

        private void RunScript(string path)
        {
            // Splits the script at lines holding only an uppercase GO, with Multiline making ^ and
            // $ match at every line. Each non-blank batch then runs as its own command, and its
            // result is ignored.
            foreach (var batch in Regex.Split(File.ReadAllText(path), @"^\s*GO\s*$", RegexOptions.Multiline))
                if (batch.Trim().Length > 0)
                    Scalar(batch);
        }

        private int Start(string root, string name, string argument)
        {
            // Port 0 lets the OS choose a free loopback port, and the listener is stopped at once
            // so the new process can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var dll = Path.Combine(root, "stubs", name, "bin", "Debug", "net10.0", name + ".dll");
            servers.Add(Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" {port} \"{argument}\"") { UseShellExecute = false, RedirectStandardOutput = true }));
            // Polls until a TCP connection succeeds, which shows the process is listening. The
            // filter lets attempts 0 to 99 sleep 200 ms each, so after about 20 seconds the next
            // SocketException escapes and the fixture fails.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return port;
                }
                catch (SocketException) when (attempt < 100)
                {
                    Thread.Sleep(200);
                }
            }
        }
    }
}
