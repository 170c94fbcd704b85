/*
 * Tests the mv_domado console command, which spawns tamed animals of a named prefab ahead of the
 * player once devcommands is on. It also checks how the command treats counts, letter case and bad
 * names.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Montarias.Tests;

public class ComandoTests : Mundo
{
    public ComandoTests()
    {
        Iniciar();
    }

    [Fact]
    public void MvDomadoCriaLoxDomadosAFrenteDepoisDeDevcommands()
    {
        Console("mv_domado Lox");
        Assert.Contains("Cheats are not enabled", Saida.ToString());
        Assert.Empty(Animais("Lox"));

        Console("devcommands");
        // Animals are placed from 5 m ahead at 3 m spacing and 0.5 m up, so two lox land at z 5
        // and 8.
        Console("mv_domado Lox 2");

        Assert.Contains("2x Lox domado(s) criado(s).", Saida.ToString());
        Character[] lox = Animais("Lox");
        Assert.All(lox, c => Assert.True(c.IsTamed()));
        Assert.Equal(new[] { new Vector3(0f, 0.5f, 5f), new Vector3(0f, 0.5f, 8f) }, lox.Select(c => c.transform.position));
    }

    [Fact]
    public void MvDomadoLimitaAQuantidadeEExplicaOsErros()
    {
        Console("devcommands");
        Console("mv_domado");
        Assert.Contains("Uso: mv_domado Lox [quantidade]", Saida.ToString());
        // The prefab name matches regardless of case, and a count of 50 is capped at 10.
        Console("mv_domado wolf 50");
        Assert.Equal(10, Animais("Wolf").Length);
        Console("mv_domado Boar 0");
        // A count of 0 and an unparsable count each still spawn one boar, for 2 in all.
        Console("mv_domado Boar x");
        Assert.Equal(2, Animais("Boar").Length);
        Console("mv_domado Deer");
        Assert.Contains("Deer nao e domavel", Saida.ToString());
        Assert.Empty(Animais("Deer"));
        Console("mv_domado Xyz");
        Assert.Contains("Animal nao encontrado: Xyz", Saida.ToString());
    }
}
