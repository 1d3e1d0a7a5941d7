using System;
using System.IO;
using System.Threading.Tasks;
using AppCalatori.Helpers;
using Xunit;

namespace AppCalatori.Tests
{
    public class DataBaseTests
    {
        [Fact]
        public async Task FoaieParcurs_SalvataSeCitestePeNumarSiSeActualizeazaPeCheie()
        {
            var fisier = Path.Combine(Path.GetTempPath(), "calatori-" + Guid.NewGuid() + ".db");
            var db = new DataBase(fisier);

            var foaie = new FoaieParcurs { NrFP = "1.2.4850", Masina = "SB-11-PBX", Culoare = "#e17055" };
            await db.SaveFoaieParcurs(foaie);
            Assert.True(foaie.IDMobile > 0);

            foaie.Culoare = "#55efc4";
            await db.SaveFoaieParcurs(foaie);

            var citita = await db.GetFoaieParcursByFP("1.2.4850");
            Assert.Equal("SB-11-PBX", citita.Masina);
            Assert.Equal("#55efc4", citita.Culoare);
            Assert.Single(await db.GetFoaieParcurs());
            Assert.Null(await db.GetFoaieParcursByFP("9.9.9999"));
        }
    }
}
