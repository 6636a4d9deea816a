/*
 * Resolves the card-index sources and the contractors' tag repository from a module container
 * built by the shared fixture, then checks the rows they read from the fixture's database. Tests
 * that write first call the synchronization service or the tag repository. They then read the rows
 * back through a source, so only the database links the write to the read.
 */
using System;
using System.Linq;
using Lorvomex.Common.PrismLayer;
using Sage.PL.Common.Business.Interfaces.Tags.Repositories;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Common.SQL.DAL;
using Sage.PL.Forte.Subjects.DAL.Repositories;
using Sage.PL.Forte.Subjects.DAL.Sources;
using Sage.PL.Subjects.Interfaces.ContactPersons.DTO;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;
using Sage.PL.Subjects.Interfaces.Contractors.Services;
using Unity;
using Xunit;

namespace Sage.PL.Forte.Subjects.Module.Tests
{
    /// <summary> The card indexes' rows, through the sources registered as the two modules register them. </summary>
    [Collection("Servers")]
    public class CardIndexSourcesTests
    {
        private readonly ServersFixture servers;
        private readonly IUnityContainer container;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh container, while
        /// the database and the servers stay shared across the collection.
        /// </summary>
        public CardIndexSourcesTests(ServersFixture servers)
        {
            this.servers = servers;
            this.container = servers.CreateModuleContainer();
            CommonRegistration.RegisterTypeWithOurPolicy<ICardIndexQueryableSource<WhiteListChecksCardIndexDTO>, WhiteListChecksCardIndexQueryableSource>(container);
            CommonRegistration.RegisterTypeWithOurPolicy<ICardIndexQueryableSource<VatPayerChecksCardIndexDTO>, VatPayerChecksCardIndexQueryableSource>(container);
            CommonRegistration.RegisterTypeWithOurPolicy<ICardIndexQueryableSource<ContractorsCardIndexDTO>, ContractorsCardIndexQueryableSource>(container);
            // This source is registered under a name and resolved by that same name in the
            // contact-person test, so both strings must change together.
            container.RegisterType<IServerModeQueryableSource, ContactPersonQueryableSource>("ContactPersonQueryableSource");
            CommonRegistration.RegisterTypeWithOurPolicy<ICardIndexQueryableSource<ContactPersonCardIndexDTO>, ContactPersonsCardIndexQueryableSource>(container);
            CommonRegistration.RegisterTypeWithOurPolicy<ICardIndexTagRepository<Contractor>, ContractorsTagsRepository>(container);
        }

        [Fact]
        public void ContractorsAreListed()
        {
            var alfa = container.Resolve<ICardIndexQueryableSource<ContractorsCardIndexDTO>>().GetData().Single(c => c.Shortcut == "ALFA");

            Assert.Equal(("Alfa Handel", "5260181596", "Kraków", true), (alfa.Name, alfa.Nip, alfa.Place, alfa.IsActive));
        }

        [Fact]
        public void ContactPersonsAreListedWithTheirContractorInBothSources()
        {
            var cardIndex = container.Resolve<ICardIndexQueryableSource<ContactPersonCardIndexDTO>>().GetData().ToList();
            var serverMode = container.Resolve<IServerModeQueryableSource>("ContactPersonQueryableSource").GetData().Cast<ContactPersonCardIndexDTO>().ToList();

            // Assert.Equal on sequences compares in order, so the persons must come back with
            // Kowalski before Nowak. The last assertion also needs both sources to return them in
            // the same order.
            Assert.Equal(new[] { "Kowalski", "Nowak" }, cardIndex.Select(p => p.SurName));
            Assert.Equal("Alfa Handel", cardIndex.Single(p => p.SurName == "Nowak").ContractorName);
            Assert.Equal(cardIndex.Select(p => p.Id), serverMode.Select(p => p.Id));
        }

        [Fact]
        public void WhiteListAndVatStatusChecksSavedByAChecksAreListed()
        {
            var service = container.Resolve<IContractorsSynchronizationService>();
            service.CheckContractorBankAccountInTaxPayerRegistry(8, 10);
            // The VAT-status check is saved for contractor 8 with the registry's answer for
            // another NIP. The listed name is therefore the registry's, not the contractor's own,
            // as the second assertion shows.
            service.SaveInTaxPayerStatusChecksRepository(8, service.GetContractorDataFromTaxPayerRegistry("6281948218", new DateTime(2026, 3, 2)));

            // Single needs exactly one check row per table for contractor 8, so no other test
            // sharing the database may save checks for this contractor.
            var whiteList = container.Resolve<ICardIndexQueryableSource<WhiteListChecksCardIndexDTO>>().GetData().Single(c => c.ContractorId == 8);
            var vatStatus = container.Resolve<ICardIndexQueryableSource<VatPayerChecksCardIndexDTO>>().GetData().Single(c => c.ContractorId == 8);

            // The online check carries today's date, while the VAT-status row keeps the day passed
            // to the registry query.
            Assert.Equal(("Theta Serwis", 10, true, DateTime.Today), (whiteList.ContractorName, whiteList.BankAccountId.Value, whiteList.OnWhiteList, whiteList.CheckDate));
            Assert.Equal(("GAMMA PRODUKCJA S.A.", "Czynny", new DateTime(2026, 3, 2)), (vatStatus.Name, vatStatus.StatusVat, vatStatus.CheckDate));
        }

        [Fact]
        public void ContractorsTagIsSetReadAndListedAsItsMarker()
        {
            var tags = container.Resolve<ICardIndexTagRepository<Contractor>>();
            tags.SetTag(8, 1);

            Assert.Equal(1, tags.GetTag(8));
            // The listed marker is the name the data set gives tag 1, read back after SetTag.
            Assert.Equal("Stały klient", container.Resolve<ICardIndexQueryableSource<ContractorsCardIndexDTO>>().GetData().Single(c => c.Id == 8).Marker);
        }
    }
}
