using System.Threading.Tasks;
using Xunit;

namespace AppCalatori.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task FaraUtilizatorSalvat_PornesteLaPaginaDeLogare()
        {
            await using var telefon = await Telefon.Porneste();

            var ecran = telefon.Ruleaza("pick cmbTip 1", "tap @LoginClicked");

            Assert.StartsWith("== LoginPage", ecran.TrimStart());
            var ultimul = Telefon.UltimulEcran(ecran);
            Assert.Contains("cmbTip: SfComboBox \"Coletărie\"", ultimul);
            Assert.Contains("error \"Introduceți utilizatorul\"", ultimul);
            Assert.Contains("error \"Introduceți parola\"", ultimul);
        }
    }
}
