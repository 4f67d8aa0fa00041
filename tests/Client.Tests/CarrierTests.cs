using System.Linq;
using System.Windows.Forms;
using CYLEZO.Client.Forms.GridForms;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;
using Xunit;

namespace CYLEZO.Tests
{
    /// <summary>
    /// The login and signing through a key carrier other than the PKCS#11 token, which the server's
    /// cryptoProviders select; its stand-in serves the same cards.
    /// </summary>
    public abstract class CarrierTests
    {
        private readonly CardLoginFixture f;

        protected CarrierTests(CardLoginFixture fixture)
        {
            f = fixture;
        }

        [Fact]
        public void TheCardsEmployeeLogsInSignsACardInMyDocumentsAndItsSignatureChecks()
        {
            f.LogIn("administrator");
            // A card with a file, of a type the administrators sign.
            var id = f.NewDocumentCard("R-1", new OwnerDocumentTypeView { Name = "Рахунок", UserDocumentTypeOid = "1.2.3.4.7" },
                new OwnerSignerView { IdUserRole = CardLoginFixture.Role("Адміністратори"), RoleNumber = 1 });

            f.SignInMyDocuments(id, 1);
            var all = f.Child<DocumentCardGridForm>("Всі документи");
            f.Until(() => f.Rows<DocumentCardView>(all).Any(c => c.Id == id && c.StatusDocument == DocumentStatuseEnum.Signed), "the signed card");
            f.Select<DocumentCardView>(ClientFixture.Grid(all), c => c.Id == id);
            Assert.Contains("пройшла успішно", f.Answer(ClientFixture.Command(all, "CHECK_SIGNATURES"), DialogResult.OK));
            f.Stop();
        }

        [Fact]
        public void AWrongPinIsRefusedAndTheRightOneLogsIn()
        {
            f.Start(false);
            var choice = f.CardDialog();
            Assert.Contains("Виникла помилка під час перевірки ПІН-кода", f.Answer(f.Choose(choice, "administrator", "4321"), DialogResult.OK));
            Assert.True(f.Do(() => choice.Visible));
            f.Do(f.Choose(choice, "administrator", "1234"));
            f.Until(() => f.Main.Visible && ClientFixture.Field<DevExpress.XtraBars.BarStaticItem>(f.Main, "bbiCurrentUser").Caption.EndsWith("Іван Адміністратор"), "the main window");
            f.Stop();
        }
    }

    /// <summary>The installation whose server's key carrier is the one of that cryptoProviders type.</summary>
    public abstract class CarrierFixture : CardLoginFixture
    {
        protected CarrierFixture(string carrier) : base(config => ServerProcess.KeyCarrier(config, carrier))
        {
        }

        /// <summary>The NKI service and the CSP list a card under its folder's name.</summary>
        public override string Device(string card)
        {
            return card;
        }
    }

    /// <summary>The NKI service (stubs/NkiService).</summary>
    public sealed class NkiServiceFixture : CarrierFixture
    {
        public NkiServiceFixture() : base("NKIService")
        {
        }
    }

    [CollectionDefinition("nki service")]
    public class NkiServiceCollection : ICollectionFixture<NkiServiceFixture>
    {
    }

    [Collection("nki service")]
    public class NkiServiceTests : CarrierTests
    {
        public NkiServiceTests(NkiServiceFixture fixture) : base(fixture)
        {
        }
    }

    /// <summary>A CSP through Windows CryptoAPI (stubs/CryptoApi).</summary>
    public sealed class CspFixture : CarrierFixture
    {
        public CspFixture() : base("Talvivio Cryptographic Provider")
        {
        }
    }

    [CollectionDefinition("csp")]
    public class CspCollection : ICollectionFixture<CspFixture>
    {
    }

    [Collection("csp")]
    public class CspTests : CarrierTests
    {
        public CspTests(CspFixture fixture) : base(fixture)
        {
        }
    }
}
