/*
 * Tests what the plug-in registers at start. That covers follow commands for tamed lox and boar,
 * the workbench piece's visuals and station settings, the cart parts' recipes, and each cart's
 * requirements, hitching references and wheel setup. It also checks the diagnostic log's limit of
 * three carts. Each test inspects either the Hammer's prefabs or instances placed with Colocar.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Montarias.Tests;

public class RegistroTests : Mundo
{
    public RegistroTests()
    {
        Iniciar();
    }

    /// <summary>
    /// Formats requirements as item-and-amount pairs in array order, e.g. "Wood 20, BronzeNails
    /// 10".
    /// </summary>
    private static string Requisitos(Piece.Requirement[] requisitos) =>
        string.Join(", ", requisitos.Select(r => $"{r.m_resItem.name} {r.m_amount}"));

    [Fact]
    public void LoxEJavaliDomadosSeguemOJogadorQuandoUsados()
    {
        Console("devcommands");
        Console("mv_domado Lox");
        Tameable lox = Animais("Lox").Single().GetComponent<Tameable>();

        // Interacting with a tamed lox toggles following: the first call turns it on, the second
        // turns it off.
        Assert.True(lox.Interact(Jogador, false, false));
        Assert.Equal(Jogador.gameObject, lox.GetComponent<MonsterAI>().GetFollowTarget());
        Assert.True(lox.Interact(Jogador, false, false));
        Assert.Null(lox.GetComponent<MonsterAI>().GetFollowTarget());
        // The boar prefab is made commandable, so tamed boars take the same command.
        Assert.True(ZNetScene.instance.GetPrefab("Boar").GetComponent<Tameable>().m_commandable);
    }

    [Fact]
    public void ABancadaTrocaOVisualEFicaNaTabelaDoMartelo()
    {
        Piece peca = PecasDoMartelo().Single(p => p.name == Bancada.Nome).GetComponent<Piece>();
        Assert.Equal("piece_workbench", peca.m_craftingStation.name);
        Assert.Equal("Wood 20, BronzeNails 10", Requisitos(peca.m_resources));

        GameObject bancada = Colocar(Bancada.Nome, 4f);
        foreach (string estado in new[] { "New", "Worn", "Broken" })
        {
            // Each wear state holds only the single Visual child.
            Assert.Equal(new[] { "Visual" }, bancada.transform.Find(estado).Cast<Transform>().Select(t => t.name));
        }
        Assert.Null(bancada.transform.Find("floor_2x2_snow"));
        // The true argument includes inactive children, so the visual has no collider at all; the
        // separate box collider below gives the shape.
        Assert.Empty(bancada.transform.Find("New/Visual").GetComponentsInChildren<Collider>(true));
        CraftingStation estacao = bancada.GetComponent<CraftingStation>();
        Assert.Equal("Bancada de Carroças", estacao.m_name);
        Assert.False(estacao.m_craftRequireRoof);
        Assert.Equal(new Vector3(2.2f, 0.9f, 1f), bancada.transform.Find("collider").GetComponent<BoxCollider>().size);
        Assert.Equal(1f, bancada.transform.Find("roof_check_pint").localPosition.y, 3);
    }

    [Fact]
    public void AsPecasDaCarrocaSaoFeitasNaBancada()
    {
        // Recipes are keyed by item prefab name; ToDictionary throws if two recipes make the same
        // item.
        var receitas = ObjectDB.instance.m_recipes.ToDictionary(r => r.m_item.name);
        foreach (string item in new[] { Pecas.Roda, Pecas.Cacamba, Pecas.Varais })
        {
            Assert.Equal("Bancada de Carroças", receitas[item].m_craftingStation.m_name);
            Assert.Equal(new[] { "Wood", "BronzeNails" }, receitas[item].m_resources.Select(r => r.m_resItem.name));
        }
        Assert.Equal("Roda de carroça", receitas[Pecas.Roda].m_item.m_itemData.m_shared.m_name);
        // The vanilla Wood item keeps its $item_wood token while the new wheel has a plain name.
        Assert.Equal("$item_wood", ObjectDB.instance.GetItemPrefab("Wood").GetComponent<ItemDrop>().m_itemData.m_shared.m_name);
    }

    [Fact]
    public void ACarrocaDoJavaliPedeAsPecasEUsaAsPropriasReferencias()
    {
        Piece peca = PecasDoMartelo().Single(p => p.name == "MV_Carroca_Javali").GetComponent<Piece>();
        Assert.Equal("Bancada de Carroças", peca.m_craftingStation.m_name);
        Assert.Equal("MV_RodaCarroca 2, MV_CacambaCarroca 1, MV_VaraisCarroca 1", Requisitos(peca.m_resources));

        GameObject carroca = Colocar("MV_Carroca_Javali", 4f);
        CarrocaAtrelavel atrelavel = carroca.GetComponent<CarrocaAtrelavel>();
        Assert.Equal(new[] { "Boar" }, atrelavel.especies);
        // Assert.Same against Find on this instance shows the references point into the placed
        // clone, not the prefab.
        Assert.Same(carroca.transform.Find("AttachPoint"), atrelavel.ponto);
        Assert.Same(carroca.transform.Find("LineAttach0"), atrelavel.cordaA);
        Assert.Same(carroca.transform.Find("CordaAnimal").GetComponent<LineRenderer>(), atrelavel.corda);
        // Both interaction points under the cart lead to the same CarrocaAtrelavel.
        Assert.All(carroca.GetComponentsInChildren<PontoAtrelarInteracao>(), p => Assert.Same(atrelavel, p.carroca));
        Assert.Equal(2, carroca.GetComponentsInChildren<PontoAtrelarInteracao>().Length);
        Assert.Equal(2, carroca.GetComponent<Vagon>().m_wheels.Length);
    }

    [Fact]
    public void ACarrocaDoLoxTemQuatroRodasLigadasAoCorpo()
    {
        Piece peca = PecasDoMartelo().Single(p => p.name == CarrocaLox.Nome).GetComponent<Piece>();
        Assert.Equal("MV_RodaCarroca 4, MV_CacambaCarroca 1, MV_VaraisCarroca 1", Requisitos(peca.m_resources));
        Assert.Equal("icone_carroca_lox", peca.m_icon.name);

        GameObject carroca = Colocar(CarrocaLox.Nome, 4f);
        Rigidbody corpo = carroca.GetComponent<Rigidbody>();
        Rigidbody[] rodas = carroca.GetComponent<Vagon>().m_wheels;
        Assert.Equal(new[] { "Wheel1", "Wheel2", "Wheel3", "Wheel4" }, rodas.Select(r => r.name));
        foreach (Rigidbody roda in rodas)
        {
            // Each wheel sits 0.8 m up and 1.2 m to either side in the cart's space, and its
            // joint's connectedAnchor equals that same point on the body.
            Vector3 local = carroca.transform.InverseTransformPoint(roda.transform.position);
            Assert.Equal(0.8f, local.y, 3);
            Assert.Equal(1.2f, System.Math.Abs(local.x), 3);
            Joint junta = roda.GetComponent<Joint>();
            Assert.Same(corpo, junta.connectedBody);
            Assert.Equal(local, junta.connectedAnchor);
        }
        Assert.Null(carroca.transform.Find("_fonte"));
        Assert.Equal(0.5625f, corpo.centerOfMass.y);
    }

    [Fact]
    public void ACarrocaDoLoboTemDuasRodasEOEngateDoLobo()
    {
        GameObject carroca = Colocar(CarrocaLobo.Nome, 4f);
        CarrocaAtrelavel atrelavel = carroca.GetComponent<CarrocaAtrelavel>();
        Assert.Equal(new[] { "Wolf" }, atrelavel.especies);
        // Wolf cart settings in one tuple: folga, velocidadeMaxima, alturaEngate,
        // escalaMassaCarroca and raioPeito.
        Assert.Equal((0.35f, 5f, -1f, 4f, 0.5f), (atrelavel.folga, atrelavel.velocidadeMaxima, atrelavel.alturaEngate,
            atrelavel.escalaMassaCarroca, atrelavel.raioPeito));
        Assert.Same(carroca.transform.Find("LineAttach0"), atrelavel.cordaA);
        Assert.Equal(new[] { "Wheel1", "Wheel2" }, carroca.GetComponent<Vagon>().m_wheels.Select(r => r.name));
        // The wolf cart's Wheel1 carries a child whose name starts with Lobo_Roda_.
        Assert.Contains(carroca.transform.Find("Wheel1").Cast<Transform>(), t => t.name.StartsWith("Lobo_Roda_"));
        Assert.Null(carroca.transform.Find("_quadro"));
    }

    [Fact]
    public void ODiagnosticoRegistraSoAsTresPrimeirasCarrocas()
    {
        // The report counter is a private static field that outlives earlier tests, so it is reset
        // to make the limit count only these four carts.
        typeof(DiagCarroca).GetField("_registros", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        Colocar("MV_Carroca_Javali", 4f);
        Colocar(CarrocaLox.Nome, 10f);
        Colocar(CarrocaLobo.Nome, 20f);
        Colocar("MV_Carroca_Javali", 30f);

        // Four carts are placed, but after 4 s only three [Diag] lines appear; the third is the
        // wolf cart at z 20, and the fourth cart goes unreported.
        EngineHost.Run(4f);

        string[] relatorios = Saida.ToString().Split('\n').Where(l => l.Contains("[Diag]")).ToArray();
        Assert.Equal(3, relatorios.Length);
        Assert.Contains("MV_Carroca_Lobo(Clone) em jogo: pos=(0.00, 0.00, 20.00)", relatorios[2]);
        Assert.Contains("Wheel4: local=", Saida.ToString());
        // Wheels are reported one by one: the lox cart's Wheel4 with its local position, and a
        // two-wheel cart's missing Wheel3 as ausente.
        Assert.Contains("Wheel3: ausente", Saida.ToString());
    }
}
