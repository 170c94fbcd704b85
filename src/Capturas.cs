/*
 * Adds a photo hotkey and a video hotkey. Configurar binds the settings and attaches this
 * component, and Update then polls the two keys each frame while Ativar is on. A photo is one PNG
 * saved under Raiz/fotos. Video toggles: Comecar makes a timestamped clip folder and starts the
 * Gravar coroutine. Gravar paces captures to the configured FPS, and CapturarQuadro saves each
 * frame as a numbered JPG through an async GPU readback and the thread pool. Parar stops the loop
 * and writes video.txt with fps, frame count and duration.
 */
using System;
using System.IO;
using System.Threading;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.Rendering;

namespace Montarias
{
    /// <summary>Fotos (PNG) e video do que aparece no vidro, apertando uma tecla.</summary>
    internal class Capturas : MonoBehaviour
    {
        /// <summary>
        /// These static entries are set only in Configurar, which must run before any Update reads
        /// them.
        /// </summary>
        private static ConfigEntry<bool> _ativar = null!;
        private static ConfigEntry<KeyboardShortcut> _teclaFoto = null!;
        private static ConfigEntry<KeyboardShortcut> _teclaVideo = null!;
        private static ConfigEntry<string> _pasta = null!;
        private static ConfigEntry<int> _fps = null!;
        private static ConfigEntry<int> _largura = null!;

        /// <summary>
        /// Gravar checks this flag once per loop, so clearing it ends the coroutine after its next
        /// end-of-frame wait.
        /// </summary>
        private bool _gravando;
        private string _pastaClipe = "";
        /// <summary>
        /// Counts frames when they are requested, before their JPG is written, so it includes
        /// frames whose readback or encoding later fails.
        /// </summary>
        private int _quadros;
        /// <summary>
        /// Frames in flight between readback and disk write. It goes up on the main thread and down
        /// in the readback callback or a pool thread, hence the Interlocked and Volatile calls.
        /// </summary>
        private int _pendentes;
        /// <summary>
        /// Unscaled time, so the clip duration ignores Time.timeScale.
        /// </summary>
        private float _inicio;

        /// <summary>
        /// The entries are bound before AddComponent, so the new component never sees unbound
        /// settings.
        /// </summary>
        public static void Configurar(ConfigFile cfg, GameObject dono)
        {
            _ativar = cfg.Bind("Capturas", "Ativar", false, "Liga as teclas de foto e de video do mod.");
            _teclaFoto = cfg.Bind("Capturas", "TeclaFoto", new KeyboardShortcut(KeyCode.F6, KeyCode.LeftControl),
                "Tira uma foto (PNG).");
            _teclaVideo = cfg.Bind("Capturas", "TeclaVideo", new KeyboardShortcut(KeyCode.F7, KeyCode.LeftControl),
                "Comeca ou para a gravacao de video.");
            _pasta = cfg.Bind("Capturas", "Pasta", "",
                "Pasta das fotos e videos. Vazio: BepInEx/MontariasECarrocas_midia.");
            _fps = cfg.Bind("Capturas", "FPSVideo", 30,
                new ConfigDescription("Quadros por segundo do video.", new AcceptableValueRange<int>(10, 60)));
            _largura = cfg.Bind("Capturas", "LarguraVideo", 1280,
                new ConfigDescription("Largura do video em pixels (a altura segue a proporcao da tela).",
                    new AcceptableValueRange<int>(640, 3840)));

            dono.AddComponent<Capturas>();
        }

        /// <summary>
        /// A blank or whitespace-only setting falls back to a folder under the BepInEx root;
        /// otherwise the trimmed path is used.
        /// </summary>
        private static string Raiz => string.IsNullOrWhiteSpace(_pasta.Value)
            ? Path.Combine(Paths.BepInExRootPath, "MontariasECarrocas_midia")
            : _pasta.Value.Trim();

        /// <summary>
        /// The photo and video checks are independent, so both can run in the same frame.
        /// </summary>
        private void Update()
        {
            if (!_ativar.Value) return;
            if (_teclaFoto.Value.IsDown()) TirarFoto();
            if (_teclaVideo.Value.IsDown())
            {
                if (_gravando) Parar();
                else Comecar();
            }
        }

        /// <summary>
        /// The HUD message is skipped when MessageHud.instance is null; the log line is still
        /// written.
        /// </summary>
        private static void Aviso(string texto)
        {
            Plugin.Log.LogInfo(texto);
            if (MessageHud.instance != null) MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft, texto);
        }

        private void TirarFoto()
        {
            try
            {
                string pasta = Path.Combine(Raiz, "fotos");
                Directory.CreateDirectory(pasta);
                // The name has one-second resolution, so two photos taken within the same second
                // share a file name.
                string arq = Path.Combine(pasta, $"montarias_{DateTime.Now:yyyyMMdd_HHmmss}.png");
                ScreenCapture.CaptureScreenshot(arq);
                Aviso("Foto salva: " + Path.GetFileName(arq));
            }
            catch (Exception e)
            {
                Aviso("Foto nao salva: " + e.Message);
            }
        }

        /// <summary>
        /// _gravando must be true before StartCoroutine, because Gravar runs up to its first yield
        /// at once and would leave its loop if the flag were false.
        /// </summary>
        private void Comecar()
        {
            _pastaClipe = Path.Combine(Raiz, "videos", $"clipe_{DateTime.Now:yyyyMMdd_HHmmss}");
            Directory.CreateDirectory(_pastaClipe);
            _quadros = 0;
            _inicio = Time.unscaledTime;
            _gravando = true;
            StartCoroutine(Gravar());
            Aviso("Gravando video... (aperte de novo para parar)");
        }

        /// <summary>
        /// Frames already in flight can still be written after video.txt, since only new captures
        /// stop.
        /// </summary>
        private void Parar()
        {
            _gravando = false;
            float dur = Time.unscaledTime - _inicio;
            // Example: 30 fps and 150 frames over 5 seconds gives "fps=30", "quadros=150",
            // "segundos=5.0".
            string txt = $"fps={_fps.Value}\nquadros={_quadros}\nsegundos={dur:0.0}\n";
            File.WriteAllText(Path.Combine(_pastaClipe, "video.txt"), txt);
            Aviso($"Video parado: {_quadros} quadros em {dur:0} s. Pasta: {Path.GetFileName(_pastaClipe)}");
        }

        /// <summary>
        /// Example at 30 fps: intervalo is 0.0333 and proximo starts at the current time, so the
        /// first frame is taken at once. If proximo is 1.0 and agora is 1.2, proximo first becomes
        /// 1.0333, and because 1.2 is past 1.0667 it resets to 1.2333.
        /// </summary>
        private System.Collections.IEnumerator Gravar()
        {
            var fimDoQuadro = new WaitForEndOfFrame();
            float intervalo = 1f / _fps.Value;
            float proximo = Time.unscaledTime;
            while (_gravando)
            {
                yield return fimDoQuadro;
                float agora = Time.unscaledTime;
                if (agora < proximo) continue;
                proximo += intervalo;
                // se a leitura atrasou muito, recomeca o ritmo em vez de correr atras
                if (agora > proximo + intervalo) proximo = agora + intervalo;
                // nao enfileira se a tela nao da conta de gravar: melhor pular quadro que travar o jogo
                if (Volatile.Read(ref _pendentes) > 8) continue;
                CapturarQuadro();
            }
        }

        private void CapturarQuadro()
        {
            int lw = Screen.width, lh = Screen.height;
            var tela = RenderTexture.GetTemporary(lw, lh, 0, RenderTextureFormat.ARGB32,
                RenderTextureReadWrite.sRGB);
            ScreenCapture.CaptureScreenshotIntoRenderTexture(tela);

            // reduz para a largura configurada (bilinear da meio termo no encolhimento)
            int w = Mathf.Min(_largura.Value, lw);
            w -= w % 2;
            int h = Mathf.RoundToInt(lh * (w / (float)lw));
            h -= h % 2;
            var rt = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32,
                RenderTextureReadWrite.sRGB);
            if (SystemInfo.graphicsUVStartsAtTop)
                Graphics.Blit(tela, rt, new Vector2(1, -1), new Vector2(0, 1)); // corrige a linha de cima
            else
                Graphics.Blit(tela, rt);
            // The full-size texture is freed right after the blit; rt stays alive until the
            // readback callback frees it.
            RenderTexture.ReleaseTemporary(tela);

            // The pre-increment numbers frames from q00001.jpg. w, h and arq are captured as
            // locals, so later setting changes do not affect this frame.
            string arq = Path.Combine(_pastaClipe, $"q{++_quadros:00000}.jpg");
            Interlocked.Increment(ref _pendentes);
            AsyncGPUReadback.Request(rt, 0, TextureFormat.RGBA32, pedido =>
            {
                RenderTexture.ReleaseTemporary(rt);
                if (pedido.hasError) { Interlocked.Decrement(ref _pendentes); return; }
                // The readback data is copied into a managed array because the worker thread uses
                // it after the callback has returned.
                byte[] dados = pedido.GetData<byte>().ToArray();
                // a codificacao JPG corre fora da thread principal, junto da escrita no disco
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        // Row bytes 0 lets Unity derive the stride from the width; 85 is the JPG
                        // quality.
                        byte[] jpg = ImageConversion.EncodeArrayToJPG(dados,
                            UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm, (uint)w, (uint)h,
                            0, 85);
                        File.WriteAllBytes(arq, jpg);
                    }
                    catch (Exception e) { Plugin.Log.LogWarning("Quadro nao gravado: " + e.Message); }
                    finally { Interlocked.Decrement(ref _pendentes); }
                });
            });
        }
    }
}
