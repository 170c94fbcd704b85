/*
 * Tests hitching tamed animals to carts. Each test places a cart in front of the player with
 * Colocar and spawns tamed animals with mv_domado. It then hitches or unhitches, either through
 * the shafts' interaction in Usar or by calling CarrocaAtrelavel directly. Finally it checks the
 * joint, the animal's speed, the ignored collisions, the rope and the log. Most effects are
 * asserted only after EngineHost.Step, because the tests expect them to take hold on a following
 * frame.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Montarias.Tests;

public class AtrelagemTests : Mundo
{
    public AtrelagemTests()
    {
        Iniciar();
        // mv_domado refuses to run until devcommands is on, as ComandoTests shows.
        Console("devcommands");
    }

    /// <summary>
    /// Interacts as the player with the first PontoAtrelarInteracao under the cart; the same call
    /// hitches or unhitches depending on the cart's state.
    /// </summary>
    private static bool Usar(GameObject carroca) =>
        carroca.GetComponentInChildren<PontoAtrelarInteracao>().Interact(Jogador, false, false);

    private static bool ColisaoIgnorada(GameObject carroca, Character animal) =>
        Physics.GetIgnoreCollision(carroca.transform.Find("Vagon/colliders").GetComponentInChildren<Collider>(), animal.GetComponent<Collider>());

    [Fact]
    public void UsarOsVaraisAtrelaOLoxMaisProximoEPuxaACorda()
    {
        GameObject carroca = Colocar(CarrocaLox.Nome, 3f);
        PontoAtrelarInteracao varais = carroca.GetComponentInChildren<PontoAtrelarInteracao>();
        Assert.Equal("Varais da carroça\n[<color=yellow><b>E</b></color>] Atrelar o lox", varais.GetHoverText());
        // With no tamed lox in reach, the interaction still returns true; only the log explains
        // that nothing happened.
        Assert.True(Usar(carroca));
        Assert.Contains("Nenhum lox domado a menos de 12 m", Saida.ToString());

        // The two lox spawn at z 5 and 8, by the spacing ComandoTests checks, so the lower z is
        // the nearer to the cart at 3 m.
        Console("mv_domado Lox 2");
        Assert.True(Usar(carroca));
        EngineHost.Step();

        CarrocaAtrelavel atrelavel = carroca.GetComponent<CarrocaAtrelavel>();
        Character lox = Animais("Lox").OrderBy(c => c.transform.position.z).First();
        Assert.Contains("Lox atrelado", Saida.ToString());
        Assert.True(atrelavel.Atrelado);
        Assert.Same(lox.GetComponent<Rigidbody>(), carroca.GetComponent<ConfigurableJoint>().connectedBody);
        // Run speed is capped at 4.5 while hitched; the unhitch tests below check that the prefab
        // value comes back.
        Assert.Equal(4.5f, lox.m_runSpeed);
        Assert.True(ColisaoIgnorada(carroca, lox));
        Vector3 ponto = carroca.transform.InverseTransformPoint(atrelavel.ponto.position);
        // The cart is moved so its hitch point sits folga behind the lox along z. For example,
        // with the lox at z 5, a local hitch z of 2 and folga 0.35, the cart ends at z 2.65.
        Assert.Equal(lox.transform.position - new Vector3(0f, 0f, ponto.z + atrelavel.folga), carroca.transform.position);
        // Expected middle rope point: the lox's chest, at the hitch height above it and 1.3 m
        // forward.
        Vector3 peito = lox.transform.position + Vector3.up * ponto.y + Vector3.forward * 1.3f;
        Assert.True(atrelavel.corda.enabled);
        // The rope has exactly three points, compared in order: cordaA, chest, cordaB.
        Assert.Equal(new[] { atrelavel.cordaA.position, peito, atrelavel.cordaB.position },
            Enumerable.Range(0, 3).Select(atrelavel.corda.GetPosition));
        Assert.Contains("Desatrelar o lox", varais.GetHoverText());
    }

    [Fact]
    public void SoAtrelaAnimalDomadoLivreEPerto()
    {
        // Both boar carts stand on the same spot, so only the animal already taken tells their
        // searches apart.
        GameObject carroca = Colocar("MV_Carroca_Javali", 3f);
        GameObject outra = Colocar("MV_Carroca_Javali", 3f);
        // An untamed boar near the carts, and then a tamed lox of the wrong species, must both be
        // passed over by the search.
        Object.Instantiate(ZNetScene.instance.GetPrefab("Boar"), new Vector3(1.6f, 0f, 5f), Quaternion.identity);
        Console("mv_domado Lox");
        Console("mv_domado Boar 5");
        Character[] javalis = Animais("Boar").Where(c => c.IsTamed()).OrderBy(c => c.transform.position.z).ToArray();
        // The nearest tamed boar is killed, so the search must skip dead animals too.
        javalis[0].SetHealth(0f);
        CarrocaAtrelavel atrelavel = carroca.GetComponent<CarrocaAtrelavel>();

        Assert.Same(javalis[1], atrelavel.ProcurarAnimal());
        Assert.True(atrelavel.Atrelar(javalis[1]));
        // A cart that is already hitched refuses a second animal.
        Assert.False(atrelavel.Atrelar(javalis[2]));
        // The other cart skips javalis[1], which is already hitched, and picks the next nearest
        // free boar.
        Assert.Same(javalis[2], outra.GetComponent<CarrocaAtrelavel>().ProcurarAnimal());
        foreach (Character javali in javalis.Skip(2).Take(2)) javali.transform.position = new Vector3(0f, 0f, 30f);
        // With the two nearest free boars moved to z 30, no free tamed boar is left in reach, so
        // the search returns null rather than a far animal.
        Assert.Null(outra.GetComponent<CarrocaAtrelavel>().ProcurarAnimal());
    }

    [Fact]
    public void DesatrelarDevolveVelocidadeArrastoImpactoEColisoes()
    {
        GameObject carroca = Colocar("MV_Carroca_Javali", 3f);
        Console("mv_domado Boar");
        Character javali = Animais("Boar").Single();
        // This first use hitches the only boar; the second use, asserted below, unhitches it.
        Usar(carroca);

        Assert.True(Usar(carroca));
        EngineHost.Step();

        Assert.Contains("Javali desatrelado", Saida.ToString());
        Assert.False(carroca.GetComponent<CarrocaAtrelavel>().Atrelado);
        Assert.Null(carroca.GetComponent<ConfigurableJoint>());
        // Each value is what the boar and cart had before hitching: run speed 5, angular drag
        // 0.05, impact minimum velocity 1, collisions back on and the rope hidden.
        Assert.Equal(5f, javali.m_runSpeed);
        Assert.Equal(0.05f, carroca.GetComponent<Rigidbody>().angularDrag);
        Assert.Equal(1f, carroca.GetComponent<ImpactEffect>().m_minVelocity);
        Assert.False(ColisaoIgnorada(carroca, javali));
        Assert.False(carroca.GetComponent<CarrocaAtrelavel>().corda.enabled);
    }

    [Fact]
    public void JuntaQuebradaOuAnimalMortoDesatrelaNoProximoUpdate()
    {
        GameObject carroca = Colocar(CarrocaLobo.Nome, 3f);
        GameObject outra = Colocar(CarrocaLobo.Nome, 20f);
        Console("mv_domado Wolf");
        // A second wolf is spawned and tamed within 1 m at z 20, beside the second cart, so each
        // cart hitches its own wolf.
        Object.Instantiate(ZNetScene.instance.GetPrefab("Wolf"), new Vector3(0f, 0f, 20f), Quaternion.identity);
        Tameable.TameAllInArea(new Vector3(0f, 0f, 20f), 1f);
        Usar(carroca);
        Usar(outra);

        // Neither cart goes through Usar here: the first loses its joint, and the second cart's
        // wolf dies.
        Object.Destroy(carroca.GetComponent<ConfigurableJoint>());
        Animais("Wolf").Single(c => c.transform.position.z > 15f).SetHealth(0f);
        // Unity destroys objects at the end of a frame, so the cart's update sees the missing
        // joint or the dead animal only on the frame after.
        EngineHost.Step();
        EngineHost.Step();

        Assert.False(carroca.GetComponent<CarrocaAtrelavel>().Atrelado);
        Assert.False(outra.GetComponent<CarrocaAtrelavel>().Atrelado);
        // Both wolves get their prefab run speed of 9 back.
        Assert.All(Animais("Wolf"), c => Assert.Equal(9f, c.m_runSpeed));

        GameObject doJavali = Colocar("MV_Carroca_Javali", 3f);
        Console("mv_domado Boar");
        Usar(doJavali);
        // Destroying the animal outright also unhitches: the joint goes away and the cart's
        // angular drag returns to 0.05.
        Object.Destroy(Animais("Boar").Single().gameObject);
        EngineHost.Step();
        EngineHost.Step();

        Assert.Null(doJavali.GetComponent<ConfigurableJoint>());
        Assert.Equal(0.05f, doJavali.GetComponent<Rigidbody>().angularDrag);
    }

    [Fact]
    public void NaCaravanaOSegundoAnimalSegueAMarcaAtrasDaPrimeiraCarroca()
    {
        GameObject primeira = Colocar(CarrocaLox.Nome, 3f);
        GameObject segunda = Colocar(CarrocaLox.Nome, 10f);
        Console("mv_domado Lox 2");
        Character[] lox = Animais("Lox").OrderBy(c => c.transform.position.z).ToArray();
        // Both lox are set to follow the player first, so the caravan has a follow target to
        // redirect.
        foreach (Character animal in lox) animal.GetComponent<Tameable>().Interact(Jogador, false, false);
        Usar(primeira);
        Usar(segunda);
        Assert.Contains("(2 na caravana)", Saida.ToString());

        EngineHost.Run(1f);
        // After a second, the rear lox follows a marker object while the front lox keeps following
        // the player.
        GameObject marca = lox[1].GetComponent<MonsterAI>().GetFollowTarget();
        Assert.Equal(Jogador.gameObject, lox[0].GetComponent<MonsterAI>().GetFollowTarget());
        Assert.Equal(CarrocaLox.Nome + "(Clone)_fila", marca.name);
        float traseira = Materiais.LimitesLocais(primeira).min.z;
        // The marker stands 3 m behind the rear edge of the first cart's rendered bounds. With min
        // z -1.925, as measured in the last test, that is local z -4.925.
        Assert.Equal(primeira.transform.TransformPoint(new Vector3(0f, 0f, traseira - 3f)), marca.transform.position);

        // Unhitching the first cart ends the caravan, and the rear lox goes back to following the
        // player.
        Usar(primeira);
        EngineHost.Run(1f);
        Assert.Equal(Jogador.gameObject, lox[1].GetComponent<MonsterAI>().GetFollowTarget());
    }

    [Fact]
    public void LimitesLocaisCobremOsRenderersLigadosNoEspacoDoObjeto()
    {
        GameObject carroca = Colocar(CarrocaLox.Nome, 3f);
        // Bounds are taken in the cart's own space, so the 90° turn below leaves them unchanged.
        Bounds limites = Materiais.LimitesLocais(carroca);
        Assert.Equal(-1.925f, limites.min.z, 3);
        Assert.Equal(0f, limites.min.y, 3);

        carroca.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        Assert.Equal(limites.min, Materiais.LimitesLocais(carroca).min);
        // Hiding the renderers of Wheel1 and Wheel2 pulls the rear limit in from -1.925 to -1.794,
        // which shows that disabled renderers are left out.
        foreach (Renderer r in carroca.transform.Find("Wheel1").GetComponentsInChildren<Renderer>()) r.enabled = false;
        foreach (Renderer r in carroca.transform.Find("Wheel2").GetComponentsInChildren<Renderer>()) r.enabled = false;
        Assert.Equal(-1.794f, Materiais.LimitesLocais(carroca).min.z, 3);
    }
}
