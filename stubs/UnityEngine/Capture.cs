// Stand-in for the Unity engine's screen, render textures, screen captures, GPU readbacks and image encoding: a
// screen of fixed size whose pixels are blank; PNG and JPG files are real, written with StbImageWriteSharp.
using System;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width => 1366;
        public static int height => 768;
    }

    public static class SystemInfo
    {
        public static bool graphicsUVStartsAtTop => true;
    }

    public enum RenderTextureFormat
    {
        ARGB32,
    }

    public enum RenderTextureReadWrite
    {
        Default,
        Linear,
        sRGB,
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class RenderTexture : Texture
    {
        private RenderTexture(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Depth, format and color space are ignored, and every call makes a new texture; Unity's
        /// GetTemporary hands back textures from a pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format,
            RenderTextureReadWrite readWrite) => new RenderTexture(width, height);

        public static void ReleaseTemporary(RenderTexture temp) => DestroyImmediate(temp);
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (!source || !dest) throw new ArgumentNullException(source ? nameof(dest) : nameof(source));
        }

        /// <summary>
        /// Scale and offset are ignored, and neither overload copies any pixels.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset) => Blit(source, dest);
    }

    public static class ScreenCapture
    {
        /// <summary>Writes the screen, blank pixels at the screen's size, as a PNG file.</summary>
        public static void CaptureScreenshot(string filename)
        {
            // The file is written at once; Unity writes it at the end of the frame, so it does not
            // exist right after the call.
            using var arquivo = File.Create(filename);
            new ImageWriter().WritePng(new byte[Screen.width * Screen.height * 4], Screen.width, Screen.height,
                ColorComponents.RedGreenBlueAlpha, arquivo);
        }

        public static void CaptureScreenshotIntoRenderTexture(RenderTexture renderTexture)
        {
            if (!renderTexture) throw new ArgumentNullException(nameof(renderTexture));
        }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeArrayToJPG(Array array, Experimental.Rendering.GraphicsFormat format, uint width,
            uint height, uint rowBytes = 0, int quality = 75)
        {
            if (!(array is byte[] dados) || dados.Length < width * height * 4) throw new ArgumentException("RGBA32 bytes expected", nameof(array));
            using var saida = new MemoryStream();
            new ImageWriter().WriteJpg(dados, (int)width, (int)height, ColorComponents.RedGreenBlueAlpha, saida, quality);
            return saida.ToArray();
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        R8G8B8A8_UNorm = 8,
    }
}

namespace UnityEngine.Rendering
{
    using Unity.Collections;

    public struct AsyncGPUReadbackRequest
    {
        private readonly byte[] dados;

        internal AsyncGPUReadbackRequest(byte[] dados)
        {
            this.dados = dados;
        }

        public bool hasError => dados == null;

        public NativeArray<T> GetData<T>(int layer = 0) where T : struct =>
            new NativeArray<T>((T[])(object)dados);
    }

    public static class AsyncGPUReadback
    {
        /// <summary>The callback comes at the start of the next frame, with the texture's blank pixels.</summary>
        public static void Request(Texture src, int mipIndex, TextureFormat dstFormat, Action<AsyncGPUReadbackRequest> callback)
        {
            byte[] dados = src ? new byte[src.width * src.height * 4] : null;
            EngineHost.NoProximoQuadro(() => callback(new AsyncGPUReadbackRequest(dados)));
        }
    }
}

namespace Unity.Collections
{
    public struct NativeArray<T> where T : struct
    {
        private readonly T[] itens;

        public NativeArray(T[] array)
        {
            itens = array;
        }

        public int Length => itens.Length;
        public T[] ToArray() => (T[])itens.Clone();
    }
}
