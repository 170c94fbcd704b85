/*
 * Tests the screenshot and recording hotkeys, which act only when the [Capturas] section turns
 * them on. Each test starts the world with its own config and holds keys for one frame. It then
 * looks for files under the plug-in's media folder and reads image sizes from their headers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Montarias.Tests;

public class CapturasTests : Mundo
{
    private string Midia => Path.Combine(Pasta, "BepInEx", "MontariasECarrocas_midia");

    /// <summary>
    /// Holds all the given keys together and advances one frame, so the plug-in's update sees them.
    /// </summary>
    private static void Teclas(params KeyCode[] teclas)
    {
        Input.Hold(teclas);
        EngineHost.Step();
    }

    /// <summary>Width and height of a PNG (IHDR) or a baseline JPG (SOF0).</summary>
    private static (int, int) Tamanho(string arquivo)
    {
        // A PNG's second signature byte is 'P', and its IHDR holds width and height as big-endian
        // 4-byte values at offsets 16 and 20. Otherwise the first FF C0 marker is taken as SOF0,
        // with height and width as 2-byte values 5 and 7 bytes after it.
        byte[] b = File.ReadAllBytes(arquivo);
        int Le(int i, int n) => Enumerable.Range(i, n).Aggregate(0, (v, k) => v * 256 + b[k]);
        if (b[1] == 'P') return (Le(16, 4), Le(20, 4));
        int sof = Enumerable.Range(0, b.Length - 1).First(i => b[i] == 0xFF && b[i + 1] == 0xC0);
        return (Le(sof + 7, 2), Le(sof + 5, 2));
    }

    [Fact]
    public void CtrlF6SalvaUmaFotoDoTamanhoDaTela()
    {
        Iniciar("[Capturas]\nAtivar = true\n");
        Teclas(KeyCode.F6);
        EngineHost.Step();
        // F6 without Ctrl writes nothing, even after an extra frame.
        Assert.False(Directory.Exists(Midia));

        Teclas(KeyCode.F6, KeyCode.LeftControl);

        string foto = Directory.GetFiles(Path.Combine(Midia, "fotos"), "*.png").Single();
        Assert.Equal((1366, 768), Tamanho(foto));
        Assert.Contains("Foto salva: " + Path.GetFileName(foto), Saida.ToString());
    }

    [Fact]
    public void CtrlF7GravaQuadrosJpgEVideoTxt()
    {
        Iniciar("[Capturas]\nAtivar = true\nFPSVideo = 20\n");
        Teclas(KeyCode.F7, KeyCode.LeftControl);
        EngineHost.Run(1f);
        Teclas(KeyCode.F7, KeyCode.LeftControl);

        string clipe = Directory.GetDirectories(Path.Combine(Midia, "videos")).Single();
        string primeiro = Path.Combine(clipe, "q00001.jpg");
        // Frames can land on disk after recording stops, so the test waits up to 5 s (100 × 50 ms)
        // for the first one.
        for (int i = 0; i < 100 && !File.Exists(primeiro); i++) Thread.Sleep(50);
        Assert.Equal((1280, 720), Tamanho(primeiro));
        string[] texto = File.ReadAllLines(Path.Combine(clipe, "video.txt"));
        Assert.Equal("fps=20", texto[0]);
        // About 20 frames for one second at 20 fps; the range allows one frame either way.
        Assert.InRange(int.Parse(texto[1].Split('=')[1]), 19, 21);
        // Commas become dots so the check holds in cultures with a decimal comma.
        Assert.Equal("segundos=1.0", texto[2].Replace(',', '.'));
    }

    [Fact]
    public void ComAtivarDesligadoAsTeclasNaoFazemNada()
    {
        Iniciar();
        Teclas(KeyCode.F6, KeyCode.LeftControl);
        Teclas(KeyCode.F7, KeyCode.LeftControl);

        Assert.False(Directory.Exists(Midia));
        // With no config file, the plug-in writes one that has capture off.
        Assert.Contains("Ativar = false", File.ReadAllText(Path.Combine(Pasta, "BepInEx", "config", Plugin.Guid + ".cfg")));
    }
}
