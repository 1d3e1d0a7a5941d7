using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace AppCalatori.Tests
{
    public class LoginTests
    {
        [Fact]
        public async Task LogareCalatori_DescarcaStatiileSiDeschideFoileDeParcurs()
        {
            await using var telefon = await Telefon.Porneste();

            var ecran = telefon.Ruleaza("type entryUsercode maria", "type entryPassword bilet2024", "tap @LoginClicked");

            Assert.StartsWith("== FoiParcursPage: Maria Ionescu", Telefon.UltimulEcran(ecran));
            // The splash downloaded the stations of every country over the booking service.
            var statii = await telefon.BazaDeDate().GetLocalitati();
            Assert.Contains(statii, rs => rs.Country == "Spania" && rs.City == "Madrid");
            // A second start with the saved user logs in by itself.
            var aDouaOara = telefon.Ruleaza();
            Assert.StartsWith("== FoiParcursPage: Maria Ionescu", Telefon.UltimulEcran(aDouaOara));
        }

        [Fact]
        public async Task LogareColetarie_IncarcaListeleSiDeschideMeniul()
        {
            await using var telefon = await Telefon.Porneste();

            var ecran = telefon.Ruleaza("pick cmbTip 1", "type entryUsercode george", "type entryPassword colet2024", "tap @LoginClicked",
                "tap @LogOut");

            Assert.Contains("== MenuColetarie", ecran);
            Assert.Contains("lblNume: Label \"GEORGE POPA", ecran);
            // Logging out forgets the saved user: the next start shows the login page.
            Assert.StartsWith("== LoginPage", Telefon.UltimulEcran(ecran));
            Assert.StartsWith("== LoginPage", Telefon.UltimulEcran(telefon.Ruleaza()));
        }

        /// <summary>
        /// Passwords with characters that URLs reserve log in on both sides, by hand and again by themselves
        /// at the next start; a saved password the server no longer takes leads back to the login page.
        /// </summary>
        [Fact]
        public async Task ParolaCuCaractereRezervate_SeLogheazaSiLaRepornire()
        {
            await using var telefon = await Telefon.Porneste();
            lock (telefon.Date.Gate)
            {
                telefon.Date.Users.Single(u => u.Code == "maria").Password = "bilet#2024?";
                telefon.Date.Users.Single(u => u.Code == "george").Password = "colet&2024#";
            }

            var calatori = telefon.Ruleaza("type entryUsercode maria", "type entryPassword bilet#2024?", "tap @LoginClicked");
            Assert.StartsWith("== FoiParcursPage: Maria Ionescu", Telefon.UltimulEcran(calatori));
            Assert.StartsWith("== FoiParcursPage: Maria Ionescu", Telefon.UltimulEcran(telefon.Ruleaza()));

            var coletarie = telefon.Ruleaza("tap @LogOut", "pick cmbTip 1", "type entryUsercode george", "type entryPassword colet&2024#",
                "tap @LoginClicked");
            Assert.StartsWith("== MenuColetarie", Telefon.UltimulEcran(coletarie));
            Assert.StartsWith("== MenuColetarie", Telefon.UltimulEcran(telefon.Ruleaza()));

            lock (telefon.Date.Gate)
            {
                telefon.Date.Users.Single(u => u.Code == "george").Password = "colet2025";
            }
            var refuzat = telefon.Ruleaza("Ok");
            Assert.Contains("[alert] Eroare: Utilizator sau parola gresita", refuzat);
            Assert.StartsWith("== LoginPage", Telefon.UltimulEcran(refuzat));
        }

        [Fact]
        public async Task ParolaGresita_ArataEroareaDeLogare()
        {
            await using var telefon = await Telefon.Porneste();

            var ecran = telefon.Ruleaza("type entryUsercode maria", "type entryPassword gresita", "tap @LoginClicked");

            var ultimul = Telefon.UltimulEcran(ecran);
            Assert.StartsWith("== LoginPage", ultimul);
            Assert.Contains("Eroare la autentificare.", ultimul);
        }
    }
}
