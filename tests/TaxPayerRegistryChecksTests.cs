/*
 * Runs the module's registry checks against the TaxPayerRegistry process and the fixture's
 * database, and asserts both the returned results and the saved rows, read back with Scalar. In
 * each checks table, every test reads or counts rows of a contractor no other test here writes
 * there. The counts hold only while that stays so.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lorvomex.Common.Subjects.Interfaces;
using Sage.PL.Subjects.Interfaces.Contractors.Services;
using Unity;
using Xunit;

namespace Sage.PL.Forte.Subjects.Module.Tests
{
    /// <summary> Checks of contractors in the tax payer registry, through the module's own services as it registers them. </summary>
    [Collection("Servers")]
    public class TaxPayerRegistryChecksTests
    {
        /// <summary>
        /// Day is the query day for the status and flat-file checks; the flat file is saved under
        /// its yyyyMMdd form with a .json extension.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 3, 2);
        private readonly ServersFixture servers;
        private readonly IUnityContainer container;

        public TaxPayerRegistryChecksTests(ServersFixture servers)
        {
            this.servers = servers;
            this.container = servers.CreateModuleContainer();
            // The options dialogs are not reached when the day is given; the shell's services are the host's.
            container.RegisterFactory<Sage.PL.App.Interfaces.IShellNavigator>(c => null);
            container.RegisterFactory<Sage.PL.App.Interfaces.IApplicationInfo>(c => null);
            container.RegisterFactory<Sage.PL.Common.Interfaces.UserSettings.IUserSettingsService>(c => null);
        }

        [Fact]
        public void StatusCheckOnAGivenDayIsSaved()
        {
            // NIP 5260181596 passes the checksum. The weights 6,5,7,2,3,4,5,6,7 on its first nine
            // digits sum to 215, and 215 mod 11 = 6, its last digit.
            var result = container.Resolve<IContractorChecksUIService>().CheckContractorStatusInTaxPayerRegistry("5260181596", 1, Day);

            Assert.Equal("Czynny", result.ResultData.StatusVat);
            Assert.Equal("ALFA HANDEL SP. Z O.O.", result.ResultData.Name);
            Assert.Equal("Czynny", servers.Scalar("SELECT StatusVat FROM SSCommon.STVatPayerStatusChecks WHERE ContractorId = @id AND CheckDate = @day", "@id", 1, "@day", Day));
        }

        [Fact]
        public void StatusCheckOfANipTheRegistryDoesNotKnowIsSavedWithoutStatus()
        {
            // This NIP also passes the checksum (the sum is 224, and 224 mod 11 = 4, its last
            // digit). The registry therefore answers with a null subject instead of an error, and
            // the check is still saved with a NULL status.
            var result = container.Resolve<IContractorChecksUIService>().CheckContractorStatusInTaxPayerRegistry("9935181904", 6, Day);

            Assert.Null(result.ResultData.StatusVat);
            Assert.Equal("9935181904", servers.Scalar("SELECT Nip FROM SSCommon.STVatPayerStatusChecks WHERE ContractorId = @id AND StatusVat IS NULL", "@id", 6));
        }

        [Fact]
        public void MalformedNipGetsTheRegistrysErrorAndNothingIsSaved()
        {
            // A three-digit NIP fails the registry's length check with WL-113. The service
            // surfaces this as InvalidOperationException and saves no row.
            var error = Assert.Throws<InvalidOperationException>(() => container.Resolve<IContractorChecksUIService>().CheckContractorStatusInTaxPayerRegistry("123", 7, Day));

            Assert.Contains("WL-", error.Message);
            Assert.Equal(0, servers.Scalar("SELECT COUNT(*) FROM SSCommon.STVatPayerStatusChecks WHERE ContractorId = @id", "@id", 7));
        }

        [Fact]
        public void OneAccountOnlineSetsItsWhiteListFlagAndSavesTheCheck()
        {
            var result = container.Resolve<ISynchronizationInTaxPayerRegistryServiceCMN>().CheckContractorBankAccountInTaxPayerRegistry(1, 1);

            Assert.True(result.Item1);
            Assert.Equal(DateTime.Today, result.Item2.Value.Date);
            Assert.Equal(true, servers.Scalar("SELECT WhiteList FROM SSCommon.STContractorBankAccounts WHERE id = @id", "@id", 1));
            // An online check is dated today, and its row is saved with FlatFile false.
            Assert.Equal(false, servers.Scalar("SELECT FlatFile FROM SSCommon.STBankAccountWhiteListChecks WHERE BankAccountId = @id AND OnWhiteList = @on", "@id", 1, "@on", true));
        }

        [Fact]
        public void ListOfPairsGivesOneResultPerPairWithAccountsNotOnTheList()
        {
            var pairs = new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(2, "62527601895559797114710497"),
                new KeyValuePair<int, string>(2, "28159013962459571177774121")
            };

            var results = container.Resolve<ISynchronizationInTaxPayerRegistryServiceCMN>().CheckContractorBankAccountsInTaxPayersRegistry(pairs);

            // Results keep the order of the pairs: the first account is on the list and the second
            // is not.
            Assert.Equal(new[] { true, false }, results.Select(r => r.ResultData));
            Assert.Equal(pairs.Select(p => p.Value), results.Select(r => r.BankAccountNumber));
            Assert.Equal(false, servers.Scalar("SELECT WhiteList FROM SSCommon.STContractorBankAccounts WHERE id = @id", "@id", 3));
            // Both checks are saved, including the one for the account that is not on the list.
            Assert.Equal(2, servers.Scalar("SELECT COUNT(*) FROM SSCommon.STBankAccountWhiteListChecks WHERE ContractorId = @id", "@id", 2));
        }

        [Fact]
        public void AllAccountsOfAContractorAreCheckedAndSaved()
        {
            container.Resolve<ISynchronizationInTaxPayerRegistryServiceCMN>().CheckContractorBankAccountsInTaxPayerRegistry(3);

            Assert.Equal(2, servers.Scalar("SELECT COUNT(*) FROM SSCommon.STContractorBankAccounts WHERE ContractorId = @id AND WhiteList = @on AND WhiteListDate IS NOT NULL", "@id", 3, "@on", true));
            Assert.Equal(2, servers.Scalar("SELECT COUNT(*) FROM SSCommon.STBankAccountWhiteListChecks WHERE ContractorId = @id", "@id", 3));
        }

        [Fact]
        public void FlatFileOfTheDayIsFetchedOnceAndFindsOnlyListedAccounts()
        {
            var service = container.Resolve<IContractorsSynchronizationService>();

            // Passing true with Day checks against the day's flat file, fetched into the folder
            // named by the TaxPayerRegistryFlatFileFolder setting. Account 6 is among its hashes
            // and account 7 is not, and both checks are saved with FlatFile true.
            Assert.True(service.CheckContractorBankAccountInTaxPayerRegistry(4, 6, true, Day).ResultData);
            Assert.False(service.CheckContractorBankAccountInTaxPayerRegistry(4, 7, true, Day).ResultData);
            Assert.True(File.Exists(Path.Combine(servers.DataFolder, "flatfiles", "20260302.json")));
            Assert.Equal(2, servers.Scalar("SELECT COUNT(*) FROM SSCommon.STBankAccountWhiteListChecks WHERE ContractorId = @id AND FlatFile = @flat", "@id", 4, "@flat", true));
        }

        [Fact]
        public void NotCheckedTodayFlagHoldsUntilEveryAccountIsChecked()
        {
            var service = container.Resolve<IContractorsSynchronizationService>();

            // The order matters. The first check leaves another of contractor 5's accounts
            // unchecked today, so the flag is true. The second uses the overload taking text ids
            // and a spaced account number and checks the remaining account, so the flag turns
            // false. DateTime.Now keeps both checks on today.
            Assert.True(service.CheckContractorBankAccountInTaxPayerRegistry(5, 8, false, DateTime.Now).AreNotCheckedTodayBankAccounts);
            Assert.False(service.CheckContractorBankAccountInTaxPayerRegistry("5", "28 9078 6666 1760 3137 2159 0109", false, DateTime.Now).AreNotCheckedTodayBankAccounts);
        }
    }
}
