/*
 * Checks that starting the world loads the plug-in and logs a completed registration for each
 * part, with no error lines. It also checks that the four pieces reach the Hammer in this order.
 */
using System.Linq;
using Xunit;

namespace Montarias.Tests;

public class InicioTests : Mundo
{
    [Fact]
    public void OInicioCarregaOPluginERegistraCadaParte()
    {
        Iniciar();

        string log = Saida.ToString();
        Assert.Contains("Montarias e Carrocas carregado", log);
        foreach (string parte in new[] { "Animais", "Bancada", "Pecas", "Carrocas", "CarrocaLox", "CarrocaLobo" })
        {
            Assert.Contains(parte + ": Registrar concluido", log);
        }
        Assert.DoesNotContain("[Error", log);
        Assert.Equal(
            new[] { "MV_Bancada_Carroca", "MV_Carroca_Javali", "MV_Carroca_Lox", "MV_Carroca_Lobo" },
            PecasDoMartelo().Select(p => p.name));
    }
}
