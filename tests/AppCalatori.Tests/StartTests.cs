/*
 * Checks that a first start with no saved user opens LoginPage, and that submitting an empty login
 * marks both fields as errors.
 */
using System.Text.RegularExpressions;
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

            // Picks item 1 of cmbTip and submits without a user or password.
            var ecran = telefon.Ruleaza("pick cmbTip 1", "tap @LoginClicked");

            // The app's Syncfusion key is refused once, before the first page.
            Assert.StartsWith("[licence] Syncfusion: the licence key is not valid; the controls run unlicensed.\n== LoginPage", ecran);
            // The licence message must appear only once in the whole transcript.
            Assert.Single(Regex.Matches(ecran, @"\[licence\]"));
            var ultimul = Telefon.UltimulEcran(ecran);
            Assert.Contains("cmbTip: SfComboBox \"Coletărie\"", ultimul);
            Assert.Contains("error \"Introduceți utilizatorul\"", ultimul);
            Assert.Contains("error \"Introduceți parola\"", ultimul);
        }
    }
}
